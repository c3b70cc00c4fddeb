// Stand-in for Unity's UnityEngine.ScriptableObject: a data asset outside any scene. Resources
// gives blank ones for assets that are not shipped; Instantiate copies their serialized fields.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
