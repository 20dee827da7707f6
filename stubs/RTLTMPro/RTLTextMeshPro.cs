// Stand-in for RTLTMPro's RTLTextMeshPro: a TextMeshProUGUI for right-to-left text with its fixing options.
// Nothing is drawn, so the text is kept as given (the glyph shaping and reordering only matter on screen).
using TMPro;

namespace RTLTMPro
{
    public class RTLTextMeshPro : TextMeshProUGUI
    {
        public bool PreserveNumbers { get; set; }
        public bool ForceFix { get; set; }
    }
}
