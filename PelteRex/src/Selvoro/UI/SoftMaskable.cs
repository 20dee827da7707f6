/*
 * Lets a UI Graphic take part in soft masking by swapping its rendered material when an active
 * AlphaMask sits above it. On enable and whenever the parent changes, it walks up from the parent
 * to the nearest active AlphaMask and records itself in a static registry keyed by that mask, so
 * RefreshForMask can re-dirty every graphic under one mask. As an IMaterialModifier, its
 * GetModifiedMaterial re-resolves the mask and returns a material from AlphaMaskMaterialCache, or
 * the unchanged base material whenever soft masking does not apply. Disabling or destroying the
 * component removes it from the registry.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Selvoro.UI
{
    /// <summary>
    /// Drop next to a UI Graphic to opt it into the soft mask material on Graphic.material (does not replace Image.material asset).
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Graphic))]
    [AddComponentMenu("UI/Effects/Soft Maskable")]
    public sealed class SoftMaskable : MonoBehaviour, IMaterialModifier
    {
        private Graphic _graphic;
        /// <summary>
        /// Nearest active AlphaMask among the ancestors, and also the key under which this instance
        /// sits in Registry.
        /// </summary>
        private AlphaMask _alphaMask;
        private RectTransform _maskRectTransform;
        /// <summary>
        /// Parent last seen by LateUpdate, compared each frame to catch reparenting.
        /// </summary>
        private Transform _cachedParent;
        /// <summary>
        /// Guards Initialize, so that Awake and OnEnable together fetch the Graphic only once.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Shared by all instances: each mask maps to the maskables registered under it. A list is
        /// created on first registration, and its key is dropped once the list empties.
        /// </summary>
        private static readonly Dictionary<AlphaMask, List<SoftMaskable>> Registry = new Dictionary<AlphaMask, List<SoftMaskable>>();

        #region Unity Lifecycle

        private void Awake()
        {
            Initialize();
        }

        /// <summary>
        /// Order matters: the Graphic must be known and the mask resolved before Register can add
        /// this instance, and Refresh then dirties the material so that GetModifiedMaterial runs
        /// again.
        /// </summary>
        private void OnEnable()
        {
            Initialize();
            ResolveMask();
            Register();
            Refresh();
        }

        private void OnDisable()
        {
            Unregister();
            // Marking the material dirty makes the Graphic rebuild it, and since
            // GetModifiedMaterial returns the base material while disabled, the soft material is
            // dropped.
            if (_graphic != null)
                _graphic.SetMaterialDirty();
        }

        private void OnDestroy()
        {
            // Unregistering again is harmless if OnDisable already did it, and it keeps the static
            // registry from holding a destroyed component.
            Unregister();
        }

        private void OnTransformParentChanged()
        {
            ResolveMask();
            Register();
            Refresh();
        }

        private void Initialize()
        {
            if (_initialized)
                return;

            _graphic = GetComponent<Graphic>();
            _cachedParent = transform.parent;
            _initialized = true;
        }

        private void LateUpdate()
        {
            if (!isActiveAndEnabled)
                return;

            if (_graphic == null)
                _graphic = GetComponent<Graphic>();

            // Polls the parent each frame in addition to OnTransformParentChanged; when it differs
            // from _cachedParent, the mask is resolved again, registered and refreshed.
            Transform parent = transform.parent;
            if (parent != _cachedParent)
            {
                _cachedParent = parent;
                ResolveMask();
                Register();
                Refresh();
            }
        }

        #endregion

        #region Registration

        private void ResolveMask()
        {
            AlphaMask previousMask = _alphaMask;
            _alphaMask = FindNearestAlphaMask();

            // Same mask: only the cached rect transform is updated, and registration stays as it
            // is.
            if (_alphaMask == previousMask)
            {
                if (_alphaMask != null)
                    _maskRectTransform = _alphaMask.RectTransform;
                return;
            }

            // Mask changed: leave the old mask's list before joining the new one, so the instance
            // is not left listed under the old mask.
            UnregisterFrom(previousMask);
            _maskRectTransform = _alphaMask != null ? _alphaMask.RectTransform : null;
            if (isActiveAndEnabled)
                Register();
        }

        /// <summary>
        /// Starts at the parent, so an AlphaMask on this same object is ignored. Disabled masks are
        /// skipped and the search continues upward, so an outer active mask can be chosen; returns
        /// null at the root.
        /// </summary>
        private AlphaMask FindNearestAlphaMask()
        {
            Transform current = transform.parent;
            while (current != null)
            {
                AlphaMask mask = current.GetComponent<AlphaMask>();
                if (mask != null && mask.isActiveAndEnabled)
                    return mask;
                current = current.parent;
            }

            return null;
        }

        private void Register()
        {
            if (!isActiveAndEnabled || _alphaMask == null)
                return;

            if (!Registry.TryGetValue(_alphaMask, out List<SoftMaskable> list))
            {
                list = new List<SoftMaskable>();
                Registry.Add(_alphaMask, list);
            }

            // Register runs repeatedly, from ResolveMask and again right after it in OnEnable and
            // on parent changes; the Contains check keeps each instance listed once.
            if (!list.Contains(this))
                list.Add(this);
        }

        private void Unregister()
        {
            UnregisterFrom(_alphaMask);
        }

        private void UnregisterFrom(AlphaMask mask)
        {
            if (mask != null && Registry.TryGetValue(mask, out List<SoftMaskable> list))
            {
                list.Remove(this);
                // Removing empty lists keeps masks with no maskables out of the registry.
                if (list.Count == 0)
                    Registry.Remove(mask);
            }
        }

        /// <summary>
        /// Returns the registry's own list, not a copy, or null when the mask has none; changes to
        /// the returned list change the registry.
        /// </summary>
        internal static List<SoftMaskable> GetMaskablesForMask(AlphaMask mask)
        {
            if (mask == null)
                return null;

            Registry.TryGetValue(mask, out List<SoftMaskable> list);
            return list;
        }

        public static void RefreshForMask(AlphaMask mask)
        {
            List<SoftMaskable> list = GetMaskablesForMask(mask);
            if (list == null)
                return;

            // Walks backwards so that RemoveAt, and any removal Refresh makes through ResolveMask,
            // does not skip items still to be visited.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                SoftMaskable maskable = list[i];
                // Unity's overloaded equality makes destroyed components compare equal to null,
                // and such stale entries are pruned here.
                if (maskable == null)
                {
                    list.RemoveAt(i);
                    continue;
                }

                maskable.Refresh();
            }
        }

        #endregion

        /// <summary>Refreshes the modified material when the mask or mask transform changes.</summary>
        public void Refresh()
        {
            if (_graphic == null)
                _graphic = GetComponent<Graphic>();

            // Re-resolving first means a mask change picked up here is registered before the
            // Graphic asks for its material again.
            ResolveMask();
            if (_graphic != null)
                _graphic.SetMaterialDirty();
        }

        #region Material Modification

        /// <summary>
        /// Called by the Graphic during material rebuilds. Each early return hands back
        /// baseMaterial untouched: a null base, this component inactive, no active mask, a mask not
        /// using the soft child path, or a missing shader.
        /// </summary>
        public Material GetModifiedMaterial(Material baseMaterial)
        {
            if (baseMaterial == null || !isActiveAndEnabled)
                return baseMaterial;

            // Resolved on every call, so the hierarchy walk runs each time the material is
            // rebuilt.
            ResolveMask();
            if (_alphaMask == null || !_alphaMask.isActiveAndEnabled)
                return baseMaterial;

            if (!_alphaMask.UsesSoftChildPath)
                return baseMaterial;

            Shader shader = AlphaMaskMaterialCache.SoftShader;
            if (shader == null)
            {
                SelvoroLog.Error("Selvoro.UI: Shader 'UI/Soft Alpha Maskable' was not found.");
                return baseMaterial;
            }

            // The cache supplies the material for this mask and base material, and the soft
            // properties are applied on every call so that mask changes reach it.
            Material mat = AlphaMaskMaterialCache.GetSoftMaterial(_alphaMask, baseMaterial, shader);
            AlphaMaskMaterialCache.ApplySoftProperties(mat, _alphaMask);
            _maskRectTransform = _alphaMask.RectTransform;
            return mat;
        }

        #endregion
    }
}
