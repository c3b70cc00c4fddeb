// Stand-in for Unity's Material and Shader (UnityEngine): a material stores its shader, colour and
// textures by property name; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        /// <summary>One shader object per name, as a build holds one of each.</summary>
        public static Shader Find(string name)
        {
            Shader shader;
            if (!found.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader();
                shader.name = name;
                found[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        /// <summary>The renderer this material was last given to; any other renderer copies it before use.</summary>
        internal Renderer owner;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>A copy of the source's shader, colour and textures.</summary>
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            textures = new Dictionary<string, Texture>(source.textures);
        }

        internal Material()
        {
        }

        public Shader shader { get; set; }

        /// <summary>The "_Color" property.</summary>
        public Color color { get; set; } = Color.white;

        /// <summary>The "_MainTex" property.</summary>
        public Texture mainTexture
        {
            get
            {
                Texture texture;
                return textures.TryGetValue("_MainTex", out texture) ? texture : null;
            }
            set { textures["_MainTex"] = value; }
        }

        /// <summary>Every material here has a colour and a main texture, and the textures set on it.</summary>
        public bool HasProperty(string name)
        {
            return name == "_Color" || name == "_MainTex" || textures.ContainsKey(name);
        }

        public void SetTexture(string name, Texture value)
        {
            textures[name] = value;
        }
    }
}
