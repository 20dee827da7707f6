/*
 * Every frame, copies the slider's value into the scroll view's vertical normalized position, so
 * the slider drives the scrolling.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewSlider : MonoBehaviour
{
    public ScrollRect Rect;
    public Slider ScrollSlider;

    void Update()
    {
        Rect.verticalNormalizedPosition = ScrollSlider.value;
    }
}
