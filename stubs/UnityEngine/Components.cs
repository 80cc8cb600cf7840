// Stand-in for the Unity engine: rendering, physics and effect components that keep the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                // Gives the first enabled camera found, with no check of the "MainCamera" tag,
                // which Unity requires for Camera.main.
                foreach (var o in Engine.FindObjects(typeof(Camera), false))
                    if (((Camera)o).enabled) return (Camera)o;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (var o in Engine.FindObjects(typeof(Camera), false)) if (((Camera)o).enabled) list.Add((Camera)o);
                return list.ToArray();
            }
        }

        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Mathf.RoundToInt(Screen.width * rect.width);
        public int pixelHeight => targetTexture != null ? targetTexture.height : Mathf.RoundToInt(Screen.height * rect.height);
        public float aspect => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight;

        float HalfHeightAt(float distance) => orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // Screen coordinates are taken relative to the camera's pixel size only, so the x and
            // y offsets of rect, which Unity adds, are ignored here.
            float nx = pixelWidth == 0 ? 0f : position.x / pixelWidth * 2f - 1f;
            float ny = pixelHeight == 0 ? 0f : position.y / pixelHeight * 2f - 1f;
            float h = HalfHeightAt(position.z);
            return transform.TransformPoint(new Vector3(nx * h * aspect, ny * h, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = transform.InverseTransformPoint(position);
            float h = HalfHeightAt(local.z);
            if (h == 0f) return new Vector3(pixelWidth * 0.5f, pixelHeight * 0.5f, local.z);
            float nx = local.x / (h * aspect), ny = local.y / h;
            return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            if (orthographic)
                return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward);
            var far = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
            // The ray starts at the camera's position here, while Unity starts it on the near clip
            // plane.
            return new Ray(transform.position, far - transform.position);
        }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public int cullingMask { get; set; } = -1;
        public Color color { get; set; } = Color.white;
    }

    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 center { get; set; }
        public Vector3 extents { get; set; }
        public Vector3 size { get => extents * 2f; set => extents = value * 0.5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public bool Contains(Vector3 point) =>
            point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Instanced;
        MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        /// <summary>
        /// Always a zero-size box at the transform's position, unlike Unity, which encloses the
        /// rendered geometry in world space.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);

        static Material s_Default;

        /// <summary>A renderer with no material answers the engine's default one, made on first read.</summary>
        public Material sharedMaterial
        {
            get
            {
                if (m_Materials.Length == 0) m_Materials = new[] { s_Default ?? (s_Default = new Material { name = "Default-Material" }) };
                return m_Materials[0];
            }
            set { m_Materials = new[] { value }; m_Instanced = false; }
        }
        public Material[] sharedMaterials { get { _ = sharedMaterial; return (Material[])m_Materials.Clone(); } set { m_Materials = value ?? new Material[0]; m_Instanced = false; } }

        public Material material
        {
            get { _ = sharedMaterial; Instance(); return sharedMaterial; }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set => sharedMaterials = value;
        }

        void Instance()
        {
            if (m_Instanced) return;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            m_Instanced = true;
        }

        /// <summary>
        /// Leaves the given block untouched in this stub, while Unity fills it with the values last
        /// set on the renderer.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties) { }
        public void SetPropertyBlock(MaterialPropertyBlock properties) => m_Block = properties;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class Mesh : Object
    {
        readonly List<Vector3> m_Vertices = new List<Vector3>();
        readonly List<Vector3> m_Normals = new List<Vector3>();
        readonly List<Vector2> m_UVs = new List<Vector2>();
        readonly List<int> m_Indices = new List<int>();

        public Bounds bounds { get; set; }
        /// <summary>
        /// Always true here, while in Unity it depends on the mesh's import or upload settings.
        /// </summary>
        public bool isReadable => true;

        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(m_Normals); }
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); if (channel == 0) uvs.AddRange(m_UVs); }
        public void GetIndices(List<int> indices, int submesh) { indices.Clear(); if (submesh == 0) indices.AddRange(m_Indices); }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Gives the shared mesh itself, while Unity's mesh getter makes and keeps a copy for this
        /// filter on first read.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>
        /// Rotation is ignored, so the box is only scaled by lossyScale, while Unity encloses the
        /// rotated box in an axis-aligned one.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemStopAction
    {
        None = 0,
        Disable = 1,
        Destroy = 2,
        Callback = 3
    }

    public class ParticleSystem : Component
    {
        readonly MainModule m_Main = new MainModule();
        readonly EmissionModule m_Emission = new EmissionModule();
        bool m_Playing;

        public MainModule main => m_Main;
        public EmissionModule emission => m_Emission;
        public float time { get; set; }
        public bool isPlaying => m_Playing;

        public void Play() => Play(true);
        public void Play(bool withChildren) { m_Playing = true; if (withChildren) foreach (var p in Children()) p.m_Playing = true; }
        public void Pause() => Pause(true);
        public void Pause(bool withChildren) { m_Playing = false; if (withChildren) foreach (var p in Children()) p.m_Playing = false; }
        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            m_Playing = false;
            if (withChildren) foreach (var p in Children()) p.m_Playing = false;
            // The stop action runs at once on Stop here, while Unity applies it once the system
            // has stopped and its last particles are gone.
            if (main.stopAction == ParticleSystemStopAction.Disable) gameObject.SetActive(false);
            else if (main.stopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject);
            else if (main.stopAction == ParticleSystemStopAction.Callback) Engine.SendMessage(gameObject, "OnParticleSystemStopped");
        }

        ParticleSystem[] Children() => GetComponentsInChildren<ParticleSystem>(true);

        public class MainModule
        {
            public float simulationSpeed { get; set; } = 1f;
            public float duration { get; set; } = 5f;
            public bool loop { get; set; } = true;
            public ParticleSystemStopAction stopAction { get; set; }
        }

        public class EmissionModule
        {
            public bool enabled { get; set; } = true;
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;

    }
}
