// Stand-in for Unity's rendering types (Shader globals, Material, Mesh, MeshFilter, Renderer, MeshRenderer,
// MaterialPropertyBlock, Gizmos) and CanvasGroup: plain data holders, nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        static readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        // Property ids stay stable for the whole process (the app keeps them in static fields); globals reset.
        static Shader()
        {
            Engine.Resetting += () => { floats.Clear(); colors.Clear(); };
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    ids[name] = id = ids.Count + 1;
                }
                return id;
            }
        }

        public static void SetGlobalFloat(string name, float value) { floats[PropertyToID(name)] = value; }
        public static float GetGlobalFloat(string name) { return floats.TryGetValue(PropertyToID(name), out float v) ? v : 0f; }
        public static void SetGlobalColor(string name, Color value) { colors[PropertyToID(name)] = value; }
        public static Color GetGlobalColor(string name) { return colors.TryGetValue(PropertyToID(name), out Color v) ? v : default(Color); }
    }

    public class Material : Object
    {
        readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();

        /// <summary>
        /// Unity has no parameterless Material constructor and needs a shader; here a material is
        /// only its texture and float tables.
        /// </summary>
        public Material()
        {
        }

        public Material(Material source)
        {
            if (source == null)
            {
                return;
            }
            name = source.name;
            foreach (var p in source.textures) textures[p.Key] = p.Value;
            foreach (var p in source.floats) floats[p.Key] = p.Value;
        }

        public void SetTexture(int id, Texture value) { textures[id] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }
        public Texture GetTexture(int id) { return textures.TryGetValue(id, out Texture t) ? t : null; }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(int id) { return floats.TryGetValue(id, out float f) ? f : 0f; }
        public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
    }

    public enum MeshTopology { Triangles }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Color[] cols = new Color[0];
        readonly Dictionary<int, int[]> indices = new Dictionary<int, int[]>();

        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } }
        public Color[] colors { get { return (Color[])cols.Clone(); } }

        public void Clear()
        {
            verts = new Vector3[0];
            cols = new Color[0];
            indices.Clear();
        }

        // As in Unity, vertices that indices would overrun, indices out of range and colors of the wrong count are refused.
        public void SetVertices(List<Vector3> inVertices)
        {
            foreach (var set in indices.Values)
            {
                foreach (int i in set)
                {
                    if (i >= inVertices.Count)
                    {
                        Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                        return;
                    }
                }
            }
            verts = inVertices.ToArray();
        }

        /// <summary>
        /// The topology argument is ignored, and the index count is not checked to be a multiple of
        /// three, which Unity requires for triangles.
        /// </summary>
        public void SetIndices(int[] inIndices, MeshTopology topology, int submesh)
        {
            foreach (int i in inIndices)
            {
                if (i < 0 || i >= verts.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
            }
            indices[submesh] = (int[])inIndices.Clone();
        }

        public void SetColors(List<Color> inColors)
        {
            if (inColors.Count != 0 && inColors.Count != verts.Length)
            {
                Debug.LogError("Mesh.colors is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return;
            }
            cols = inColors.ToArray();
        }

        public int[] GetIndices(int submesh) { return indices.TryGetValue(submesh, out int[] i) ? (int[])i.Clone() : new int[0]; }
    }

    public class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh mesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        [NonSerialized] private bool ownMaterial;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; ownMaterial = false; } }

        // The first read makes this renderer's own copy of the shared material, which it then keeps using.
        public Material material
        {
            get
            {
                if (!ownMaterial)
                {
                    m_Material = m_Material != null ? new Material(m_Material) { name = m_Material.name + " (Instance)" } : new Material();
                    ownMaterial = true;
                }
                return m_Material;
            }
            set { m_Material = value; ownMaterial = true; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// Holds no values in this stub, unlike Unity's block, which stores property overrides that a
    /// renderer applies on top of its material.
    /// </summary>
    public sealed class MaterialPropertyBlock
    {
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Math.Clamp(value, 0f, 1f); } }
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
    }
}
