/*
 * Rebuilds a vertical list of InfoItemController entries from an InfoItem array. It stacks each
 * one below the previous one, sizes this container to fit them all, and scrolls an enclosing
 * ScrollRect back to the top.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
    [DisallowMultipleComponent]
    public class InfoListController : MonoBehaviour
    {
        [SerializeField]
        private InfoItemController infoItemPrefab;

        private readonly List<InfoItemController> itemInstances = new List<InfoItemController>();

        private void OnValidate()
        { }

        private void OnEnable()
        {
            ResetScrollPosition();
        }

        /// <summary>
        /// Replaces every entry: it destroys the old ones, builds new ones, then scrolls to the
        /// top.
        /// </summary>
        public void SetInfoItems(InfoItem[] items)
        {
            ClearInfoItems();
            BuildInfoItems(items);
            ResetScrollPosition();
        }

        private void ClearInfoItems()
        {
            foreach (InfoItemController item in itemInstances)
            {
                Destroy(item.gameObject);
            }

            itemInstances.Clear();
        }

        private void ResetScrollPosition()
        {
            ScrollRect scrollRect = GetComponentInParent<ScrollRect>();

            if (scrollRect)
            {
                // In a ScrollRect, a normalized y of 1 is the top of the content.
                scrollRect.normalizedPosition = new Vector2(0, 1);
            }
        }

        /// <summary>
        /// Places entries top to bottom by accumulating heights. With heights 100 and 60, they sit
        /// at y 0 and -100, and the container becomes 160 tall.
        /// </summary>
        private void BuildInfoItems(InfoItem[] items)
        {
            float position = 0;

            for (int i = 0; i < items.Length; i++)
            {
                InfoItemController instance = Instantiate(infoItemPrefab, transform);
                InfoItem item = items[i];

                instance.SetTitleAndContent(item.title, item.content);
                // Every entry except the last shows a divider.
                instance.SetDividerVisibility(i < items.Length - 1);

                // Layout item
                float height = instance.PreferredHeight;

                RectTransform rectTransform = (RectTransform)instance.transform;

                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height);

                rectTransform.anchoredPosition = new Vector2(0, -position);

                position += height;

                itemInstances.Add(instance);
            }

            RectTransform selfTransform = (RectTransform)transform;

            selfTransform.sizeDelta = new Vector2(selfTransform.sizeDelta.x, position);
        }
    }
}
