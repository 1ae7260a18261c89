// Stand-in for Unity's rendering objects (Camera, Canvas, CanvasGroup, Renderer and its kinds, Material, Shader,
// Font, Mesh, MeshFilter, Light, Terrain, QualitySettings, LayerMask, ScreenCapture): plain, they hold the
// values set on them; nothing is drawn. Camera.WorldToScreenPoint is a simple pinhole projection.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderingPath { UsePlayerSettings = -1, Forward = 1, DeferredShading = 3 }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1 }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float orthographicSize { get; set; } = 5f;
        internal bool orthographic { get; set; }
        [Obsolete("Property hdr has been deprecated. Use allowHDR instead.")]
        public bool hdr { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public DepthTextureMode depthTextureMode { get; set; }

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>
        /// Projects onto the full Screen size and ignores the camera's viewport rect, which Unity's
        /// WorldToScreenPoint applies.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Quaternion r = transform.rotation;
            Vector3 p = new Quaternion(-r.x, -r.y, -r.z, r.w) * (position - transform.position);
            float w = Screen.width, h = Screen.height;
            if (orthographic)
            {
                float halfH = orthographicSize, halfW = orthographicSize * w / Math.Max(h, 1f);
                return new Vector3((p.x / halfW + 1f) * 0.5f * w, (p.y / halfH + 1f) * 0.5f * h, p.z);
            }
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Math.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
            float aspect = w / Math.Max(h, 1f);
            return new Vector3((p.x / (z * t * aspect) + 1f) * 0.5f * w, (p.y / (z * t) + 1f) * 0.5f * h, p.z);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class Renderer : Component
    {
        private Material m_Material;
        private bool m_Instanced;

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; m_Instanced = false; } }

        // As in Unity, reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (!m_Instanced && m_Material != null) { m_Material = new Material(m_Material); m_Instanced = true; }
                return m_Material;
            }
            set { m_Material = value; m_Instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();

        public int positionCount
        {
            get { return m_Positions.Count; }
            set
            {
                value = Math.Max(value, 0);
                while (m_Positions.Count > value) m_Positions.RemoveAt(m_Positions.Count - 1);
                while (m_Positions.Count < value) m_Positions.Add(Vector3.zero);
            }
        }

        [Obsolete("Use positionCount instead.")]
        public void SetVertexCount(int count) { positionCount = count; }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }

        public Vector3 GetPosition(int index) { return m_Positions[index]; }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_Positions.Count; i++) m_Positions[i] = positions[i];
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Returns a new shader for any name here; Unity returns null when no shader has that name.
        /// </summary>
        internal static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Values;

        public Material(Shader shader)
        {
            this.shader = shader;
            m_Values = new Dictionary<string, object>();
        }

        public Material(Material source)
        {
            m_Values = source != null ? new Dictionary<string, object>(source.m_Values) : new Dictionary<string, object>();
            if (source != null) { shader = source.shader; name = source.name; }
        }

        internal Shader shader { get; set; }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public void SetFloat(string name, float value) { m_Values[name] = value; }
        public float GetFloat(string name) { object v; return m_Values.TryGetValue(name, out v) && v is float ? (float)v : 0f; }
        public void SetColor(string name, Color value) { m_Values[name] = value; }
        internal Color GetColor(string name) { object v; return m_Values.TryGetValue(name, out v) && v is Color ? (Color)v : Color.white; }
        public void SetTexture(string name, Texture value) { m_Values[name] = value; }
        internal Texture GetTexture(string name) { object v; return m_Values.TryGetValue(name, out v) ? v as Texture : null; }
        public void SetTextureOffset(string name, Vector2 value) { m_Values[name + "_ST_Offset"] = value; }
        public void SetVector(string name, Vector4 value) { m_Values[name] = value; }
        public Vector4 GetVector(string name) { object v; return m_Values.TryGetValue(name, out v) && v is Vector4 ? (Vector4)v : new Vector4(0f, 0f, 0f, 0f); }
        public void SetVectorArray(string name, Vector4[] values) { m_Values[name] = values.Clone(); }
    }

    public class Font : Object { }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        /// <summary>
        /// Does nothing here; Unity recalculates the normals from the vertices and triangles.
        /// </summary>
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_Instanced;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }

        // As in Unity, reading mesh gives this filter its own copy of the shared mesh (or a new empty one).
        public Mesh mesh
        {
            get
            {
                if (!m_Instanced)
                {
                    Mesh copy = new Mesh();
                    if (m_Mesh != null)
                    {
                        copy.name = m_Mesh.name;
                        copy.vertices = (Vector3[])m_Mesh.vertices.Clone();
                        copy.triangles = (int[])m_Mesh.triangles.Clone();
                        copy.uv = (Vector2[])m_Mesh.uv.Clone();
                    }
                    m_Mesh = copy;
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    public class Light : Behaviour { }

    public class Terrain : Behaviour
    {
        public static Terrain activeTerrain
        {
            get
            {
                foreach (Terrain t in FindObjectsOfType<Terrain>())
                    if (t.isActiveAndEnabled) return t;
                return null;
            }
        }

        public float basemapDistance { get; set; } = 1000f;
        public float heightmapPixelError { get; set; } = 5f;
        public bool drawTreesAndFoliage { get; set; } = true;
    }

    public static class QualitySettings
    {
        /// <summary>
        /// Starts at a fixed level 3, where Unity starts at the level chosen in the project's
        /// quality settings.
        /// </summary>
        private static int s_Level = 3;

        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { s_Level = index; }
    }

    public struct LayerMask
    {
        private static readonly string[] s_Builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        // The built-in layers only; a project's own layer names are not known here.
        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Builtin, layerName);
        }
    }

    public static class ScreenCapture
    {
        // Nothing is drawn, so no picture is written.
        public static void CaptureScreenshot(string filename) { }
    }
}
