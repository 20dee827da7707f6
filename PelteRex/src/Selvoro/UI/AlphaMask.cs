/*
 * Extends the UI Mask with two ways to clip children by the mask graphic's alpha. In Hard mode
 * with reverse off it stays a stencil mask, and GetModifiedMaterial swaps in a cached
 * threshold-shader material. In Soft mode, or whenever reverse is set, MaskEnabled is false so the
 * stencil path is off, and child graphics get SoftMaskable components whose materials
 * AlphaMaskMaterialCache updates from this mask. Setters, lifecycle callbacks and Configure funnel
 * into Refresh, while the Get* helpers expose sprite UVs, borders and pixel scale for the shaders.
 */
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;

namespace Selvoro.UI
{
    /// <summary>
    /// Graphic mask with a hard alpha-threshold mode (stencil) and a soft mode
    /// that child graphics apply through SoftMaskable.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(Graphic))]
    [AddComponentMenu("UI/Effects/Advanced Alpha Mask")]
    public sealed class AlphaMask : Mask
    {
        /// <summary>
        /// Hard keeps the stencil path unless reverse is set; Soft routes clipping through
        /// SoftMaskable children.
        /// </summary>
        public enum MaskMode
        {
            Hard = 0,
            Soft = 1
        }

        [Header("Mask")]
        [SerializeField]
        private MaskMode mode;

        /// <summary>
        /// Written into the hard material by ConfigureHardMaterial and sent to soft children
        /// through AlphaMaskMaterialCache.UpdateMask.
        /// </summary>
        [SerializeField][Range(0f, 1f)]
        private float alphaThreshold = 0.5f;

        [SerializeField]
        [Range(0f, 1f)]
        [Tooltip("Soft mode: 0 = child alpha *= parent mask alpha (fade). >0 = soft threshold around Alpha Threshold.")]
        private float softness;

        /// <summary>
        /// Setting this forces the soft child path even in Hard mode, because both MaskEnabled and
        /// UsesSoftChildPath test it.
        /// </summary>
        [SerializeField]
        private bool reverse;

        /// <summary>
        /// Shadows the base Mask's flag; every write path copies it to base.showMaskGraphic so the
        /// two stay equal.
        /// </summary>
        [SerializeField]
        private bool showMaskGraphic = true;

        [Header("Runtime")]
        [SerializeField]
        [Tooltip("SoftMaskable LateUpdate pushes WorldToLocal to shared materials when the mask transform changes (no Canvas rebuild).")]
        private bool refreshOnTransformChange = true;

        private RectTransform _rectTransform;
        private Graphic _graphic;
        /// <summary>
        /// Set once EnsureInitialized has cached the transform and graphic; later calls reuse those
        /// references.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Last visible alpha of the mask graphic, saved when the soft path hides it by zeroing
        /// alpha, so it can be put back later; starts at 1.
        /// </summary>
        private float _softShownColorAlpha = 1f;

        public MaskMode Mode
        {
            get => mode;
            set
            {
                if (mode == value) return;
                mode = value;
                // Changing mode flips MaskEnabled, so stencil users below are told before Refresh
                // rebuilds materials.
                MaskUtilities.NotifyStencilStateChanged(this);
                Refresh();
            }
        }

        /// <summary>
        /// True for Soft mode and for reversed Hard mode; the hard threshold shader is used only
        /// when this is false.
        /// </summary>
        public bool UsesSoftChildPath => mode == MaskMode.Soft || reverse;

        public override bool MaskEnabled()
        {
            // In soft or reversed setups this is false, so the base Mask leaves child materials
            // without stencil clipping and SoftMaskable does the work.
            return isActiveAndEnabled && mode == MaskMode.Hard && !reverse && graphic != null;
        }

        public float AlphaThreshold
        {
            get => alphaThreshold;
            set
            {
                // Example: setting 1.4 clamps to 1, and if 1 is already stored nothing else runs.
                // On the soft path only the cache update is needed; otherwise Refresh dirties the
                // graphic so the hard material is rebuilt.
                value = Mathf.Clamp01(value);
                if (Mathf.Approximately(alphaThreshold, value)) return;
                alphaThreshold = value;
                if (UsesSoftChildPath) AlphaMaskMaterialCache.UpdateMask(this);
                else Refresh();
            }
        }

        public float Softness
        {
            get => softness;
            set
            {
                value = Mathf.Clamp01(value);
                if (Mathf.Approximately(softness, value)) return;
                softness = value;
                if (UsesSoftChildPath) AlphaMaskMaterialCache.UpdateMask(this);
                else Refresh();
            }
        }

        public bool Reverse
        {
            get => reverse;
            set
            {
                if (reverse == value) return;
                reverse = value;
                MaskUtilities.NotifyStencilStateChanged(this);
                Refresh();
            }
        }

        public bool ShowMaskGraphic
        {
            get => showMaskGraphic;
            set
            {
                if (showMaskGraphic == value) return;
                showMaskGraphic = value;
                // Keeps the base flag in step before visibility and materials are recomputed.
                base.showMaskGraphic = showMaskGraphic;
                ApplyParentVisibility();
                Refresh();
            }
        }

        public bool RefreshOnTransformChange
        {
            get => refreshOnTransformChange;
            set => refreshOnTransformChange = value;
        }

        public RectTransform RectTransform
        {
            get
            {
                EnsureInitialized();
                return _rectTransform;
            }
        }

        /// <summary>Primary graphic on this object.</summary>
        public Graphic Graphic
        {
            get
            {
                EnsureInitialized();
                return _graphic;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            EnsureInitialized();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            EnsureInitialized();
            // Serialized changes made while disabled are copied to the base flag before Refresh.
            base.showMaskGraphic = showMaskGraphic;
            ResetTransformTracking();
            Refresh();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Lets SoftMaskable children re-read this mask once it is inactive.
            SoftMaskable.RefreshForMask(this);
        }

        protected override void OnDestroy()
        {
            // Cached materials for this mask are released before the base teardown.
            AlphaMaskMaterialCache.ReleaseForMask(this);
            base.OnDestroy();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            Refresh();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            Refresh();
        }

        private void LateUpdate()
        {
            if (!isActiveAndEnabled || !refreshOnTransformChange) return;

            EnsureInitialized();
            if (!UsesSoftChildPath) return;

            // On the soft path the cache is updated every frame, whether or not hasChanged is set;
            // the flag is only cleared afterwards.
            AlphaMaskMaterialCache.UpdateMask(this);

            if (_rectTransform != null && _rectTransform.hasChanged)
                _rectTransform.hasChanged = false;
        }

        private void EnsureInitialized()
        {
            if (_initialized)
                return;

            // The as cast leaves null when the transform is not a RectTransform; the callers that
            // use it check for null.
            _rectTransform = transform as RectTransform;
            _graphic = GetComponent<Graphic>();
            _initialized = true;
        }

        private void ResetTransformTracking()
        {
            EnsureInitialized();
            if (_rectTransform == null) return;
            _rectTransform.hasChanged = false;
        }

        public override Material GetModifiedMaterial(Material baseMaterial)
        {
            // Null input returns null.
            if (baseMaterial == null) return null;

            var stencilMaterial = base.GetModifiedMaterial(baseMaterial);
            if (stencilMaterial == null) return null;

            // With MaskEnabled false the base result is handed back unchanged, and clipping comes
            // from the SoftMaskable children.
            if (UsesSoftChildPath) return stencilMaterial;

            var shader = AlphaMaskMaterialCache.HardShader;
            if (shader == null)
            {
                SelvoroLog.Error("Selvoro.UI: Shader 'UI/Advanced Alpha Mask' was not found.");
                // A missing shader logs and falls back to the plain stencil material, so clipping
                // still works without the threshold.
                return stencilMaterial;
            }

            // The cached hard material is reconfigured from the current fields on each call.
            var hardMaterial = AlphaMaskMaterialCache.GetHardMaterial(this, stencilMaterial, shader);
            ConfigureHardMaterial(hardMaterial);
            return hardMaterial;
        }

        private void ConfigureHardMaterial(Material material)
        {
            if (material == null) return;
            // 15 enables writes to all RGBA channels; 0 writes none, so only the stencil is drawn
            // and the mask graphic stays hidden.
            material.SetFloat(AlphaMaskMaterialCache.ColorMaskId, showMaskGraphic ? 15f : 0f);
            material.SetFloat(AlphaMaskMaterialCache.AlphaThresholdId, alphaThreshold);
            // Always 0 because reversed masks never take this hard path.
            material.SetFloat(AlphaMaskMaterialCache.ReverseId, 0f);
        }

        /// <summary>
        /// On the soft path the stencil showMaskGraphic flag has no effect, so the graphic is
        /// hidden by zeroing its alpha. Example: alpha 0.8 with the graphic hidden saves 0.8 and
        /// sets 0; showing it again while alpha is still 0 restores 0.8.
        /// </summary>
        private void ApplyParentVisibility()
        {
            EnsureInitialized();
            base.showMaskGraphic = showMaskGraphic;
            if (_graphic == null) return;

            Color color = _graphic.color;
            if (UsesSoftChildPath)
            {
                if (showMaskGraphic)
                {
                    // A visible alpha is only recorded, so user colour changes are kept.
                    if (color.a > 0.001f)
                    {
                        _softShownColorAlpha = color.a;
                        return;
                    }
                    if (!Mathf.Approximately(color.a, _softShownColorAlpha))
                    {
                        color.a = _softShownColorAlpha;
                        _graphic.color = color;
                    }
                }
                else if (color.a > 0.001f)
                {
                    _softShownColorAlpha = color.a;
                    color.a = 0f;
                    _graphic.color = color;
                }
                return;
            }

            // Leaving the soft path puts back an alpha zeroed earlier, since the hard path hides
            // the graphic through ColorMask instead.
            if (color.a < 0.001f && _softShownColorAlpha > 0.001f)
            {
                color.a = _softShownColorAlpha;
                _graphic.color = color;
            }
        }

        public void Refresh()
        {
            // Order matters: visibility and SoftMaskable components are settled before materials
            // are dirtied and listeners are notified.
            EnsureInitialized();
            base.showMaskGraphic = showMaskGraphic;
            ApplyParentVisibility();
            if (UsesSoftChildPath)
                EnsureSoftMaskablesOnChildren();
            if (_graphic != null)
                _graphic.SetMaterialDirty();
            SoftMaskable.RefreshForMask(this);
            AlphaMaskMaterialCache.UpdateMask(this);
            MaskUtilities.NotifyStencilStateChanged(this);
        }

        // ─── Soft child materials ───────────────────────────────────────────────

        /// <summary>
        /// Adds SoftMaskable to child graphics whose nearest AlphaMask is this one
        /// and that don't have one yet.
        /// </summary>
        private void EnsureSoftMaskablesOnChildren()
        {
            // Includes inactive children, so they already have a SoftMaskable when they are
            // enabled.
            var graphics = GetComponentsInChildren<Graphic>(true);
            for (int i = 0; i < graphics.Length; i++)
            {
                var child = graphics[i];
                // Skips the mask's own graphic, nested masks, graphics whose nearest AlphaMask is
                // a different one, and graphics that already have a SoftMaskable.
                if (child == null || child == graphic) continue;
                if (child.GetComponent<AlphaMask>() != null) continue;
                if (child.GetComponentInParent<AlphaMask>() != this) continue;
                if (child.GetComponent<SoftMaskable>() != null) continue;
                child.gameObject.AddComponent<SoftMaskable>();
            }
        }

        // ─── Reading source graphic state for the shader ─────────────────────

        /// <summary>UV outer rect for the mask source (full-sprite UVs when sprite is packed).</summary>
        public Vector4 GetMaskUvRect()
        {
            EnsureInitialized();
            return GetMaskUvRect(_graphic);
        }

        /// <summary>Image type, pixels-per-unit and sprite border (left, bottom).</summary>
        public Vector4 GetMaskImageInfo()
        {
            EnsureInitialized();
            return GetMaskImageInfo(_graphic);
        }

        /// <summary>Raw sprite border (L/B/R/T in pixels).</summary>
        public Vector4 GetSpriteBorder()
        {
            EnsureInitialized();
            var image = _graphic as Image;
            if (image == null || image.sprite == null) return Vector4.zero;
            return image.sprite.border;
        }

        /// <summary>
        /// Returns the sprite's texture rect in the atlas: (x, y, width, height).
        /// </summary>
        public Vector4 GetSpriteTextureRect()
        {
            EnsureInitialized();
            var image = _graphic as Image;
            if (image == null || image.sprite == null) return Vector4.zero;
            var r = image.sprite.textureRect;
            return new Vector4(r.x, r.y, r.width, r.height);
        }

        /// <summary>Image.Type of the mask graphic (Simple when it is not an Image).</summary>
        public Image.Type GetImageType()
        {
            EnsureInitialized();
            var image = _graphic as Image;
            if (image == null) return Image.Type.Simple;
            return image.type;
        }

        /// <summary>True when the mask uses an Image with a sprite.</summary>
        public bool HasSprite()
        {
            EnsureInitialized();
            var image = _graphic as Image;
            return image != null && image.sprite != null;
        }

        /// <summary>
        /// These wrappers share the properties' clamping and early returns.
        /// </summary>
        public void SetThreshold(float value) => AlphaThreshold = value;
        public void SetSoftness(float value) => Softness = value;
        public void SetReverse(bool value) => Reverse = value;
        public void SetMode(MaskMode value) => Mode = value;

        public void Configure(MaskMode newMode, float threshold, float softAmount, bool reverseMode,
            bool showGraphic = true)
        {
            // Fields are written directly, so the result is one Refresh instead of one per setter.
            mode = newMode;
            alphaThreshold = Mathf.Clamp01(threshold);
            softness = Mathf.Clamp01(softAmount);
            reverse = reverseMode;
            showMaskGraphic = showGraphic;
            base.showMaskGraphic = showGraphic;
            Refresh();
        }

        // ─── Static helpers ──────────────────────────────────────────────────

        private static Vector4 GetMaskUvRect(Graphic graphic)
        {
            var image = graphic as Image;
            if (image != null && image.sprite != null)
                return DataUtility.GetOuterUV(image.sprite);
            // Graphics without a sprite use the full 0..1 UV range.
            return new Vector4(0f, 0f, 1f, 1f);
        }

        private static Vector4 GetMaskImageInfo(Graphic graphic)
        {
            var image = graphic as Image;
            if (image == null || image.sprite == null) return Vector4.zero;

            var sprite = image.sprite;
            float spritePpu = sprite.pixelsPerUnit;
            // Used when the image has no canvas.
            float canvasPpu = 100f;
            if (image.canvas != null)
                canvasPpu = image.canvas.referencePixelsPerUnit;

            // Example: sprite 200 PPU on a canvas with 100 reference PPU and multiplier 1 gives 2.
            // The Max guards against dividing by zero.
            float ppu = spritePpu / Mathf.Max(canvasPpu, 0.00001f);
            ppu *= image.pixelsPerUnitMultiplier;

            var border = sprite.border;

            // Packs the Image.Type as a float, the scale floored at 0.01, and the left and bottom
            // border in pixels.
            return new Vector4((float)image.type, Mathf.Max(0.01f, ppu), border.x, border.y);
        }
    }
}
