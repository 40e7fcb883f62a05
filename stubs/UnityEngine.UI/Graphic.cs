// Stand-in for Unity's uGUI graphics (UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage, VertexHelper,
// BaseMeshEffect) and UnityEngine.UIVertex. In the engine's rebuild step each dirty, active and enabled Graphic is
// meshed again (OnPopulateMesh, then each enabled BaseMeshEffect); the triangle stream is kept in Graphic.Mesh.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color color;
        public Vector2 uv0;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        static readonly List<Graphic> live = new List<Graphic>();
        static Material defaultMaterial;

        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Material m_Material;
        bool dirty;

        static Graphic()
        {
            Engine.Rebuild += RebuildAll;
            Engine.Resetting += live.Clear;
        }

        // The triangle stream of the last rebuild (six vertices per quad).
        public List<UIVertex> Mesh { get; } = new List<UIVertex>();

        public bool IsDirty => dirty;

        public Color color
        {
            get { return m_Color; }
            // Always marks the graphic dirty, even for the same colour, while Unity's setter does
            // so only when the value changes.
            set { m_Color = value; SetVerticesDirty(); }
        }

        public virtual Material material
        {
            get
            {
                if (m_Material != null)
                {
                    return m_Material;
                }
                if (defaultMaterial == null)
                {
                    defaultMaterial = new Material { name = "Default UI Material" };
                }
                return defaultMaterial;
            }
            set { m_Material = value; SetMaterialDirty(); }
        }

        public RectTransform rectTransform => transform as RectTransform;

        public virtual void SetMaterialDirty()
        {
            dirty = true;
        }

        public virtual void SetVerticesDirty()
        {
            dirty = true;
        }

        public virtual void SetAllDirty()
        {
            SetMaterialDirty();
            SetVerticesDirty();
        }

        /// <summary>
        /// Empty in this stub: OnEngineEnable marks the graphic dirty and registers it for
        /// rebuilds, where Unity's Graphic.OnEnable does that work.
        /// </summary>
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        internal override void OnEngineEnable()
        {
            base.OnEngineEnable();
            dirty = true;
            if (!live.Contains(this))
            {
                live.Add(this);
            }
        }

        internal override void OnEngineDisable()
        {
            base.OnEngineDisable();
            live.Remove(this);
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = LocalRect;
            vh.Clear();
            AddQuad(vh, r.x, r.y, r.x + r.width, r.y + r.height, color);
        }

        internal Rect LocalRect => rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0);

        // Corners bottom-left, top-left, top-right, bottom-right; triangles (0,1,2) and (2,3,0).
        internal static void AddQuad(VertexHelper vh, float x0, float y0, float x1, float y1, Color c)
        {
            int n = vh.currentVertCount;
            vh.AddVert(new Vector3(x0, y0, 0), c, new Vector2(0, 0));
            vh.AddVert(new Vector3(x0, y1, 0), c, new Vector2(0, 1));
            vh.AddVert(new Vector3(x1, y1, 0), c, new Vector2(1, 1));
            vh.AddVert(new Vector3(x1, y0, 0), c, new Vector2(1, 0));
            vh.AddTriangle(n, n + 1, n + 2);
            vh.AddTriangle(n + 2, n + 3, n);
        }

        static void RebuildAll()
        {
            foreach (Graphic g in live.ToArray())
            {
                if (g != null && g.dirty && g.isActiveAndEnabled)
                {
                    g.Rebuild();
                }
            }
        }

        void Rebuild()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            foreach (BaseMeshEffect effect in GetComponents<BaseMeshEffect>())
            {
                if (effect.enabled)
                {
                    effect.ModifyMesh(vh);
                }
            }
            vh.GetUIVertexStream(Mesh);
            dirty = false;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        /// <summary>
        /// The sprite only marks the graphic dirty here, and the mesh stays the plain rect quad,
        /// while Unity's Image builds its mesh from the sprite.
        /// </summary>
        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; SetAllDirty(); }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0, 0, 1, 1);

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; SetMaterialDirty(); }
        }

        public Rect uvRect
        {
            get { return m_UVRect; }
            // uvRect is never used in meshing here, so the quad keeps UVs 0 to 1, while Unity's
            // RawImage maps its corners to uvRect.
            set { m_UVRect = value; SetVerticesDirty(); }
        }
    }

    public class VertexHelper
    {
        readonly List<UIVertex> verts = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount => verts.Count;


        public void Clear()
        {
            verts.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color color, Vector2 uv0)
        {
            verts.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        }

        public void AddTriangle(int a, int b, int c)
        {
            indices.Add(a);
            indices.Add(b);
            indices.Add(c);
        }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in indices)
            {
                stream.Add(verts[i]);
            }
        }

        public void AddUIVertexTriangleStream(List<UIVertex> stream)
        {
            foreach (UIVertex v in stream)
            {
                indices.Add(verts.Count);
                verts.Add(v);
            }
        }
    }

    public abstract class BaseMeshEffect : MonoBehaviour
    {
        Graphic m_Graphic;

        protected Graphic graphic
        {
            get
            {
                if (m_Graphic == null)
                {
                    m_Graphic = GetComponent<Graphic>();
                }
                return m_Graphic;
            }
        }

        protected virtual void OnEnable()
        {
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
        }

        protected virtual void OnDisable()
        {
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }
}
