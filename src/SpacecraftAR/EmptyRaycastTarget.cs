using UnityEngine.UI;

namespace SpacecraftAR
{
    // Raycast target used to block UI interaction without displaying anything
    public class EmptyRaycastTarget : Graphic
    {
        // We override the state change functions to prevent unnecessary renders
        public override void SetMaterialDirty()
        { }

        /// <summary>
        /// No-op, so geometry is never rebuilt after the first populate.
        /// </summary>
        public override void SetVerticesDirty()
        { }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Clear the mesh so we don't have any empty primitives rendered
            vh.Clear();
        }
    }
}
