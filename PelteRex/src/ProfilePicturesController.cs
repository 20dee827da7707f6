/*
 * Keeps a screen's profile picture gallery in memory and drives loading, purchasing and equipping
 * through ProfilePicturesApi, reporting outcomes through C# events and optional panels. Enabling
 * the component, or resuming the app while it is active, reloads the gallery, and ApplyState
 * replaces the list and recomputes the equipped id from the user's cached avatar URL. Purchase and
 * equip refuse to start while IsBusy or _mutationInFlight is set, and every operation replaces the
 * shared cancellation source. A successful purchase reloads the whole gallery; a successful equip
 * only refreshes the avatar and equipped id.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Selvoro.Model.Profile;
using UnityEngine;

/// <summary>
/// State-first coordinator for profile pictures MVP.
/// Owns the source-of-truth list, exposes FA messages to future UI, and talks only to ProfilePicturesApi.
///
/// No TextMeshPro, UIKit, JumboM, MonoPopup, UICenterPosController, or SessionStats here.
/// </summary>
public class ProfilePicturesController : MonoBehaviour
{
    [Header("Dependencies")]
    [SerializeField] private SelvoroManager selvoroManager;

    [Header("Optional UI hooks")]
    [SerializeField] private GameObject emptyPanel;
    [SerializeField] private GameObject unavailablePanel;
    [SerializeField] private GameObject loadingPanel;

    /// <summary>
    /// Source list behind Items; ApplyState clears and refills it in place, so references handed
    /// out through Items and through events see later reloads.
    /// </summary>
    private readonly List<ProfilePictureItem> _items = new List<ProfilePictureItem>();

    private ProfilePicturesApi _api;
    /// <summary>
    /// Belongs to whichever load or mutation started last; CancelPending cancels and drops it
    /// before each new operation and when the component is disabled or destroyed.
    /// </summary>
    private CancellationTokenSource _cts;
    private bool _mutationInFlight;

    /// <summary>Current list (read-only). Do not mutate from callers.</summary>
    public IReadOnlyList<ProfilePictureItem> Items => _items;

    public bool HasLoaded { get; private set; }
    public bool IsBusy { get; private set; }
    /// <summary>
    /// Id of the picture a purchase or equip is working on, or 0 when none; it is reset in each
    /// mutation's finally block and on disable.
    /// </summary>
    public int ActingId { get; private set; }

    /// <summary>Cached equipped profile picture id (0 if unknown / none in gallery).</summary>
    public int EquippedId { get; private set; }

    /// <summary>Equipped avatar URL cached from UserData at last load.</summary>
    public string EquippedAvatar { get; private set; }

    public event Action<IReadOnlyList<ProfilePictureItem>> OnStateLoaded;
    public event Action<ProfilePictureItem, IReadOnlyList<ProfilePictureItem>> OnPurchased;
    public event Action<ProfilePictureItem, IReadOnlyList<ProfilePictureItem>> OnEquipped;
    public event Action<int, string> OnError;
    public event Action OnCatalogEmpty;

    private void Awake()
    {
        if (selvoroManager == null)
        {
            selvoroManager = SelvoroManager.Instance;
        }

        _api = new ProfilePicturesApi(selvoroManager);
        CaptureEquippedAvatarFromUser();
    }

    /// <summary>
    /// Reloads each time the component is enabled, so reopening the screen fetches fresh gallery
    /// data.
    /// </summary>
    private async void OnEnable()
    {
        await LoadAsync();
    }

    private void OnDisable()
    {
        // The flags are cleared at once instead of waiting for the cancelled call's finally block,
        // so a re-enabled screen is not blocked by stale busy state.
        CancelPending();
        _mutationInFlight = false;
        ActingId = 0;
        IsBusy = false;
    }

    private void OnDestroy()
    {
        CancelPending();
    }

    private async void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            return;
        }

        if (!isActiveAndEnabled)
        {
            return;
        }

        await LoadAsync();
    }

    public async Task LoadAsync()
    {
        if (_api == null)
        {
            return;
        }

        // Starting a load cancels any pending operation, including a mutation that is still
        // awaiting the API.
        CancelPending();
        _cts = new CancellationTokenSource();

        IsBusy = true;
        SetLoading(true);

        try
        {
            var result = await _api.GetGalleryAsync(_cts.Token);
            // If the screen was disabled during the await, the result is dropped without touching
            // state or raising events.
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (!result.IsSuccess)
            {
                HandleFailure(result);
                return;
            }

            ApplyState(result.Value);
            RaiseLoadedEvents();
        }
        catch (OperationCanceledException)
        {
            // Screen closed — silent stop
        }
        finally
        {
            IsBusy = false;
            SetLoading(false);
        }
    }

    public async Task PurchaseAsync(int id)
    {
        if (_api == null || id <= 0)
        {
            return;
        }

        var item = FindItem(id);
        // Lookup runs against the last loaded list, so before the first load, or for an unknown
        // id, the call returns silently.
        if (item == null || !item.CanPurchase)
        {
            return;
        }

        // Rejects overlapping work, including a gallery load still in progress; no event is raised
        // when a call is dropped here.
        if (_mutationInFlight || IsBusy)
        {
            return;
        }

        CancelPending();
        _cts = new CancellationTokenSource();

        _mutationInFlight = true;
        ActingId = id;
        IsBusy = true;
        SetLoading(true);

        try
        {
            var shopId = item.contentShopItemId ?? 0;
            var result = await _api.PurchaseAsync(shopId, null, _cts.Token);
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (!result.IsSuccess)
            {
                HandleFailure(result);

                // Already-bought and refresh-worthy errors are reported first and then handled by
                // reloading the gallery, so stale ownership or availability is corrected; the
                // mutation flags are cleared before that nested load.
                if (ProfilePicturesErrorParser.IsAlreadyBought(result) ||
                    ProfilePicturesErrorParser.ShouldRefreshGallery(result))
                {
                    _mutationInFlight = false;
                    ActingId = 0;
                    // The nested LoadAsync replaces _cts, and its finally block clears IsBusy and
                    // the loading panel before this method's own finally block runs.
                    await LoadAsync();
                }

                return;
            }

            // A successful HTTP result still counts as failed unless a transaction body exists
            // with state 2; that case raises OnError with code 0 and does not reload.
            if (result.Value == null || result.Value.state != 2)
            {
                OnError?.Invoke(0, "خرید کامل نشد.");
                return;
            }

            _mutationInFlight = false;
            ActingId = 0;

            // Main units are refreshed before the gallery reload, so userData.userMainUnit is
            // already updated when listeners handle OnPurchased.
            await RefreshMainUnitsAsync();
            await LoadAsync();

            // The item is looked up again because LoadAsync rebuilt _items; it can be null if the
            // new gallery no longer lists that id.
            var purchased = FindItem(id);
            OnPurchased?.Invoke(purchased, _items);
        }
        catch (OperationCanceledException)
        {
            // silent
        }
        finally
        {
            _mutationInFlight = false;
            ActingId = 0;
            IsBusy = false;
            SetLoading(false);
        }
    }

    public async Task EquipAsync(int id)
    {
        if (_api == null || id <= 0)
        {
            return;
        }

        var item = FindItem(id);
        if (item == null || !item.CanEquip)
        {
            return;
        }

        // An already equipped picture short-circuits with OnEquipped and no API call, even while
        // another operation is busy.
        if (item.IsEquipped(EquippedAvatar))
        {
            OnEquipped?.Invoke(item, _items);
            return;
        }

        if (_mutationInFlight || IsBusy)
        {
            return;
        }

        CancelPending();
        _cts = new CancellationTokenSource();

        _mutationInFlight = true;
        ActingId = id;
        IsBusy = true;
        SetLoading(true);

        try
        {
            var result = await _api.EquipAsync(id, _cts.Token);
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (!result.IsSuccess)
            {
                HandleFailure(result);

                // Not-owned and refresh-worthy errors trigger a gallery reload after the error
                // event, as in the purchase path.
                if (ProfilePicturesErrorParser.IsNotOwned(result) ||
                    ProfilePicturesErrorParser.ShouldRefreshGallery(result))
                {
                    _mutationInFlight = false;
                    ActingId = 0;
                    await LoadAsync();
                }

                return;
            }

            // The avatar from /users/me is preferred; if it is unavailable or still does not match
            // the item, the fallback writes the item's imageUrl into userData before the equipped
            // id is recomputed.
            await RefreshMeAvatarAsync();

            var equipped = FindItem(id);
            ApplyEquippedAvatarFallback(equipped);
            RecalculateEquippedId();

            OnEquipped?.Invoke(equipped, _items);
            // No gallery reload follows an equip, so OnStateLoaded is raised on the existing list
            // to let listeners redraw the equipped state.
            RaiseLoadedEvents();
        }
        catch (OperationCanceledException)
        {
            // silent
        }
        finally
        {
            _mutationInFlight = false;
            ActingId = 0;
            IsBusy = false;
            SetLoading(false);
        }
    }

    /// <summary>Owned → equip; unowned → purchase first, then equip once it is owned.</summary>
    public async Task SelectAsync(int id)
    {
        var item = FindItem(id);
        if (item == null)
        {
            return;
        }

        if (item.IsEquipped(EquippedAvatar))
        {
            OnEquipped?.Invoke(item, _items);
            return;
        }

        // PurchaseAsync swallows failures, so success is inferred by finding the item again in the
        // reloaded list and checking owned; otherwise selection stops.
        if (item.CanPurchase)
        {
            await PurchaseAsync(id);
            item = FindItem(id);
            if (item == null || !item.owned)
            {
                return;
            }
        }

        if (item.CanEquip)
        {
            await EquipAsync(id);
        }
    }

    public bool CanPurchase(int id)
    {
        var item = FindItem(id);
        return item != null && item.CanPurchase;
    }

    public bool CanEquip(int id)
    {
        var item = FindItem(id);
        if (item == null)
        {
            return false;
        }

        if (!item.CanEquip)
        {
            return false;
        }

        // An equippable item that is already equipped returns false, so the UI need not offer to
        // equip it again.
        return !item.IsEquipped(EquippedAvatar);
    }

    public void ApplyState(List<ProfilePictureItem> items)
    {
        // Null input leaves an empty list, which still sets HasLoaded and shows the empty panel.
        _items.Clear();

        if (items != null)
        {
            _items.AddRange(items);
        }

        ProfilePictureSort.Apply(_items);

        HasLoaded = true;
        CaptureEquippedAvatarFromUser();
        RecalculateEquippedId();

        var empty = _items.Count == 0;
        SetEmptyVisible(empty);
        SetUnavailableVisible(false);
    }

    public ProfilePictureItem FindItem(int id)
    {
        for (var i = 0; i < _items.Count; i++)
        {
            var item = _items[i];
            if (item != null && item.id == id)
            {
                return item;
            }
        }

        return null;
    }

    private void RaiseLoadedEvents()
    {
        OnStateLoaded?.Invoke(_items);

        if (_items.Count == 0)
        {
            OnCatalogEmpty?.Invoke();
        }
    }

    private void CaptureEquippedAvatarFromUser()
    {
        EquippedAvatar = selvoroManager?.userData?.user?.Avatar;
    }

    private void ApplyEquippedAvatarFallback(ProfilePictureItem equipped)
    {
        if (equipped == null || string.IsNullOrEmpty(equipped.imageUrl))
        {
            return;
        }

        if (equipped.IsEquipped(EquippedAvatar))
        {
            return;
        }

        if (selvoroManager?.userData?.user == null)
        {
            return;
        }

        // API may return empty data on PUT; keep legacy field in sync with gallery selection.
        selvoroManager.userData.user.Avatar = equipped.imageUrl;
        EquippedAvatar = equipped.imageUrl;
        // The updated user is also saved through the file manager when one is available, as
        // RefreshMeAvatarAsync does.
        selvoroManager.fileManagerController?.fileManager?.SaveUserOnFile(selvoroManager.userData.user);
    }

    private void RecalculateEquippedId()
    {
        EquippedId = 0;
        for (var i = 0; i < _items.Count; i++)
        {
            var item = _items[i];
            if (item != null && item.IsEquipped(EquippedAvatar))
            {
                EquippedId = item.id;
                return;
            }
        }
    }

    private void HandleFailure<T>(ApiResult<T> result)
    {
        if (result.ErrorKind == ApiErrorKind.Cancelled)
        {
            return;
        }

        if (result.ErrorKind == ApiErrorKind.Auth)
        {
            OnError?.Invoke(0, ProfilePicturesErrorParser.ToFa(result));
            SetUnavailableVisible(true);
            return;
        }

        // Server errors with a parseable envelope report their id and FA text but leave the
        // unavailable panel hidden; unparseable errors fall through and show it.
        if (ProfilePicturesErrorParser.TryParse(result, out var error))
        {
            OnError?.Invoke(error.id, ProfilePicturesErrorParser.ToFa(error.id));
            return;
        }

        OnError?.Invoke(0, result.Error ?? "Unknown error");
        SetUnavailableVisible(true);
    }

    private async Task RefreshMeAvatarAsync()
    {
        if (selvoroManager?.userApi == null || selvoroManager.userData?.user == null)
        {
            return;
        }

        try
        {
            var me = await selvoroManager.userApi.GetMeAsync();
            // A null response or an empty avatar leaves the cached avatar unchanged; exceptions
            // are only logged, so the equip flow continues.
            if (me != null && !string.IsNullOrEmpty(me.Avatar))
            {
                selvoroManager.userData.user.Avatar = me.Avatar;
                EquippedAvatar = me.Avatar;
                selvoroManager.fileManagerController?.fileManager?.SaveUserOnFile(selvoroManager.userData.user);
            }
        }
        catch (Exception e)
        {
            SelvoroLog.Warning($"[ProfilePictures] GET /users/me after equip failed: {e.Message}");
        }
    }

    private async Task RefreshMainUnitsAsync()
    {
        if (selvoroManager?.selvoroApi == null || selvoroManager.userData?.user == null)
        {
            return;
        }

        try
        {
            var units = await selvoroManager.selvoroApi.GetUserMainUnits();
            if (units != null)
            {
                selvoroManager.userData.userMainUnit = units;
            }
        }
        catch (Exception e)
        {
            SelvoroLog.Warning($"[ProfilePictures] MainUnit refresh failed: {e.Message}");
        }
    }

    private void SetLoading(bool visible)
    {
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(visible);
        }
    }

    private void SetEmptyVisible(bool visible)
    {
        if (emptyPanel != null)
        {
            emptyPanel.SetActive(visible);
        }
    }

    private void SetUnavailableVisible(bool visible)
    {
        if (unavailablePanel != null)
        {
            unavailablePanel.SetActive(visible);
        }
    }

    private void CancelPending()
    {
        if (_cts == null)
        {
            return;
        }

        // Dispose follows Cancel, and the field is set to null so a second call or a later
        // operation never touches the disposed source.
        _cts.Cancel();
        _cts.Dispose();
        _cts = null;
    }
}
