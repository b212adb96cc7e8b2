// Stand-in for the Unity engine: a scene of game objects with components and a parent hierarchy,
// materials, shaders and textures that hold their values, and meshes that hold their arrays. It
// renders nothing; it is only what the mod calls, so that the mod's code runs outside the game.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        DontUnloadUnusedAsset = 32,
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear,
    }

    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;
        private bool _destroyed;

        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => _id;

        /// <summary>Immediate here; the engine waits for the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
                obj.OnDestroy();
        }

        /// <summary>
        /// Empty in this stub; in Unity it keeps the object, with its hierarchy, alive when a new
        /// scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>Components of type T on active game objects, in the order they were created.</summary>
        public static Il2CppArrayBase<T> FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.Scene)
                if (go.activeInHierarchy)
                    found.AddRange(go.Components.OfType<T>());
            return new Il2CppArrayBase<T>(found.ToArray());
        }

        private protected virtual void OnDestroy() => _destroyed = true;

        /// <summary>A destroyed object equals null, as in the engine.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => _id;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Scene.Add(this);
        }

        public Transform transform { get; }

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            Components.Add(component);
            return component;
        }

        /// <summary>Takes its components and children with it.</summary>
        private protected override void OnDestroy()
        {
            base.OnDestroy();
            foreach (Component component in Components.ToArray())
                Destroy(component);
            foreach (Transform child in transform.Children.ToArray())
                Destroy(child.gameObject);
            transform.SetParent(null, false);
            Scene.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.Components.OfType<T>().FirstOrDefault();

        /// <summary>This object first, then each parent.</summary>
        public T GetComponentInParent<T>() where T : Object
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>This object first, then its children depth first.</summary>
        public T GetComponentInChildren<T>() where T : Object
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.Children.Count; i++)
                found = transform.Children[i].GetComponentInChildren<T>();
            return found;
        }

        private protected override void OnDestroy()
        {
            base.OnDestroy();
            gameObject.Components.Remove(this);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }

        /// <summary>Positions are not kept, so worldPositionStays changes nothing here.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }

        public bool IsChildOf(Transform ancestor)
        {
            for (Transform t = this; t != null; t = t.parent)
                if (t == ancestor)
                    return true;
            return false;
        }
    }

    public class Shader : Object
    {
        /// <summary>The shaders of a URP build, each with those of its properties that the mod sets.</summary>
        private static readonly Shader[] _build =
        {
            new Shader("Universal Render Pipeline/Lit", "_BaseColor", "_BaseMap", "_Smoothness", "_Metallic", "_Cull", "_EnvironmentReflections", "_Surface", "_Blend", "_SrcBlend", "_DstBlend", "_ZWrite"),
            new Shader("Universal Render Pipeline/Simple Lit", "_BaseColor", "_BaseMap", "_Smoothness", "_Cull", "_Surface", "_Blend", "_SrcBlend", "_DstBlend", "_ZWrite"),
            new Shader("Universal Render Pipeline/Unlit", "_BaseColor", "_BaseMap", "_Cull", "_Surface", "_Blend", "_SrcBlend", "_DstBlend", "_ZWrite"),
            new Shader("Sprites/Default", "_Color", "_MainTex"),
            new Shader("UI/Default", "_Color", "_MainTex"),
            new Shader("Standard", "_Color", "_MainTex", "_Glossiness", "_Metallic"),
        };

        internal readonly string[] Properties;

        private Shader(string name, params string[] properties)
        {
            this.name = name;
            Properties = properties;
        }

        /// <summary>
        /// Always true in this stub, unlike Unity, which reports whether the shader can run on the
        /// current graphics hardware.
        /// </summary>
        public bool isSupported => true;

        public static Shader Find(string name) => Array.Find(_build, s => s.name == name);
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly HashSet<string> _keywords = new HashSet<string>();
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; }
        public int renderQueue { get; set; } = 2000;

        public bool HasProperty(string name) => shader.Properties.Contains(name);

        public void SetColor(string name, Color value) => _values[name] = value;
        public Color GetColor(string name) => Get<Color>(name);
        public void SetTexture(string name, Texture2D value) => _values[name] = value;
        public Texture2D GetTexture(string name) => Get<Texture2D>(name);
        public void SetFloat(string name, float value) => _values[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);
        public void SetOverrideTag(string tag, string value) => _tags[tag] = value;
        /// <summary>
        /// Only tags set through SetOverrideTag are seen here, and searchFallbacks is ignored;
        /// Unity also returns tags the shader itself declares.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks) => _tags.TryGetValue(tag, out string value) ? value : "";

        /// <summary>
        /// A property never set gives the type's default here (a zero colour, 0f, null), unlike
        /// Unity, where a new material starts from the shader's default value for each property.
        /// </summary>
        private T Get<T>(string name) => _values.TryGetValue(name, out object value) ? (T)value : default;
    }

    public class Texture2D : Object
    {
        private Color32[] _pixels;
        private bool _readable = true;

        /// <summary>
        /// format and mipChain are ignored; only the size and a pixel array are kept, where Unity
        /// allocates the texture in that format with or without mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color32[width * height];
        }

        public int width { get; }
        public int height { get; }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public FilterMode filterMode { get; set; }
        public int anisoLevel { get; set; }

        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();

        public Color32[] GetPixels32() => _readable ? (Color32[])_pixels.Clone() : throw new InvalidOperationException("Texture '" + name + "' is not readable.");

        /// <summary>
        /// Only the readable flag changes and updateMipmaps is ignored; Unity also uploads the
        /// pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => _readable = !makeNoLongerReadable;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public Vector3[] normals { get; set; }
        public Vector2[] uv { get; set; }
        public Color[] colors { get; set; }
        public int[] triangles { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        /// <summary>Zero for a vector too short to have a direction, as in the engine.</summary>
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : new Vector3();

        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        /// <summary>t is clamped to [0, 1].</summary>
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public static class Time
    {
        /// <summary>Seconds since the start; the host advances it.</summary>
        public static float time { get; set; }
    }
}
