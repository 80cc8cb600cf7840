// Stand-in for the Unity engine: asset types (textures, sprites, materials, shaders, meshes, clips) that keep what is set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        /// <summary>
        /// Always gives IntPtr.Zero in this stub, unlike Unity, which hands back the texture's
        /// native graphics handle.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        /// <summary>
        /// The mipChain argument is ignored in this stub, so no mip levels exist, while Unity
        /// builds them when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        internal Texture2D() { }

        static Texture2D s_White;

        /// <summary>The engine's 4x4 white texture.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White) return s_White;
                s_White = new Texture2D(4, 4) { name = "UnityWhite" };
                for (int i = 0; i < 16; i++) s_White.SetPixel(i % 4, i / 4, Color.white);
                return s_White;
            }
        }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        Color[] Pixels => m_Pixels != null && m_Pixels.Length == width * height ? m_Pixels : (m_Pixels = new Color[Math.Max(0, width * height)]);

        public Color GetPixel(int x, int y)
        {
            if (width <= 0 || height <= 0) return Color.clear;
            // Coordinates outside the texture are always clamped to the edge here, while Unity
            // clamps or repeats them by the texture's wrap mode.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return Pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            Pixels[y * width + x] = color;
        }

        /// <summary>
        /// Does nothing in this stub, where set pixels are read back at once, while Unity uploads
        /// the changed pixels to the GPU here.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, unlike Unity, which
        /// reuses textures from a pool of temporaries.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Sprite : Object
    {
        internal Sprite() { }

        public Texture2D texture { get; set; }
        public Rect rect { get; set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; set; }
        public float pixelsPerUnit { get; set; } = 100f;
        public bool packed { get; set; }
        public Vector4 border { get; set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture != null ? texture.name : "" };
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        internal Shader() { }

        public static Shader Find(string name)
        {
            lock (s_Shaders)
            {
                // A name with no shader behind it still gives a new Shader of that name in this
                // stub, unlike Unity, which answers null.
                if (!s_Shaders.TryGetValue(name, out var s) || !IsAlive(s)) s_Shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            CopyPropertiesFromMaterial(source);
            shader = source.shader;
            name = source.name;
        }

        internal Material() { }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public bool enableInstancing { get; set; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        T Get<T>(string key, T fallback) => m_Properties.TryGetValue(key, out var v) && v is T t ? t : fallback;

        /// <summary>
        /// True only for names set on this material, or with "_ST" added, in this stub, while Unity
        /// asks whether the shader declares the property.
        /// </summary>
        public bool HasProperty(string name) => m_Properties.ContainsKey(name) || m_Properties.ContainsKey(name + "_ST");
        public void SetFloat(string name, float value) => m_Properties[name] = value;
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) => m_Properties[name] = (float)value;
        public void SetColor(string name, Color value) => m_Properties[name] = value;
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetVector(string name, Vector4 value) => m_Properties[name] = value;
        public void SetTexture(string name, Texture value) => m_Properties[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureOffset(string name, Vector2 value) => m_Properties[name + "_Offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_Offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Properties[name + "_Scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_Scale", Vector2.one);
        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (var kv in mat.m_Properties) m_Properties[kv.Key] = kv.Value;
            foreach (var k in mat.m_Keywords) m_Keywords.Add(k);
            renderQueue = mat.renderQueue;
            enableInstancing = mat.enableInstancing;
        }
    }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();
        public void SetFloat(string name, float value) => m_Properties[name] = value;
        public void SetColor(string name, Color value) => m_Properties[name] = value;
        public void SetTexture(string name, Texture value) => m_Properties[name] = value;
        public void SetVector(string name, Vector4 value) => m_Properties[name] = value;
        public void Clear() => m_Properties.Clear();
    }

    public class Font : Object
    {
    }

    /// <summary>An Animator controller as its plain data file describes it: parameters by name and type, the default state,
    /// states (name, length in seconds, behaviours by type name with their serialized fields) and transitions (from a state
    /// or "Any State", on conditions over the parameters or on reaching the state's end).</summary>
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] internal Dictionary<string, AnimatorControllerParameterType> parameters = new Dictionary<string, AnimatorControllerParameterType>();
        [SerializeField] internal string defaultState;
        [SerializeField] internal List<State> states = new List<State>();
        [SerializeField] internal List<Transition> transitions = new List<Transition>();

        internal State Find(int hash) => states.Find(s => Animator.StringToHash(s.name) == hash || Animator.StringToHash("Base Layer." + s.name) == hash);

        internal sealed class State
        {
            public string name;
            public float length;
            public List<Newtonsoft.Json.Linq.JObject> behaviours = new List<Newtonsoft.Json.Linq.JObject>();

            /// <summary>Each Animator gets its own behaviours: the type named by "type", with the other fields filled.</summary>
            internal StateMachineBehaviour[] CreateBehaviours() => behaviours.ConvertAll(data =>
            {
                string typeName = (string)data["type"];
                Type type = null;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    if ((type = assembly.GetType(typeName)) != null) break;
                if (type == null || !typeof(StateMachineBehaviour).IsAssignableFrom(type))
                    throw new InvalidOperationException($"State {name}: no StateMachineBehaviour {typeName}");
                var behaviour = (StateMachineBehaviour)ScriptableObject.CreateInstance(type);
                Newtonsoft.Json.JsonConvert.PopulateObject(data.ToString(), behaviour, UnityJson.Settings);
                return behaviour;
            }).ToArray();
        }

        internal sealed class Transition
        {
            public string from;
            public string to;
            public bool atEnd;
            public List<Condition> conditions = new List<Condition>();
        }

        internal sealed class Condition
        {
            public string parameter;
            public AnimatorConditionMode mode;
            public float threshold;
        }
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; }
    }
}
