/*
 * One list row bound in one of three modes: a search result, an existing friend with a favorite
 * star, or an incoming friend request. Each Bind first hides or resets the parts it does not use,
 * then wires only its own buttons, removing earlier listeners so a re-bound row never stacks
 * handlers. Every button handler disables its button, shows toasts and sometimes a loading
 * overlay, and wraps the controller call in Run. Run turns an error that the controller reports
 * through its OnError event into an exception, so one catch block covers both thrown and reported
 * failures. _controller and _currentFriendDto are set by the Bind calls and read later by Run and
 * ToggleFavoriteAsync.
 */
using System;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;
using Selvoro.Model.Friend;

public class FriendListItemView : MonoBehaviour
{
    [SerializeField] private RTLTextMeshPro usernameText;
    [SerializeField] private RTLTextMeshPro nameText;
    [SerializeField] private ProfileImage avatarImage;

    [Header("Favorite UI (Container)")]
    [SerializeField] private GameObject favoriteGroup; // کانتینر آبجکت‌های ستاره
    [SerializeField] private GameObject favoriteFillIcon; // آبجکت ستاره پر شده
    [SerializeField] private Button favoriteButton; // دکمه ستاره (تریگر)

    [Header("Request UI")]
    [SerializeField] private GameObject friendRequestPart;
    [SerializeField] private Button acceptButton;
    [SerializeField] private Button rejectButton;

    [Header("Search Buttons")]
    [SerializeField] private Button addFriendButton;
    [SerializeField] private Button cancelFriendRequestButton;

    /// <summary>
    /// Set by both Bind overloads and used by Run when no controller is passed; BindRequest does
    /// not set it.
    /// </summary>
    private FriendController _controller;
    /// <summary>
    /// Set only by Bind(FriendDto); ToggleFavoriteAsync reads and flips its isFavorite flag.
    /// </summary>
    private FriendDto _currentFriendDto;

    /// <summary>
    /// Search-result mode: onStateChanged runs only after a successful send or cancel, not after
    /// accept or reject.
    /// </summary>
    public void Bind(UserSearchResultDto searchData, FriendController controller, Action onStateChanged = null)
    {
        _controller = controller;
        // The controller is stored before this check, so a null result keeps the controller but
        // leaves the row's labels and buttons as they were.
        if (searchData == null || searchData.user == null) return;

        SetUserInfo(searchData.user.username, searchData.user.name, searchData.user.avatar, searchData.user.userId);

        // Search rows never show the favorite star.
        if (favoriteGroup != null) favoriteGroup.SetActive(false);
        if (favoriteFillIcon != null) favoriteFillIcon.SetActive(false);

        if (addFriendButton != null)
        {
            addFriendButton.gameObject.SetActive(false);
            addFriendButton.interactable = true;
            addFriendButton.onClick.RemoveAllListeners();
        }

        if (cancelFriendRequestButton != null)
        {
            cancelFriendRequestButton.gameObject.SetActive(false);
            cancelFriendRequestButton.interactable = true;
            cancelFriendRequestButton.onClick.RemoveAllListeners();
        }

        if (friendRequestPart != null) friendRequestPart.SetActive(false);

        // Only one of these three parts is shown; any other relationship value leaves the row with
        // no action buttons, since all of them were hidden above.
        switch (searchData.relationship)
        {
            case RelationshipStatus.None:
                ShowAddFriendButton(searchData.user.userId, onStateChanged);
                break;
            case RelationshipStatus.RequestSent:
                ShowCancelRequestButton(searchData.pendingRequestId, onStateChanged);
                break;
            case RelationshipStatus.RequestReceived:
                ShowRequestButtons(searchData);
                break;
        }
    }

    private void ShowAddFriendButton(int targetUserId, Action onStateChanged)
    {
        if (addFriendButton == null) return;
        addFriendButton.gameObject.SetActive(true);
        addFriendButton.interactable = true;
        addFriendButton.onClick.RemoveAllListeners();

        addFriendButton.onClick.AddListener(async () =>
        {
            // Disabled before the await so a second tap cannot send again; it is re-enabled only
            // on failure, so after success it stays disabled until the row is bound again.
            addFriendButton.interactable = false;
            try
            {
                // Run throws when the controller reported an error, so the success toast and
                // callback happen only on real success.
                await Run(() => _controller.SendRequestAsync(targetUserId));
                PopupManager.Instance.ShowSuccessToast("درخواست دوستی ارسال شد.", 2f);
                onStateChanged?.Invoke();
            }
            catch (Exception ex)
            {
                SelvoroLog.Error(ex, null);
                addFriendButton.interactable = true;
                PopupManager.Instance.ShowErrorToast("ارسال درخواست انجام نشد.", 3f);
            }
        });
    }

    private void ShowCancelRequestButton(long? pendingRequestId, Action onStateChanged)
    {
        if (cancelFriendRequestButton == null) return;
        cancelFriendRequestButton.gameObject.SetActive(true);
        cancelFriendRequestButton.interactable = true;
        cancelFriendRequestButton.onClick.RemoveAllListeners();

        cancelFriendRequestButton.onClick.AddListener(async () =>
        {
            // The missing id is checked at click time, not at bind time, so the button still shows
            // and only a toast appears.
            if (!pendingRequestId.HasValue)
            {
                PopupManager.Instance.ShowErrorToast("شناسه درخواست پیدا نشد.", 3f);
                return;
            }

            cancelFriendRequestButton.interactable = false;
            PopupManager.Instance.ShowLoading("Loading...");
            try
            {
                await Run(() => _controller.CancelRequestAsync(pendingRequestId.Value));
                PopupManager.Instance.ShowSuccessToast("درخواست دوستی لغو شد.", 2f);
                onStateChanged?.Invoke();
            }
            catch (Exception ex)
            {
                SelvoroLog.Error(ex, null);
                cancelFriendRequestButton.interactable = true;
                PopupManager.Instance.ShowErrorToast("لغو درخواست انجام نشد.", 3f);
            }
            finally
            {
                // Hidden in finally so the loading overlay clears on both success and failure.
                PopupManager.Instance.HideLoading();
            }
        });
    }

    /// <summary>
    /// The listeners capture searchData; a missing pending id makes a tap do nothing. Their finally
    /// blocks re-enable all four action buttons whatever the outcome.
    /// </summary>
    private void ShowRequestButtons(UserSearchResultDto searchData)
    {
        if (friendRequestPart == null) return;
        friendRequestPart.SetActive(true);

        acceptButton.onClick.RemoveAllListeners();
        acceptButton.onClick.AddListener(async () =>
        {
            if (!searchData.pendingRequestId.HasValue) return;
            SetButtonsInteractable(false);
            PopupManager.Instance.ShowLoading("Loading...");
            try { await Run(() => _controller.AcceptRequestAsync(searchData.pendingRequestId.Value)); PopupManager.Instance.ShowSuccessToast("درخواست پذیرفته شد.", 2f); }
            catch (Exception ex) { Failed(ex); }
            finally { PopupManager.Instance.HideLoading(); SetButtonsInteractable(true); }
        });

        rejectButton.onClick.RemoveAllListeners();
        rejectButton.onClick.AddListener(async () =>
        {
            if (!searchData.pendingRequestId.HasValue) return;
            SetButtonsInteractable(false);
            PopupManager.Instance.ShowLoading("Loading...");
            // Rejecting passes both the request id and the other user's id to the controller.
            try { await Run(() => _controller.RejectRequestAsync(searchData.pendingRequestId.Value, searchData.user.userId)); PopupManager.Instance.ShowSuccessToast("درخواست رد شد.", 2f); }
            catch (Exception ex) { Failed(ex); }
            finally { PopupManager.Instance.HideLoading(); SetButtonsInteractable(true); }
        });
    }

    /// <summary>
    /// Friend mode: stores the dto for the star toggle, shows the star filled to match
    /// dto.isFavorite and hides every request or search part.
    /// </summary>
    public void Bind(FriendDto dto, FriendController controller)
    {
        _currentFriendDto = dto;
        _controller = controller;
        if (dto == null || dto.user == null) return;

        SetUserInfo(dto.user.username, dto.user.name, dto.user.avatar, dto.user.userId);

        if (favoriteGroup != null) favoriteGroup.SetActive(true);
        if (favoriteFillIcon != null) favoriteFillIcon.SetActive(dto.isFavorite);

        if (favoriteButton != null)
        {
            favoriteButton.onClick.RemoveAllListeners();
            // Listeners were removed first, so each tap runs the toggle exactly once even after
            // repeated binds.
            favoriteButton.onClick.AddListener(ToggleFavoriteAsync);
        }

        if (friendRequestPart != null) friendRequestPart.SetActive(false);
        if (addFriendButton != null) addFriendButton.gameObject.SetActive(false);
        if (cancelFriendRequestButton != null) cancelFriendRequestButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Request mode: uses the passed controller directly in the closures and hands it to Run,
    /// because Run otherwise falls back to _controller, which this method does not set.
    /// </summary>
    public void BindRequest(FriendRequestDto requestDto, FriendController controller, Action onActionComplete)
    {
        if (requestDto == null || requestDto.user == null) return;
        SetUserInfo(requestDto.user.username, requestDto.user.name, requestDto.user.avatar, requestDto.user.userId);

        if (favoriteGroup != null) favoriteGroup.SetActive(false);
        if (addFriendButton != null) addFriendButton.gameObject.SetActive(false);
        if (cancelFriendRequestButton != null) cancelFriendRequestButton.gameObject.SetActive(false);

        if (friendRequestPart != null) friendRequestPart.SetActive(true);

        acceptButton.onClick.RemoveAllListeners();
        acceptButton.onClick.AddListener(async () =>
        {
            // The buttons are not re-enabled here; onActionComplete runs in finally on success and
            // failure alike, leaving the caller to refresh or remove the row.
            SetButtonsInteractable(false);
            PopupManager.Instance.ShowLoading("Loading...");
            try { await Run(() => controller.AcceptRequestAsync(requestDto.requestId), controller); PopupManager.Instance.ShowSuccessToast("درخواست پذیرفته شد.", 2f); }
            catch (Exception ex) { Failed(ex); }
            finally { PopupManager.Instance.HideLoading(); onActionComplete?.Invoke(); }
        });

        rejectButton.onClick.RemoveAllListeners();
        rejectButton.onClick.AddListener(async () =>
        {
            SetButtonsInteractable(false);
            PopupManager.Instance.ShowLoading("Loading...");
            try { await Run(() => controller.RejectRequestAsync(requestDto.requestId, requestDto.user.userId), controller); PopupManager.Instance.ShowSuccessToast("درخواست رد شد.", 2f); }
            catch (Exception ex) { Failed(ex); }
            finally { PopupManager.Instance.HideLoading(); onActionComplete?.Invoke(); }
        });
    }

    /// <summary>
    /// async void because it is a button listener; a failure shows an error toast, and finally
    /// re-enables the button.
    /// </summary>
    private async void ToggleFavoriteAsync()
    {
        // Only rows bound through Bind(FriendDto) have a dto, so taps on other rows return here.
        if (_controller == null || _currentFriendDto == null) return;

        // The target state comes from the flag before the call: a false flag asks for true.
        bool newState = !_currentFriendDto.isFavorite;
        favoriteButton.interactable = false;
        try
        {
            // The controller sets the row's flag (this dto) at once and puts it back when the call
            // fails, so the star shows the flag as it stands afterwards.
            await Run(() => _controller.SetFavoriteAsync(_currentFriendDto.user.userId, newState));
            _currentFriendDto.isFavorite = newState;
            PopupManager.Instance.ShowSuccessToast(newState ? "به علاقه‌مندی‌ها اضافه شد." : "از علاقه‌مندی‌ها حذف شد.", 2f);
        }
        catch (Exception ex) { Failed(ex); }
        finally
        {
            favoriteButton.interactable = true;
            // Drawn from the dto after either path, so on failure the star shows the restored
            // flag.
            if (favoriteFillIcon != null) favoriteFillIcon.SetActive(_currentFriendDto.isFavorite);
        }
    }

    /// <summary>
    /// Runs a controller action; a failure it reports through OnError is thrown, so the callers'
    /// catch blocks show it.
    /// </summary>
    private async System.Threading.Tasks.Task Run(Func<System.Threading.Tasks.Task> action, FriendController controller = null)
    {
        // Falls back to the controller stored by Bind when none is passed.
        controller = controller ?? _controller;
        string error = null;
        // Keeps the last reported error as "code: message", so code 7 with message "busy" becomes
        // "7: busy".
        Action<int, string> onError = (code, message) => error = $"{code}: {message}";
        // Subscribed before the await and removed in finally, so the handler collects what OnError
        // reports while the action runs and does not stay attached to later calls; if the action
        // itself throws, that exception propagates and the line below is not reached.
        controller.OnError += onError;
        try { await action(); }
        finally { controller.OnError -= onError; }
        if (error != null) throw new InvalidOperationException(error);
    }

    /// <summary>
    /// Shared catch handler: logs the exception and shows one generic error toast.
    /// </summary>
    private static void Failed(Exception ex)
    {
        SelvoroLog.Error(ex, null);
        PopupManager.Instance.ShowErrorToast("عملیات انجام نشد.", 3f);
    }

    /// <summary>
    /// Each label and the avatar are skipped when not assigned; the avatar gets a User holding only
    /// Avatar and Id.
    /// </summary>
    private void SetUserInfo(string username, string name, string avatar, int userId)
    {
        if (usernameText != null) usernameText.text = username;
        if (nameText != null) nameText.text = name;
        if (avatarImage != null)
            avatarImage.SetImageByUser(new User { Avatar = avatar, Id = userId });
    }

    /// <summary>
    /// Toggles all four action buttons, including those hidden in the row's current mode.
    /// </summary>
    private void SetButtonsInteractable(bool state)
    {
        if (acceptButton != null) acceptButton.interactable = state;
        if (rejectButton != null) rejectButton.interactable = state;
        if (addFriendButton != null) addFriendButton.interactable = state;
        if (cancelFriendRequestButton != null) cancelFriendRequestButton.interactable = state;
    }
}
