/*
 * Moves an icon around a circle that starts and ends at its original anchored position, looping
 * while the coroutine runs. Awake records that position and OnEnable starts the coroutine. Each
 * frame the coroutine advances a 0..1 progress value, eases it into an angle and writes the
 * rounded position.
 */
using UnityEngine;

/// <summary>
/// Simple helper that animates an ARView assist icon along a circle around its start position.
/// </summary>
public class ARViewSearchingHelper : MonoBehaviour {
    [SerializeField] private RectTransform icon = null;
    [SerializeField] private float speed = 0.5f;
    [SerializeField] private float radius = 50f;
    private Vector2 phoneStartPosition;

    private void Awake () {
        phoneStartPosition = icon.anchoredPosition;
    }

    private void OnEnable () {
        StartCoroutine(AnimationCoroutine());
    }

    private System.Collections.IEnumerator AnimationCoroutine () {
        float theta = 0f;
        Vector2 offset = Vector2.zero;
        while (true) {
            float eased = EasingFunction.EaseInOutCubic(0, Mathf.PI * 2f, theta);
            offset.x = Mathf.Sin(eased);
            // The offset (sin, 1 - cos) is zero at angles 0 and 2π, so each lap begins and ends at
            // the start. At π it is (0, 2), two radii above the start.
            offset.y = 1f - Mathf.Cos(eased);
            Vector2 position = phoneStartPosition + offset * radius;
            icon.anchoredPosition = new Vector2(
                Mathf.RoundToInt(position.x),
                Mathf.RoundToInt(position.y));

            // With speed 0.5, theta reaches 1 after about 2 seconds and then restarts at 0.
            if (theta < 1f) {
                theta += Time.deltaTime * speed;
            }
            else {
                theta = 0f;
            }
            yield return null;
        }
    }
}
