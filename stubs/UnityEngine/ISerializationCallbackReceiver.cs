// Stand-in for Unity's UnityEngine.ISerializationCallbackReceiver: the stand-in's Instantiate calls
// OnBeforeSerialize on the source and OnAfterDeserialize on the copy, as Unity's serializer does.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}
