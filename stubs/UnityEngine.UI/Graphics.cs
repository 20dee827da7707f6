// Stand-in for UnityEngine.UI's graphics: Graphic, MaskableGraphic, Image, RawImage, Text, Mask, Outline,
// IMaterialModifier and MaskUtilities. They keep their values (colour, sprite, fillAmount clamped 0..1, text);
// nothing is drawn. Text measures its preferred size from its font size, one advance of half the size a character.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }

    public abstract class Graphic : UIBehaviour
    {
        Color graphicColor = Color.white;

        public virtual Color color { get => graphicColor; set => graphicColor = value; }
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>(true);

        // Nothing is drawn: no material is rebuilt, and a fade (it acts on the renderer only) changes nothing.
        public virtual void SetMaterialDirty() { }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
        public virtual void SetNativeSize() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        float fill = 1f;
        float ppuMultiplier = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool fillCenter { get; set; } = true;
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
        public bool fillClockwise { get; set; } = true;
        public int fillOrigin { get; set; }
        public float pixelsPerUnitMultiplier { get => ppuMultiplier; set => ppuMultiplier = Mathf.Max(0.01f, value); }
        Sprite activeSprite => sprite;
        public override Texture mainTexture => activeSprite != null ? activeSprite.texture : null;
        public float preferredWidth => activeSprite != null ? activeSprite.rect.width / pixelsPerUnit : 0f;
        public float preferredHeight => activeSprite != null ? activeSprite.rect.height / pixelsPerUnit : 0f;

        public float pixelsPerUnit
        {
            get
            {
                float spritePpu = activeSprite != null ? activeSprite.pixelsPerUnit : 100f;
                float canvasPpu = canvas != null ? canvas.referencePixelsPerUnit : 100f;
                return spritePpu / canvasPpu;
            }
        }

        // The rect takes the sprite's pixel size, scaled by the sprite's and the canvas's pixels per unit.
        public override void SetNativeSize()
        {
            Sprite s = activeSprite;
            RectTransform rt = rectTransform;
            if (s == null || rt == null) return;
            float ppu = pixelsPerUnit * pixelsPerUnitMultiplier;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width / ppu, s.rect.height / ppu);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public override Texture mainTexture => texture;

        public override void SetNativeSize()
        {
            if (texture == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height);
        }
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        string value = "";

        public Text() { color = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f); }

        public virtual string text { get => value; set => this.value = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }

        // The text wraps at its rect's width.
        public virtual float preferredWidth => TextMeasure.Width(value, fontSize);
        public virtual float preferredHeight => TextMeasure.Height(value, fontSize, rectTransform != null ? rectTransform.rect.width : 0f);
    }

    // The plain text metric the text stand-ins share: a character advances half the font size, a line is
    // 1.15 font sizes high; rich-text tags take no room.
    internal static class TextMeasure
    {
        internal static string Plain(string s) => System.Text.RegularExpressions.Regex.Replace(s ?? "", "<[^>]*>", "");

        internal static float Width(string s, float size)
        {
            float max = 0f;
            foreach (string line in Plain(s).Split('\n')) max = Mathf.Max(max, line.Length * size * 0.5f);
            return max;
        }

        internal static float Height(string s, float size, float wrapWidth)
        {
            string plain = Plain(s);
            if (plain.Length == 0) return 0f;
            int lines = 0;
            foreach (string line in plain.Split('\n'))
            {
                float w = line.Length * size * 0.5f;
                lines += wrapWidth > 0f && w > wrapWidth ? Mathf.CeilToInt(w / wrapWidth) : 1;
            }
            return lines * size * 1.15f;
        }
    }

    public class Mask : UIBehaviour, IMaterialModifier
    {
        Material stencilSource, stencilMaterial;
        Graphic maskGraphic;

        public bool showMaskGraphic { get; set; } = true;
        public Graphic graphic => maskGraphic != null ? maskGraphic : maskGraphic = GetComponent<Graphic>();
        public RectTransform rectTransform => transform as RectTransform;

        public virtual bool MaskEnabled() => IsActive() && graphic != null;

        protected override void OnEnable() { if (graphic != null) graphic.SetMaterialDirty(); MaskUtilities.NotifyStencilStateChanged(this); }
        protected override void OnDisable() { if (graphic != null) graphic.SetMaterialDirty(); MaskUtilities.NotifyStencilStateChanged(this); }

        // With the mask on, the graphic draws with a stencil-writing copy of its material (one copy a source).
        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            if (!MaskEnabled()) return baseMaterial;
            if (baseMaterial == null) return null;
            // Only one stencil level exists here: every mask writes 1 with Always/Replace, as an
            // outermost mask does, while Unity gives a mask nested inside other masks a higher
            // stencil value and read/write masks.
            if (stencilMaterial == null || stencilSource != baseMaterial)
            {
                stencilSource = baseMaterial;
                stencilMaterial = new Material(baseMaterial) { name = baseMaterial.name + " (Stencil)" };
                stencilMaterial.SetFloat(Shader.PropertyToID("_Stencil"), 1f);
                stencilMaterial.SetFloat(Shader.PropertyToID("_StencilComp"), 8f);
                stencilMaterial.SetFloat(Shader.PropertyToID("_StencilOp"), 2f);
                stencilMaterial.SetFloat(Shader.PropertyToID("_ColorMask"), showMaskGraphic ? 15f : 0f);
            }
            return stencilMaterial;
        }
    }

    public static class MaskUtilities
    {
        // The masked graphics below the mask rebuild their materials.
        public static void NotifyStencilStateChanged(Component mask)
        {
            if (mask == null || mask.gameObject == null) return;
            foreach (MaskableGraphic g in mask.GetComponentsInChildren<MaskableGraphic>(true))
                if (g.gameObject != mask.gameObject) g.SetMaterialDirty();
        }
    }

    /// <summary>
    /// Unity's Outline adds offset copies of the graphic's vertices to its mesh; this one only
    /// holds its colour and distance.
    /// </summary>
    public class Outline : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
    }
}
