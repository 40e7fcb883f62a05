// Stand-in for Unity's uGUI ScrollRect, AspectRatioFitter and CanvasScaler (UnityEngine.UI): they hold their settings;
// ScrollRect's normalizedPosition setter raises onValueChanged when the position moves. No layout is computed.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        Vector2 position = new Vector2(0, 1);

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return position; }
            // Only stores the value and raises onValueChanged at once, while Unity's ScrollRect
            // moves the content and raises the event in a later LateUpdate.
            set
            {
                if (position != value)
                {
                    position = value;
                    m_OnValueChanged.Invoke(value);
                }
            }
        }
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        [SerializeField] private float m_AspectRatio = 1;

        public float aspectRatio
        {
            get { return m_AspectRatio; }
            set { m_AspectRatio = value; }
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void Update()
        {
        }
    }

    public class CanvasScaler : MonoBehaviour
    {
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800, 600);

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; }
        }
    }
}
