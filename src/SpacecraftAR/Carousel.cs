/*
 * Shows a swipeable horizontal row of CarouselItem instances built from CarouselItemData. itemData
 * and itemInstances share indices. UseCarouselItems or UseCarouselItemsFromList must run first to
 * build, lay out and reset the row; the selection methods and the gesture handlers then change
 * selectedIndex and start SnapCoroutine, which eases the content onto the selected item. While
 * dragging or snapping, lean (the selected item's offset as a fraction of viewport width) drives
 * the text parallax and the background blend. Taps raise CarouselItemSelected, and on the vehicle
 * view a selection change toggles download hints looked up in ParseConfigFile.
 */
using System.Collections;
using System.Collections.Generic;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;
using UnityEngine.UI;

namespace SpacecraftAR
{
    [DisallowMultipleComponent]
    public class Carousel : MonoBehaviour
    {
        [SerializeField]
        public CarouselItem carouselItemPrefab;

        [SerializeField]
        private RectTransform viewport;

        [SerializeField]
        private RectTransform content;

        [SerializeField]
        private Image leftArrow;

        [SerializeField]
        private Image rightArrow;

        [SerializeField, Header("Layout")]
        private int spacing;

        [SerializeField, Header("Drag Behavior")]
        private float parallaxMultiplier = 200;

        [SerializeField, Range(0, 1)]
        private float snapThreshold = 0.5f;

        [Tooltip("The lerp factor when snapping to the selected item.")]
        [SerializeField, Range(0, 1)]
        private float snapSpeed = 0.5f;

        [Tooltip("The lower limit of the snap animation. Any distance under the margin will be skipped and the focused item will be snapped into place.")]
        [SerializeField]
        private float snapMargin = 1;

        /// <summary>
        /// Source data, indexed the same way as itemInstances and selectedIndex.
        /// </summary>
        private readonly List<CarouselItemData> itemData = new List<CarouselItemData>();

        [SerializeField, Header("Gestures")]
        private TapGesture tapGesture;

        [SerializeField]
        private ScreenTransformGesture dragGesture;

        public delegate void CarouselItemSelectedHandler(object sender, CarouselItemData item);
        /// <summary>
        /// Raised by a tap that arrives while not Dragging, with the data of the focused item.
        /// </summary>
        public event CarouselItemSelectedHandler CarouselItemSelected;

        /// <summary>
        /// Set when a drag starts and cleared only when a snap coroutine finishes, so button
        /// navigation and taps are ignored both during a drag and during the snap that follows it.
        /// </summary>
        public bool Dragging { get; private set; }

        public int selectedIndex = 0;

        private List<CarouselItem> itemInstances = new List<CarouselItem>();

        /// <summary>
        /// Ranges from -1 to 1 and is positive when the content has moved left of the selected
        /// item's rest position, toward the next item; 0 means the item is centered.
        /// </summary>
        private float lean;

        /// <summary>
        /// Screen x of the pointer when the current drag began; DraggedHandler measures distance
        /// from it.
        /// </summary>
        private float dragStart;

        /// <summary>
        /// Kept so a running snap can be stopped before a new one starts or when a drag begins.
        /// </summary>
        private IEnumerator snapCoroutine;

        private ParseConfigFile config;

        private void OnEnable()
        {
            // Subscriptions are paired with the removals in OnDisable, so disabling and
            // re-enabling does not attach the handlers twice.
            tapGesture.Tapped += TappedHandler;
            dragGesture.Transformed += DraggedHandler;

            dragGesture.TransformStarted += DragStartedHandler;
            dragGesture.TransformCompleted += DragCompletedHandler;

            // Used by showHideDownloadUI for vehicle lookups and bundle checks.
            config = FindObjectOfType<ParseConfigFile>();

            Debug.Log(string.Empty);

            // Sets the navbar title from the parent's name; this assumes the parent holds a
            // Navbar/TitleButton/Title hierarchy with a Text.
            if (transform.parent.gameObject.name.Contains("SelectVehicleView"))
            {
                transform.parent.Find("Navbar").transform.Find("TitleButton").transform.Find("Title").GetComponent<Text>().text = "Select Vehicle";
            }

            if (transform.parent.gameObject.name.Contains("SelectMissionView"))
            {
                transform.parent.Find("Navbar").transform.Find("TitleButton").transform.Find("Title").GetComponent<Text>().text = "Select Mission";
            }
        }

        private void OnDisable()
        {
            tapGesture.Tapped -= TappedHandler;

            dragGesture.Transformed -= DraggedHandler;
            dragGesture.TransformStarted -= DragStartedHandler;
            dragGesture.TransformCompleted -= DragCompletedHandler;
        }

        private void Update()
        {
            // Each arrow shows only when there is an item in that direction; with no items, both
            // are hidden.
            leftArrow.enabled = selectedIndex > 0;
            rightArrow.enabled = selectedIndex < itemInstances.Count - 1;
        }

        /// <summary>
        /// Blends the selected item's blurred background with its neighbor's, using |lean| as the
        /// weight.
        /// </summary>
        public void UpdateMenuBackground(MenuBackground background)
        {
            if (itemInstances.Count == 0)
            {
                return;
            }

            // The neighbor is on the side being leaned toward. With lean 0 it is the previous
            // item, and it is clamped to a valid index, so at either end it can be the selected
            // item itself.
            int neighborIndex = Mathf.Clamp(selectedIndex + (lean > 0 ? 1 : -1), 0, itemInstances.Count - 1);

            CarouselItemData item = itemData[selectedIndex];
            CarouselItemData neighbor = itemData[neighborIndex];

            background.UpdateBackground(item.CarouselBlurredBackground.texture, neighbor.CarouselBlurredBackground.texture, Mathf.Abs(lean));
        }

        /// <summary>
        /// Requires at least one item, since selectedIndex indexes itemData directly.
        /// </summary>
        public CarouselItemData GetFocusedItemData()
        {
            return itemData[selectedIndex];
        }

        public int getSelectedIndex()
        {
            return selectedIndex;
        }

        /// <summary>
        /// Resets the selection and the content position before rebuilding, so item 0, laid out at
        /// x 0, sits at rest. Layout needs the instances built first, and UpdateActiveCarouselItems
        /// then hides every item beyond index 1.
        /// </summary>
        public void UseCarouselItems(IEnumerable<CarouselItemData> items)
        {
            Dragging = false;
            selectedIndex = 0;
            content.anchoredPosition = Vector2.zero;

            // Update base data
            itemData.Clear();
            itemData.AddRange(items);

            // Build instances
            ClearCarouselItems();
            BuildCarouselItems();
            LayoutCarouselItems();
            UpdateActiveCarouselItems();
        }

        public void UseCarouselItemsFromList(IEnumerable<CarouselItemData> items)
        {
            Dragging = false;
            selectedIndex = 0;
            content.anchoredPosition = Vector2.zero;

            // Update base data
            itemData.Clear();
            itemData.AddRange(items);

            // Copied into a list so BuildCarouselItemsFromList can index it; it must have the same
            // count as itemData, which sets the loop bound there.
            List<CarouselItemData> dataList = new List<CarouselItemData>(items);

            // Build instances
            ClearCarouselItems();
            BuildCarouselItemsFromList(dataList);
            LayoutCarouselItems();
            UpdateActiveCarouselItems();
        }

        /// <summary>
        /// Button navigation: stops at the last item, restarts the snap animation toward the new
        /// index, and refreshes the download hints even when the index did not change.
        /// </summary>
        public void SelectNextItem()
        {
            // Don't proceed if we're already animating
            if (Dragging)
            {
                return;
            }

            if (selectedIndex < itemInstances.Count - 1)
            {
                // Update selected index
                selectedIndex++;

                // Start item snap animation
                StopSnapCoroutine();
                StartCoroutine(snapCoroutine = SnapCoroutine());
            }

            Debug.Log("---- Carousel->SelectNextItem -- selectedIndex: " + selectedIndex);

            showHideDownloadUI();
        }

        public void SelectPreviousItem()
        {
            // Don't proceed if we're already animating
            if (Dragging)
            {
                return;
            }

            if (selectedIndex > 0)
            {
                // Update selected index
                selectedIndex--;

                // Start item snap animation
                StopSnapCoroutine();
                StartCoroutine(snapCoroutine = SnapCoroutine());
            }

            showHideDownloadUI();

            Debug.Log("Carousel.SelectNextItem: selectedIndex: " + selectedIndex + string.Empty + this.name);
        }

        /// <summary>
        /// Acts only when the parent is named exactly SelectVehicleView. A vehicle that is neither
        /// included in the app nor downloaded as a bundle gets the download image and its file
        /// size; otherwise those are hidden. It assumes the Content child at selectedIndex is the
        /// item for that index.
        /// </summary>
        private void showHideDownloadUI()
        {
            if (transform.parent.name.Equals("SelectVehicleView"))
            {
                Debug.Log(config.getVehicle(itemData[selectedIndex].CarouselName).vehicleName + " -- isIncludedInApp: " + config.getVehicle(itemData[selectedIndex].CarouselName).isIncludedInApp + "  --Is Bundle Downloaded: " + config.CheckForBundle(config.getVehicleModelName(itemData[selectedIndex].CarouselName)));

                var vehicle = config.getVehicle(itemData[selectedIndex].CarouselName);

                if (vehicle.isIncludedInApp == false && config.CheckForBundle(config.getVehicleModelName(itemData[selectedIndex].CarouselName)) == false)
                {
                    Debug.Log("Model needs downloading");
                    transform.parent.Find("Navbar").transform.Find("TitleButton").transform.Find("Title").GetComponent<Text>().text = "Download Vehicle";

                    transform.Find("Viewport").transform.Find("Content").transform.GetChild(selectedIndex).transform.Find("Background").transform.Find("DownloadImage").gameObject.SetActive(true);

                    transform.Find("Viewport").transform.Find("Content").transform.GetChild(selectedIndex).transform.Find("Background").transform.Find("DownloadTitle").gameObject.SetActive(true);
                    transform.Find("Viewport").transform.Find("Content").transform.GetChild(selectedIndex).transform.Find("Background").transform.Find("DownloadTitle").transform.Find("Title").GetComponent<Text>().text = "Download\n" + itemData[selectedIndex].CarouselName + ": " + config.vehicleDictionary[itemData[selectedIndex].CarouselName].ModelDownloadFilesize;
                }
                else
                {
                    Debug.Log("Model is available");
                    transform.parent.Find("Navbar").transform.Find("TitleButton").transform.Find("Title").GetComponent<Text>().text = "Select Vehicle";

                    transform.Find("Viewport").transform.Find("Content").transform.GetChild(selectedIndex).transform.Find("Background").transform.Find("DownloadImage").gameObject.SetActive(false);

                    transform.Find("Viewport").transform.Find("Content").transform.GetChild(selectedIndex).transform.Find("Background").transform.Find("DownloadTitle").gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, but the list is emptied right away, so
        /// later code only sees the new instances.
        /// </summary>
        private void ClearCarouselItems()
        {
            for (int i = 0; i < itemInstances.Count; i++)
            {
                Destroy(itemInstances[i].gameObject);
            }

            itemInstances.Clear();
        }

        private void BuildCarouselItems()
        {
            for (int i = 0, count = itemData.Count; i < count; i++)
            {
                CarouselItem instance = Instantiate(carouselItemPrefab, content);

                // The index and count passed here show as a 1-based position out of the total,
                // such as 1 and 3.
                instance.UseCarouselData(i, count, itemData[i]);

                instance.name = "Carousel Item (" + i + ")";

                itemInstances.Add(instance);
            }
        }

        /// <summary>
        /// Builds one instance per itemData entry from the matching ciDataList entry, makes the
        /// returned list the carousel's itemInstances, and returns it.
        /// </summary>
        public List<CarouselItem> BuildCarouselItemsFromList(List<CarouselItemData> ciDataList)
        {
            List<CarouselItem> instances = new List<CarouselItem>();

            for (int i = 0, count = itemData.Count; i < count; i++)
            {
                CarouselItem instance = Instantiate(carouselItemPrefab, content);

                instance.UseCarouselData(i, count, ciDataList[i]);

                instance.name = "Carousel Item (" + i + ")";

                instances.Add(instance);
                itemInstances = instances;
            }

            return instances;
        }

        /// <summary>
        /// Each item stretches over the content rect and is then shifted right by its slot. With a
        /// viewport 800 wide and spacing 20, items sit at x 0, 820 and 1640.
        /// </summary>
        private void LayoutCarouselItems()
        {
            float width = viewport.rect.width;

            float position = 0;

            for (int i = 0; i < itemInstances.Count; i++)
            {
                RectTransform item = (RectTransform)itemInstances[i].transform;

                item.anchorMin = Vector2.zero;
                item.anchorMax = Vector2.one;

                item.anchoredPosition = new Vector2(position, 0);

                position += width + spacing;
            }
        }

        /// <summary>
        /// The selected item's on-screen offset is content x plus item x. For example, at index 1
        /// (item x 820) dragged 200 left, content x is -1020, the offset is -200, and lean is
        /// -(-200/800) = 0.25.
        /// </summary>
        private void UpdateLean()
        {
            float itemX = itemInstances[selectedIndex].RectTransform.anchoredPosition.x;
            float contentX = content.anchoredPosition.x;

            float position = contentX + itemX;

            lean = -Mathf.Clamp(position / viewport.rect.width, -1, 1);

            // Apply parallax multiplier
            UpdateParallax();
        }

        /// <summary>
        /// Offsets the text of the previous, selected and next items by their distance from center.
        /// With lean 0.25 and a multiplier of 200, they move by -250, -50 and 150.
        /// </summary>
        private void UpdateParallax()
        {
            if (selectedIndex > 0)
            {
                itemInstances[selectedIndex - 1].UpdateParallax((-1 - lean) * parallaxMultiplier);
            }

            if (selectedIndex < itemInstances.Count - 1)
            {
                itemInstances[selectedIndex + 1].UpdateParallax((1 - lean) * parallaxMultiplier);
            }

            itemInstances[selectedIndex].UpdateParallax((0 - lean) * parallaxMultiplier);
        }

        /// <summary>
        /// Only the selected item and its direct neighbors stay active; with selectedIndex 3, only
        /// items 2, 3 and 4 are shown.
        /// </summary>
        private void UpdateActiveCarouselItems()
        {
            for (int i = 0; i < itemInstances.Count; i++)
            {
                // Update active state
                bool active = i >= selectedIndex - 1 && i <= selectedIndex + 1;

                itemInstances[i].gameObject.SetActive(active);
            }
        }

        private void TappedHandler(object sender, System.EventArgs args)
        {
            // Always ignore taps while dragging
            if (Dragging)
            {
                return;
            }

            // Notify the event handler
            if (CarouselItemSelected != null)
            {
                CarouselItemData item = itemData[selectedIndex];

                CarouselItemSelected(this, item);
            }
        }

        /// <summary>
        /// Stops any running snap so it does not fight the drag over the content position.
        /// </summary>
        private void DragStartedHandler(object sender, System.EventArgs args)
        {
            // Store the drag start position
            dragStart = dragGesture.ScreenPosition.x;

            Dragging = true;

            StopSnapCoroutine();
        }

        /// <summary>
        /// Content follows the pointer from the rest position of the selected item, which is the
        /// negative of its x, plus the distance dragged.
        /// </summary>
        private void DraggedHandler(object sender, System.EventArgs args)
        {
            // Compute the distance moved
            float distance = dragGesture.ScreenPosition.x - dragStart;

            // handle rubberbanding
            if (selectedIndex == 0)
            {
                distance = Mathf.Min(distance, viewport.rect.width * 0.1f);
            }

            if (selectedIndex == itemInstances.Count - 1)
            {
                distance = Mathf.Max(distance, viewport.rect.width * -0.1f);
            }

            // Get selected item
            RectTransform selectedItem = itemInstances[selectedIndex].RectTransform;

            // Set content position
            float x = (0 - selectedItem.anchoredPosition.x) + distance;

            content.anchoredPosition = new Vector2(x, 0);

            // Calculate lean
            UpdateLean();
        }

        /// <summary>
        /// The selection moves at most one item per drag, toward the lean. Past the threshold the
        /// index changes and the download hints refresh; either way the content snaps to the
        /// selected item.
        /// </summary>
        private void DragCompletedHandler(object sender, System.EventArgs args)
        {
            // Handle swiping past the threshold
            if (Mathf.Abs(lean) > snapThreshold)
            {
                int neighborIndex = Mathf.Clamp(selectedIndex + (lean > 0 ? 1 : -1), 0, itemInstances.Count - 1);
                selectedIndex = neighborIndex;
                showHideDownloadUI();
            }

            // Start the snap coroutine
            StopSnapCoroutine();
            StartCoroutine(snapCoroutine = SnapCoroutine());
        }

        /// <summary>
        /// Clearing the field lets a later call tell that no snap is running.
        /// </summary>
        private void StopSnapCoroutine()
        {
            if (snapCoroutine != null)
            {
                StopCoroutine(snapCoroutine);

                snapCoroutine = null;
            }
        }

        /// <summary>
        /// Activates the items around the new selection, then each frame lerps the content a
        /// snapSpeed fraction of the remaining distance toward the target. With speed 0.5 from 400
        /// away and margin 1, it takes 9 frames (400/2^9 ≈ 0.78); it then jumps exactly onto the
        /// target and clears Dragging.
        /// </summary>
        private IEnumerator SnapCoroutine()
        {
            // Update visible items
            UpdateActiveCarouselItems();

            // Compute target position
            CarouselItem item = itemInstances[selectedIndex];
            Vector2 target = new Vector2(0 - item.RectTransform.anchoredPosition.x, 0);

            // Snap items to selected position
            float delta = Mathf.Abs(target.x - content.anchoredPosition.x);

            while (delta > snapMargin)
            {
                // Update content position
                content.anchoredPosition = Vector2.Lerp(content.anchoredPosition, target, snapSpeed);

                // Update delta
                delta = Mathf.Abs(target.x - content.anchoredPosition.x);

                // Update lean
                UpdateLean();

                yield return null;
            }

            // The snapping has finished, just update the lean value
            content.anchoredPosition = target;
            UpdateLean();

            Dragging = false;
        }
    }
}
