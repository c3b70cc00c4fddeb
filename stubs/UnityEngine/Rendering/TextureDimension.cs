// Stand-in for Unity's UnityEngine.Rendering.TextureDimension: the shape of a texture.
namespace UnityEngine.Rendering
{
    public enum TextureDimension
    {
        Tex2D = 2
    }
}
