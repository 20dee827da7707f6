/*
 * Holds material copies made for AlphaMask objects and writes each mask's settings into them.
 * Three static lists hold the copies for hard stencil masks, soft child graphics and parent
 * display, each entry found by the pair of mask and source material. GetMaterial creates a copy on
 * first request and returns the same copy afterwards. UpdateMask writes the mask's current values
 * into that mask's copies, and ApplySoftProperties turns the mask's sprite, rect and fill settings
 * into shader parameters. ReleaseForMask destroys one mask's copies, while Clear and ResetStatics
 * destroy all of them, so this shared state only empties through those calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace Selvoro.UI
{
    /// <summary>
    /// Per-mask material copies for hard masks, soft children and parent display.
    /// </summary>
    internal static class AlphaMaskMaterialCache
    {
        /// <summary>
        /// Cached result of Shader.Find; ResetStatics sets both shader fields back to null.
        /// </summary>
        private static Shader _hardShader;
        private static Shader _softShader;

        /// <summary>
        /// Plain lists with linear search, keyed by the pair of mask and source material.
        /// </summary>
        private static readonly List<CacheEntry> HardMaterials = new List<CacheEntry>();
        /// <summary>
        /// Soft copies use the soft shader and carry the full mask geometry that
        /// ApplySoftProperties writes.
        /// </summary>
        private static readonly List<CacheEntry> SoftMaterials = new List<CacheEntry>();
        /// <summary>
        /// Parent display copies keep their source's shader and only get the colour mask value.
        /// </summary>
        private static readonly List<CacheEntry> ParentDisplayMaterials = new List<CacheEntry>();

        /// <summary>
        /// Property IDs are computed once when the class loads; they are internal so AlphaMask can
        /// set the same properties without looking names up again.
        /// </summary>
        internal static readonly int MaskTexId = Shader.PropertyToID("_MaskTex");
        internal static readonly int MaskWorldToLocalId = Shader.PropertyToID("_MaskWorldToLocal");
        internal static readonly int MaskRectId = Shader.PropertyToID("_MaskRect");
        internal static readonly int MaskUvRectId = Shader.PropertyToID("_MaskUvRect");
        internal static readonly int MaskInnerUvId = Shader.PropertyToID("_MaskInnerUv");
        internal static readonly int MaskBorderId = Shader.PropertyToID("_MaskBorder");
        internal static readonly int MaskPaddingId = Shader.PropertyToID("_MaskPadding");
        internal static readonly int MaskTileSizeId = Shader.PropertyToID("_MaskTileSize");
        internal static readonly int MaskImageTypeId = Shader.PropertyToID("_MaskImageType");
        internal static readonly int MaskFillCenterId = Shader.PropertyToID("_MaskFillCenter");
        internal static readonly int MaskFillId = Shader.PropertyToID("_MaskFill");
        internal static readonly int MaskRotationId = Shader.PropertyToID("_MaskRotation");
        internal static readonly int AlphaThresholdId = Shader.PropertyToID("_AlphaThreshold");
        internal static readonly int SoftnessId = Shader.PropertyToID("_Softness");
        internal static readonly int ReverseId = Shader.PropertyToID("_Reverse");
        internal static readonly int ColorMaskId = Shader.PropertyToID("_ColorMask");

        internal static Shader HardShader
        {
            get
            {
                // Shader.Find is cached; a missing shader stays null and is searched for again on
                // each access.
                if (_hardShader == null)
                    _hardShader = Shader.Find("UI/Advanced Alpha Mask");
                return _hardShader;
            }
        }

        internal static Shader SoftShader
        {
            get
            {
                // Same lazy lookup as HardShader: a shader that is not found stays null, and later
                // reads search again.
                if (_softShader == null)
                    _softShader = Shader.Find("UI/Soft Alpha Maskable");
                return _softShader;
            }
        }

        /// <summary>
        /// Runs before scene load so that cached statics do not carry over between play sessions
        /// when domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics()
        {
            // Clear runs first so every live copy is destroyed before the lists empty; the shader
            // fields are then nulled so the next read calls Shader.Find again.
            Clear();
            _hardShader = null;
            _softShader = null;
        }

        /// <summary>
        /// The caller supplies the shader, so AlphaMask.GetModifiedMaterial can check it for null
        /// and log an error before any copy is made.
        /// </summary>
        public static Material GetHardMaterial(AlphaMask mask, Material source, Shader shader)
            => GetMaterial(HardMaterials, mask, source, shader, "Hard");

        public static Material GetSoftMaterial(AlphaMask mask, Material source, Shader shader)
            => GetMaterial(SoftMaterials, mask, source, shader, "Soft");

        /// <summary>
        /// A null source returns null here, because source.shader would throw otherwise.
        /// </summary>
        public static Material GetParentDisplayMaterial(AlphaMask mask, Material source)
        {
            if (source == null) return null;
            return GetMaterial(ParentDisplayMaterials, mask, source, source.shader, "ParentDisplay");
        }

        /// <summary>
        /// Writes only the colour mask, from ShowMaskGraphic; a null material or mask returns
        /// without changes.
        /// </summary>
        public static void ApplyParentDisplayProperties(Material material, AlphaMask mask)
        {
            if (material == null || mask == null) return;
            material.SetFloat(ColorMaskId, mask.ShowMaskGraphic ? 15f : 0f);
        }

        /// <summary>
        /// One mask that draws with several source materials gets one copy per source; suffix only
        /// affects the copy's name.
        /// </summary>
        private static Material GetMaterial(List<CacheEntry> cache, AlphaMask mask, Material source, Shader shader, string suffix)
        {
            for (int i = 0; i < cache.Count; i++)
            {
                var entry = cache[i];
                // Entries with destroyed materials are skipped but stay in the list; a new copy is
                // appended for them.
                if (entry != null && entry.Material != null && entry.Mask == mask && entry.Source == source)
                    return entry.Material;
            }

            // new Material(source) starts with the source's properties, then the shader is
            // swapped. HideAndDontSave keeps the copy out of the hierarchy and out of saved
            // scenes, so only DestroyMaterial frees it.
            var material = new Material(source)
            {
                shader = shader,
                name = source.name + " (" + suffix + " AlphaMask)",
                hideFlags = HideFlags.HideAndDontSave
            };
            // The mask and source stored here serve both the lookup above and Release, which
            // removes entries by mask.
            cache.Add(new CacheEntry { Mask = mask, Source = source, Material = material });
            return material;
        }

        /// <summary>
        /// A null mask returns at once. Hard and parent display copies get updated in every mode;
        /// each loop only touches entries that belong to this mask.
        /// </summary>
        public static void UpdateMask(AlphaMask mask)
        {
            if (mask == null) return;
            UpdateHardMaterials(mask);
            UpdateParentDisplayMaterials(mask);
            // Same condition as AlphaMask.UsesSoftChildPath; soft materials are updated only while
            // that path is active.
            if (mask.Mode == AlphaMask.MaskMode.Soft || mask.Reverse)
                UpdateSoftMaterials(mask);
        }

        /// <summary>
        /// Each call scans the whole list and skips entries for other masks and entries whose
        /// material was destroyed.
        /// </summary>
        private static void UpdateHardMaterials(AlphaMask mask)
        {
            for (int i = 0; i < HardMaterials.Count; i++)
            {
                var entry = HardMaterials[i];
                if (entry == null || entry.Mask != mask || entry.Material == null) continue;
                var material = entry.Material;
                material.SetFloat(AlphaThresholdId, mask.AlphaThreshold);
                // Hard materials always get Reverse set to 0, matching ConfigureHardMaterial.
                material.SetFloat(ReverseId, 0f);
                material.SetFloat(ColorMaskId, mask.ShowMaskGraphic ? 15f : 0f);
            }
        }

        private static void UpdateParentDisplayMaterials(AlphaMask mask)
        {
            for (int i = 0; i < ParentDisplayMaterials.Count; i++)
            {
                var entry = ParentDisplayMaterials[i];
                if (entry == null || entry.Mask != mask || entry.Material == null) continue;
                ApplyParentDisplayProperties(entry.Material, mask);
            }
        }

        private static void UpdateSoftMaterials(AlphaMask mask)
        {
            for (int i = 0; i < SoftMaterials.Count; i++)
            {
                var entry = SoftMaterials[i];
                if (entry == null || entry.Mask != mask || entry.Material == null) continue;
                ApplySoftProperties(entry.Material, mask);
            }
        }

        /// <summary>
        /// Returns without writing anything when the mask has no graphic or RectTransform.
        /// Otherwise the texture is the sprite's texture when there is a sprite, and the graphic's
        /// mainTexture when there is none.
        /// </summary>
        public static void ApplySoftProperties(Material material, AlphaMask mask)
        {
            if (material == null || mask == null) return;

            var graphic = mask.Graphic;
            var rectTransform = mask.RectTransform;
            if (graphic == null || rectTransform == null) return;

            Texture texture = graphic.mainTexture;
            var image = graphic as Image;
            var sprite = image != null ? image.sprite : null;
            if (sprite != null)
                texture = sprite.texture;

            // For Simple or Filled images with preserveAspect, this rect can be smaller than the
            // RectTransform rect; every later geometry value is based on it.
            Rect drawRect = GetMaskDrawRect(image, rectTransform);
            material.SetTexture(MaskTexId, texture);
            // Lets the shader turn world positions into the mask's local space;
            // AlphaMask.LateUpdate calls UpdateMask each frame to keep this matrix current.
            material.SetMatrix(MaskWorldToLocalId, rectTransform.worldToLocalMatrix);
            material.SetVector(MaskRectId, new Vector4(drawRect.x, drawRect.y, drawRect.width, drawRect.height));

            // The values below describe a graphic without a sprite: inner UV equals outer UV, no
            // borders or padding, one tile the size of the draw rect, and type 0.
            Vector4 outerUv = GetMaskUvRect(graphic);
            Vector4 innerUv = outerUv;
            Vector4 border = Vector4.zero;
            Vector4 padding = Vector4.zero;
            Vector2 tileSize = new Vector2(drawRect.width, drawRect.height);
            float imageType = 0f;
            float fillCenter = 1f;
            // The defaults are a full Simple fill: amount 1, method 0, origin 0, clockwise.
            Vector4 fill = new Vector4(1f, 0f, 0f, 1f);

            if (image != null && sprite != null)
            {
                // Inner UVs leave out the sprite's 9-slice borders, which sliced and tiled drawing
                // needs.
                innerUv = DataUtility.GetInnerUV(sprite);
                float pixelsPerUnit = GetMultipliedPixelsPerUnit(image);
                Vector4 spriteBorder = sprite.border;
                // Sliced without borders falls back to Simple, as in the switch below.
                bool hasBorder = spriteBorder.sqrMagnitude > 0f;
                // Dividing by the pixels-per-unit ratio turns sprite pixels into rect units.
                padding = DataUtility.GetPadding(sprite) / pixelsPerUnit;
                // Borders in rect units are scaled to the draw rect and shrunk if the opposite
                // borders together would be wider than it.
                border = GetAdjustedBorders(spriteBorder / pixelsPerUnit, drawRect, rectTransform.rect);
                // Tile size is the sprite's centre with the borders removed. Example: a 64 px
                // sprite with 16 px borders at ppu 1 gives 32 units, and the value is never below
                // 1e-05.
                float tileWidth = Mathf.Max(1e-05f, (sprite.rect.width - spriteBorder.x - spriteBorder.z) / pixelsPerUnit);
                float tileHeight = Mathf.Max(1e-05f, (sprite.rect.height - spriteBorder.y - spriteBorder.w) / pixelsPerUnit);
                tileSize = new Vector2(tileWidth, tileHeight);
                fillCenter = image.fillCenter ? 1f : 0f;
                // Packs fill amount, method as a number, origin and clockwise flag into one
                // vector, which the shader reads when the type is Filled.
                fill = new Vector4(image.fillAmount, (int)image.fillMethod, image.fillOrigin, image.fillClockwise ? 1f : 0f);

                // Gives the shader type codes 0 Simple, 1 Sliced, 2 Tiled and 3 Filled; any other
                // Image type is sent as 0.
                switch (image.type)
                {
                    case Image.Type.Sliced:
                        imageType = hasBorder ? 1f : 0f;
                        break;
                    case Image.Type.Tiled:
                        imageType = 2f;
                        break;
                    case Image.Type.Filled:
                        imageType = 3f;
                        break;
                    default:
                        imageType = 0f;
                        break;
                }
            }

            // These writes run with or without a sprite, so a mask that loses its sprite goes back
            // to the defaults above.
            material.SetVector(MaskUvRectId, outerUv);
            material.SetVector(MaskInnerUvId, innerUv);
            material.SetVector(MaskBorderId, border);
            material.SetVector(MaskPaddingId, padding);
            material.SetVector(MaskTileSizeId, new Vector4(tileSize.x, tileSize.y, 0f, 0f));
            material.SetFloat(MaskImageTypeId, imageType);
            material.SetFloat(MaskFillCenterId, fillCenter);
            material.SetVector(MaskFillId, fill);
            material.SetFloat(MaskRotationId, GetMaskRotation(graphic));
            // Threshold, softness and reverse are written on every call, so a change to one of
            // them alone still needs a full ApplySoftProperties.
            material.SetFloat(AlphaThresholdId, mask.AlphaThreshold);
            material.SetFloat(SoftnessId, mask.Softness);
            material.SetFloat(ReverseId, mask.Reverse ? 1f : 0f);
        }

        /// <summary>
        /// Matches how Image draws with preserveAspect for Simple and Filled: the sprite is
        /// letterboxed inside the rect.
        /// </summary>
        private static Rect GetMaskDrawRect(Image image, RectTransform rectTransform)
        {
            Rect rect = rectTransform.rect;
            if (image == null || image.sprite == null) return rect;
            if (image.type != Image.Type.Simple && image.type != Image.Type.Filled) return rect;
            if (!image.preserveAspect) return rect;

            Sprite sprite = image.sprite;
            float spriteWidth = sprite.rect.width;
            float spriteHeight = sprite.rect.height;
            // A sprite with zero width or height would make the ratio infinite or undefined, so
            // the full rect is used instead.
            if (spriteWidth < 1e-05f || spriteHeight < 1e-05f) return rect;

            float spriteRatio = spriteWidth / spriteHeight;
            // Guards the division when the rect height is zero.
            float rectRatio = rect.width / Mathf.Max(rect.height, 1e-05f);
            // A wider sprite fills the width and is centred vertically. Example: a 200x100 rect
            // with a 1:1 sprite gives a 100x100 rect centred, offset 50 on x.
            if (spriteRatio > rectRatio)
            {
                float height = rect.width / spriteRatio;
                float y = rect.y + (rect.height - height) * 0.5f;
                return new Rect(rect.x, y, rect.width, height);
            }

            // A sprite narrower than the rect fills its height and is centred horizontally.
            // Example: a 100x200 sprite (ratio 0.5) in a 200x200 rect gives width 100 and an x
            // offset of 50.
            float width = rect.height * spriteRatio;
            return new Rect(rect.x + (rect.width - width) * 0.5f, rect.y, width, rect.height);
        }

        /// <summary>
        /// Sprite pixels-per-unit over the canvas reference value, times the image multiplier,
        /// never below 0.01. Example: sprite 100, canvas 100 and multiplier 2 give 2. A missing
        /// sprite or canvas counts as 100.
        /// </summary>
        private static float GetMultipliedPixelsPerUnit(Image image)
        {
            if (image == null) return 100f;

            float spritePpu = 100f;
            if (image.sprite != null)
                spritePpu = image.sprite.pixelsPerUnit;

            float canvasPpu = 100f;
            if (image.canvas != null)
                canvasPpu = image.canvas.referencePixelsPerUnit;

            float ppu = spritePpu / Mathf.Max(canvasPpu, 1e-05f);
            return Mathf.Max(0.01f, ppu * image.pixelsPerUnitMultiplier);
        }

        /// <summary>
        /// Axis 0 scales the left and right borders and axis 1 the bottom and top, first by the
        /// rect resize, then shrunk so that both together fit.
        /// </summary>
        private static Vector4 GetAdjustedBorders(Vector4 border, Rect adjustedRect, Rect originalRect)
        {
            // Border components are x left, y bottom, z right and w top, so axis + 2 is the
            // opposite border on the same axis.
            for (int axis = 0; axis <= 1; axis++)
            {
                float scale;
                // A zero original size skips the resize step, which would divide by zero.
                if (originalRect.size[axis] != 0f)
                {
                    scale = adjustedRect.size[axis] / originalRect.size[axis];
                    border[axis] *= scale;
                    border[axis + 2] *= scale;
                }

                // The check on combined skips the shrink when both borders are zero, so there is
                // no division by zero.
                float combined = border[axis] + border[axis + 2];
                // Example: borders of 30 and 30 on a width of 40 are scaled by 40/60 to about 20
                // each.
                if (adjustedRect.size[axis] < combined && combined != 0f)
                {
                    scale = adjustedRect.size[axis] / combined;
                    border[axis] *= scale;
                    border[axis + 2] *= scale;
                }
            }
            return border;
        }

        /// <summary>
        /// Gives the full 0 to 1 UV rect when there is no sprite; with a sprite it gives the
        /// sprite's outer UVs in its texture.
        /// </summary>
        private static Vector4 GetMaskUvRect(Graphic graphic)
        {
            var image = graphic as Image;
            if (image != null && image.sprite != null)
                return DataUtility.GetOuterUV(image.sprite);
            return new Vector4(0f, 0f, 1f, 1f);
        }

        /// <summary>
        /// Tells the shader how the sprite was stored in its atlas, so mask UVs can be flipped
        /// back.
        /// </summary>
        private static float GetMaskRotation(Graphic graphic)
        {
            var image = graphic as Image;
            if (image == null || image.sprite == null) return 0f;

            switch (image.sprite.packingRotation)
            {
                // The codes 1 to 3 must match the shader's flip handling; any other rotation gives
                // 0.
                case SpritePackingRotation.FlipHorizontal: return 1f;
                case SpritePackingRotation.FlipVertical: return 2f;
                case SpritePackingRotation.Rotate180: return 3f;
                default: return 0f;
            }
        }

        /// <summary>
        /// Called from AlphaMask.OnDestroy; it frees the mask's copies from all three lists,
        /// whatever its mode.
        /// </summary>
        public static void ReleaseForMask(AlphaMask mask)
        {
            Release(HardMaterials, mask);
            Release(SoftMaterials, mask);
            Release(ParentDisplayMaterials, mask);
        }

        /// <summary>
        /// Destroys the copy and then removes its entry; entries for other masks stay.
        /// </summary>
        private static void Release(List<CacheEntry> cache, AlphaMask mask)
        {
            // Iterates backwards so RemoveAt does not skip entries.
            for (int i = cache.Count - 1; i >= 0; i--)
            {
                var entry = cache[i];
                if (entry == null || entry.Mask != mask) continue;
                DestroyMaterial(entry.Material);
                cache.RemoveAt(i);
            }
        }

        /// <summary>
        /// A copy that was already destroyed compares equal to null and is skipped.
        /// </summary>
        private static void DestroyMaterial(Material material)
        {
            if (material == null) return;
            // Object.Destroy is not allowed in edit mode, so there the copy is freed immediately.
            if (Application.isPlaying)
                Object.Destroy(material);
            else
                Object.DestroyImmediate(material);
        }

        /// <summary>
        /// Also run by ResetStatics; it destroys every copy for every mask, not just one.
        /// </summary>
        public static void Clear()
        {
            ClearList(HardMaterials);
            ClearList(SoftMaterials);
            ClearList(ParentDisplayMaterials);
        }

        /// <summary>
        /// Null entries are skipped, then the list is emptied once after the loop, so indices stay
        /// valid while it runs.
        /// </summary>
        private static void ClearList(List<CacheEntry> cache)
        {
            for (int i = 0; i < cache.Count; i++)
            {
                if (cache[i] != null)
                    DestroyMaterial(cache[i].Material);
            }
            cache.Clear();
        }

        /// <summary>
        /// Holds one cached copy. The cache owns Material, and Source is only used for lookups.
        /// </summary>
        private sealed class CacheEntry
        {
            public AlphaMask Mask;
            public Material Source;
            public Material Material;
        }
    }
}
