// Stand-in for TextMesh Pro (namespace TMPro): TMP_Text/TextMeshProUGUI keep their text and style and measure a
// preferred size (as the UI Text stand-in does); TMP_InputField keeps its text and raises onValueChanged when
// it changes (SetTextWithoutNotify doesn't); TMP_FontAsset is a blank font asset. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
        protected TMP_FontAsset() { }
    }

    // What the text's layout produced; here the characters of the text without its rich-text tags.
    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        string value = "";
        readonly TMP_TextInfo info = new TMP_TextInfo();

        public virtual string text { get => value; set => this.value = value ?? ""; }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool richText { get; set; } = true;
        public bool isRightToLeftText { get; set; }
        public float alpha
        {
            get => color.a;
            set { Color c = color; c.a = value; color = c; }
        }
        public virtual float preferredWidth => TextMeasure.Width(value, fontSize);
        public virtual float preferredHeight => TextMeasure.Height(value, fontSize, rectTransform != null ? rectTransform.rect.width : 0f);
        public int maxVisibleCharacters { get; set; } = 99999;
        public TMP_TextInfo textInfo { get { ForceMeshUpdate(); return info; } }
        public void ForceMeshUpdate() => info.characterCount = TextMeasure.Plain(value).Length;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        string value = "";
        OnChangeEvent changed = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get => changed; set => changed = value; }
        public string text { get => value; set => Set(value, true); }
        public void SetTextWithoutNotify(string input) => Set(input, false);

        void Set(string input, bool notify)
        {
            input ??= "";
            if (input == value) return;
            value = input;
            if (notify) changed.Invoke(value);
        }
    }
}
