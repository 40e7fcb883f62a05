/*
 * Switches a placed vehicle between its normal scale and full size. Awake sets the full-size scale
 * to the inverse of the first child's local scale, so the child's scale times this object's
 * becomes 1 on each axis; a child at 0.02 gives 50. SetFullSize ignores repeat requests.
 * UpdateScale then swaps the scale, shifts the object down by a config offset, and moves the touch
 * controller's height values with it. UpdateTouchController freezes touch scaling at full size.
 */
using UnityEngine;

namespace SpacecraftAR
{
    [DisallowMultipleComponent]
    public partial class VehicleFullSizeController : MonoBehaviour
    {
        private ARTouchController touchController;
        private ParseConfigFile parseConfig;
        private Vector3 fullsizeScale, previousScale;

        public bool IsFullSize { get; private set; }

        private void Awake()
        {
            Vector3 normalScale = transform.GetChild(0).localScale;
            fullsizeScale = new Vector3(1f / normalScale.x, 1f / normalScale.y, 1f / normalScale.z);
            parseConfig = FindObjectOfType<ParseConfigFile>();
        }

        public void SetFullSize(bool isFullSize)
        {
            Debug.Log("gameObject.name: " + gameObject.name);
            if (IsFullSize == isFullSize)
                return;

            IsFullSize = isFullSize;
            UpdateScale();
            UpdateTouchController();
        }

        private void UpdateScale()
        {
            float fullSizeVerticalOffset = 0;

            try
            {
                // The model name is the object's name minus its last 15 characters; any failure
                // here, including a short name, an unknown vehicle or an unparsable value, leaves
                // the offset at 0.
                string tempString = parseConfig.getVehicleByModelName(gameObject.name.Substring(0, gameObject.name.Length - 15)).modelFullSizeOffset;
                fullSizeVerticalOffset = float.Parse(tempString);
            }
            catch (System.Exception e)
            {
                Debug.Log("Exception thrown while parsing vehicleFullSizeOffset for vehicle " + gameObject.name + " -- " + e);
            }
            Debug.Log("gameObject.name: " + gameObject.name + "  --  fullSizeVerticalOffset" + fullSizeVerticalOffset);

            // Looks up the touch controller before it is used below.
            UpdateTouchController();
            if (IsFullSize)
            {
                // IsFullSize starts false and repeat requests are ignored, so the restoring branch
                // only runs after this one has saved previousScale.
                previousScale = transform.localScale;
                transform.localScale = fullsizeScale;
                //correct verticle positions for the full size scale
                Debug.Log("AA IsFullSize transform.localPosition: (" + transform.localPosition.x + ", " + transform.localPosition.y + ", " + transform.localPosition + ")");
                // The same offset is subtracted here and added back when leaving full size; with
                // an offset of 0.5, y goes from 1.0 to 0.5 and back to 1.0, as long as the config
                // value is unchanged.
                touchController.accumulatedHeight = touchController.accumulatedHeight - fullSizeVerticalOffset;
                touchController.planeLevel = touchController.planeLevel - fullSizeVerticalOffset;
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y - fullSizeVerticalOffset, transform.localPosition.z);
                Debug.Log("BB IsFullSize transform.localPosition: (" + transform.localPosition.x + ", " + transform.localPosition.y + ", " + transform.localPosition + ")");
            }
            else
            {
                //correct verticle positions based on us resetting scale
                Debug.Log("AA IsFullSize transform.localPosition: (" + transform.localPosition.x + ", " + transform.localPosition.y + ", " + transform.localPosition + ")");
                touchController.accumulatedHeight = touchController.accumulatedHeight + fullSizeVerticalOffset;
                touchController.planeLevel = touchController.planeLevel + fullSizeVerticalOffset;
                transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + fullSizeVerticalOffset, transform.localPosition .z);
                Debug.Log("AA IsFullSize transform.localPosition: (" + transform.localPosition.x + ", " + transform.localPosition.y + ", " + transform.localPosition + ")");
                transform.localScale = previousScale;
            }
            touchController.ResetGestureLock();
        }

        private void UpdateTouchController()
        {
            if (touchController == null)
                touchController = GetComponent<ARTouchController>();
            if (touchController == null)
                return;

            // Touch scaling is frozen while the vehicle is full size.
            touchController.FreezeScaling = IsFullSize;
        }
    }
}
