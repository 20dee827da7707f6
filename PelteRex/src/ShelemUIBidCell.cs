/*
 * Holds one bid number in the Shelem bid picker. The scroller sets its value, width, font size and
 * alpha every frame as it scrolls.
 */
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShelemUIBidCell : MonoBehaviour
{
    [SerializeField] 
    private RTLTextMeshPro value;
    [SerializeField] 
    private LayoutElement layoutElement;

    public int       Index;
    public int       Value;
    public RectTransform rect;
    float maxFontSize = 80;

    public void Setup(int index, int bidValue)
    {
        Index = index;
        Value = bidValue;
        value.text = bidValue.ToString();
    }
    public void SetWidth(float width)
    {
        layoutElement.preferredWidth = width;
        
        // Also sets sizeDelta so the rect width changes right away, not only once the layout
        // rebuilds.
        rect.sizeDelta = new Vector2(width, rect.sizeDelta.y);
    }

    public void SetFontSize(float size) => value.fontSize = size;
    /// <summary>
    /// Takes alpha on a 0 to 255 scale. For example, 190 becomes about 0.745.
    /// </summary>
    public void SetAlpha  (float alpha255) => value.alpha = alpha255 / 255f;
}
