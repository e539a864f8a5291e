// Plain stand-in for Unity's Material, Shader, MaterialPropertyBlock, textures, Sprite and Mesh: assets that keep the properties set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static Shader Find(string name)
        {
            // Any name gives a shader in this stub, created on first use, unlike Unity, whose
            // Shader.Find returns null for a shader it cannot find.
            if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        Shader shader;
        Dictionary<int, object> properties = new Dictionary<int, object>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            enableInstancing = source.enableInstancing;
            properties = new Dictionary<int, object>(source.properties);
            name = source.name;
        }

        public bool enableInstancing { get; set; }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => properties[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => properties[nameID] = value;
        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => properties[nameID] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
        public void SetVector(string name, Vector4 value) => properties[Shader.PropertyToID(name)] = value;
        // No shader is read: a material has the properties that were set on it.
        public bool HasProperty(string name) => properties.ContainsKey(Shader.PropertyToID(name));

        T Get<T>(int id) => properties.TryGetValue(id, out object v) ? (T)v : default;
    }

    public class MaterialPropertyBlock
    {
        internal Dictionary<int, object> properties = new Dictionary<int, object>();

        public void SetColor(string name, Color value) => properties[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => properties[nameID] = value;
    }

    public enum FilterMode { Point, Bilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderTextureFormat { RGHalf = 13 }

    public class Texture : Object
    {
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        // No pixels are kept: every sample reads opaque white.
        public Color GetPixelBilinear(float u, float v) => Color.white;
    }

    public struct RenderTextureDescriptor
    {
        internal int width, height, depthBufferBits;
        internal RenderTextureFormat colorFormat;

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits;
            sRGB = true; autoGenerateMips = true;
        }

        public bool sRGB { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool useDynamicScale { get; set; }
    }

    public class RenderTexture : Texture
    {
        internal RenderTextureDescriptor descriptor;

        public RenderTexture(RenderTextureDescriptor desc) { descriptor = desc; }
        /// <summary>
        /// Allocates nothing and always reports success in this stub; Release likewise does
        /// nothing.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Rect textureRect { get; set; }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }
}
