// Stand-in for Unity's Transform and RectTransform: the hierarchy, local values and the UI rect rules.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => parentField;
            set => SetParent(value);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// In this stub the default is false, so the local values are kept, unlike Unity, whose
        /// one-argument overload defaults to true.
        /// </summary>
        public void SetParent(Transform newParent) => SetParent(newParent, false);

        /// <summary>
        /// In this stub worldPositionStays is ignored and the local values never change, unlike
        /// Unity, which adjusts them when it is true so that the world pose stays the same.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (parentField == newParent)
            {
                return;
            }
            if (parentField != null)
            {
                parentField.children.Remove(this);
            }
            else
            {
                Engine.roots.Remove(gameObject);
            }
            parentField = newParent;
            if (newParent != null)
            {
                newParent.children.Add(this);
            }
            else
            {
                Engine.roots.Add(gameObject);
            }
            Engine.RefreshHierarchy(gameObject);
        }

        /// <summary>
        /// In this stub a root object is left in place, unlike Unity, which reorders the scene's
        /// root objects.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            if (parentField == null)
            {
                return;
            }
            parentField.children.Remove(this);
            parentField.children.Insert(System.Math.Min(index, parentField.children.Count), this);
        }

        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public Quaternion rotation
        {
            get => parentField == null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField == null ? value : Inverse(parentField.rotation) * value;
        }

        private static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var scaled = new Vector3(point.x * localScale.x, point.y * localScale.y, point.z * localScale.z);
            var local = localRotation * scaled + localPosition;
            return parentField == null ? local : parentField.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = parentField == null ? point : parentField.InverseTransformPoint(point);
            var unrotated = Inverse(localRotation) * (local - localPosition);
            return new Vector3(unrotated.x / localScale.x, unrotated.y / localScale.y, unrotated.z / localScale.z);
        }

        internal virtual void CopyValues(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }

        internal void CopyFrom(Transform other)
        {
            CopyValues(other);
            parentField = other.parentField;
            children.AddRange(other.children);
            if (parentField != null)
            {
                parentField.children[parentField.children.IndexOf(other)] = this;
            }
            foreach (var child in children)
            {
                child.parentField = this;
            }
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; } = Vector2.zero;
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += new Vector2(offset.x * (1 - pivot.x), offset.y * (1 - pivot.y));
            }
        }

        public Rect rect
        {
            get
            {
                var parentSize = parent is RectTransform p ? new Vector2(p.rect.width, p.rect.height) : new Vector2(Screen.width, Screen.height);
                float width = anchorMin.x == anchorMax.x ? sizeDelta.x : parentSize.x * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float height = anchorMin.y == anchorMax.y ? sizeDelta.y : parentSize.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }

        internal override void CopyValues(Transform other)
        {
            base.CopyValues(other);
            if (other is RectTransform r)
            {
                anchoredPosition = r.anchoredPosition;
                sizeDelta = r.sizeDelta;
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
            }
        }
    }
}
