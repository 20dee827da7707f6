/*
 * Scrolls a RawImage texture by shifting its uvRect offset at moveSpeed per unscaled second, so
 * the pattern keeps moving while timeScale is zero. UVRect's width and height set the tiling.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class SelvoroPatternMoveEffect : MonoBehaviour
{
    private RawImage rawImage;

    public Rect UVRect = new Rect(0, 0, 9, 11);

    public Vector2 moveSpeed;

    private void Awake()
    {
        rawImage = gameObject.GetComponent<RawImage>();
    }

    private void LateUpdate()
    {
        UVRect.x = rawImage.uvRect.x + moveSpeed.x * Time.unscaledDeltaTime;
        UVRect.y = rawImage.uvRect.y + moveSpeed.y * Time.unscaledDeltaTime;
        rawImage.uvRect = UVRect;
    }
}
