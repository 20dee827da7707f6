/*
 * Builds and runs the profile picture picker. While enabled, it subscribes to a controller's load,
 * purchase, equip and error events and spawns one item view per loaded item. It tracks a single
 * selected view, whose picture is previewed in a placeholder image. The confirm button either
 * equips an owned picture or, after an optional popup, asks the controller to select an unowned
 * one. A processing flag blocks new selections and confirms until the awaited controller call
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Selvoro.Model.Profile;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfilePicturesListView : MonoBehaviour
{
	[SerializeField] private ProfilePicturesController controller;
	[SerializeField] private Transform content;
	[SerializeField] private ProfilePicturesItemView itemPrefab;
	[SerializeField] private GameObject emptyStatePanel;
	[SerializeField] private Sprite fallbackSprite;
	[SerializeField] private ProfileImage placeholderImage;
	[SerializeField] private Button confirmButton;
	[SerializeField] private RTLTextMeshPro countText;
	[SerializeField] private RTLTextMeshPro usernameText;

	/// <summary>
	/// Holds the views created by the last Rebuild. The counter, lock and equipped refreshes
	/// iterate this list, not the controller's items.
	/// </summary>
	private readonly List<ProfilePicturesItemView> _spawned = new List<ProfilePicturesItemView>();
	/// <summary>
	/// Null when nothing is selected. The confirm button is only interactable while this is set.
	/// </summary>
	private ProfilePicturesItemView _selectedView;
	/// <summary>
	/// True while an equip or select call is being awaited.
	/// </summary>
	private bool _isProcessing;

	/// <summary>
	/// Returns the currently equipped avatar from the controller state,
	/// falling back to the user's cached avatar from UserData.
	/// </summary>
	private string CurrentAvatar =>
		controller != null && !string.IsNullOrEmpty(controller.EquippedAvatar)
			? controller.EquippedAvatar
			: SelvoroManager.instance?.userData?.user?.Avatar;

	private void OnEnable()
	{
		if (usernameText != null)
		{
			if (SelvoroManager.instance?.userData?.user != null)
				usernameText.text=SelvoroManager.instance.userData.user.Name;
		}

		if (controller == null)
		{
			// When no controller is assigned in the inspector, this looks on the same object first
			// and then up through the parents.
			controller = GetComponent<ProfilePicturesController>()
						?? GetComponentInParent<ProfilePicturesController>();
		}

		if (controller == null)
			return;

		controller.OnStateLoaded += HandleStateLoaded;
		controller.OnPurchased += HandlePurchased;
		controller.OnEquipped += HandleEquipped;
		controller.OnError += HandleError;

		if (confirmButton != null)
			confirmButton.onClick.AddListener(OnConfirmClicked);

		// If the controller finished loading before this view was enabled, the missed load is
		// replayed here with its current items.
		if (controller.HasLoaded)
			HandleStateLoaded(controller.Items);
		else
			ResetSelection();
	}

	private void OnDisable()
	{
		if (controller == null)
			return;

		// These unsubscribes mirror OnEnable, so repeated enable and disable cycles never stack
		// handlers.
		controller.OnStateLoaded -= HandleStateLoaded;
		controller.OnPurchased -= HandlePurchased;
		controller.OnEquipped -= HandleEquipped;
		controller.OnError -= HandleError;

		if (confirmButton != null)
			confirmButton.onClick.RemoveListener(OnConfirmClicked);
	}

	// ───────────────────────────── Handlers ─────────────────────────────

	private void HandleStateLoaded(IReadOnlyList<ProfilePictureItem> items)
	{
		// Order matters: the counter is computed from the freshly spawned views, and
		// ResetSelection drops the reference to a view that Rebuild just removed.
		Rebuild(items);
		UpdateCountText();
		ResetSelection();
	}

	private void HandlePurchased(ProfilePictureItem bought, IReadOnlyList<ProfilePictureItem> items)
	{
		// Ownership changed, so the counter and locks are recomputed. The selection is kept, so
		// the bought picture stays highlighted.
		UpdateCountText();
		RefreshAllLocks();
		UpdateConfirmButton();
	}

	private void HandleEquipped(ProfilePictureItem equipped, IReadOnlyList<ProfilePictureItem> items)
	{
		RefreshAllEquippedStates();
		// After equipping, the highlight is cleared and the placeholder falls back to the
		// now-equipped avatar.
		ResetSelection();
		UpdateConfirmButton();
	}

	private void RefreshAllEquippedStates()
	{
		var currentAvatar = CurrentAvatar;
		foreach (var spawned in _spawned)
		{
			if (spawned == null || spawned.Item == null) continue;
			var isEquipped = spawned.Item.IsEquipped(currentAvatar);
			spawned.SetEquipped(isEquipped);
		}
	}

	private void HandleError(int code, string message)
	{
		// Errors with an empty message are ignored silently.
		if (PopupManager.Instance == null || string.IsNullOrEmpty(message))
			return;

		PopupManager.Instance.ShowToast(message, 2f);
	}

	// ───────────────────────────── Rendering ─────────────────────────────

	private void Rebuild(IReadOnlyList<ProfilePictureItem> items)
	{
		foreach (var spawned in _spawned)
		{
			if (spawned != null)
				Destroy(spawned.gameObject);
		}
		_spawned.Clear();

		var empty = items == null || items.Count == 0;
		if (emptyStatePanel != null)
			emptyStatePanel.SetActive(empty);

		// With no items, the empty panel shows and nothing is spawned. A missing prefab or content
		// parent also spawns nothing but leaves the panel hidden.
		if (empty || itemPrefab == null || content == null)
			return;

		var currentAvatar = CurrentAvatar;

		foreach (var item in items)
		{
			// Null items are skipped, so they count toward neither total in the counter.
			if (item == null) continue;
			var isEquipped = item.IsEquipped(currentAvatar);

			var view = Instantiate(itemPrefab, content);
			view.Bind(item, fallbackSprite, isEquipped, OnBlockSelected);
			_spawned.Add(view);
		}
	}

	/// <summary>
	/// Updates the count text to show "owned/total" (e.g., "5/15").
	/// Called after a purchase or when state loads.
	/// </summary>
	private void UpdateCountText()
	{
		if (countText == null)
			return;

		var total = 0;
		var owned = 0;

		foreach (var spawned in _spawned)
		{
			if (spawned == null || spawned.Item == null)
				continue;

			total++;
			if (spawned.IsOwned)
				owned++;
		}

		countText.text = $"{owned}/{total}";
	}

	// ───────────────────────────── Selection ─────────────────────────────

	private void OnBlockSelected(ProfilePicturesItemView view)
	{
		if (view == null || _isProcessing)
			return;

		if (_selectedView != null)
			_selectedView.SetSelected(false);

		_selectedView = view;
		_selectedView.SetSelected(true);

		SetPlaceholderAvatar(view.PictureUrl);
		UpdateConfirmButton();
	}

	private void SetPlaceholderAvatar(string avatarUrl)
	{
		if (placeholderImage == null)
			return;

		placeholderImage.SetImageByUser(new User
		{
			Avatar = avatarUrl ?? "",
			Id = 1
		});
	}

	private void SyncPlaceholderToEquipped()
	{
		if (placeholderImage == null)
			return;

		// CurrentAvatar may be null, and SetPlaceholderAvatar turns that into an empty string.
		SetPlaceholderAvatar(CurrentAvatar);
	}

	private void ResetSelection()
	{
		// Used after loads, equips and on enable. It also resyncs the locks and the confirm button
		// state.
		if (_selectedView != null)
			_selectedView.SetSelected(false);

		_selectedView = null;
		SyncPlaceholderToEquipped();
		RefreshAllLocks();
		UpdateConfirmButton();
	}

	// ───────────────────────────── Select → Confirm ─────────────────────────────

	private async void OnConfirmClicked()
	{
		if (_selectedView == null || controller == null || _isProcessing)
			return;

		// The view and id are captured before any await, so the action targets the picture that
		// was selected when confirm was pressed.
		var view = _selectedView;
		var pictureId = view.ItemId;

		if (view.IsOwned)
		{
			await ExecuteEquipAsync(pictureId);
		}
		else
		{
			var priceStr = GetPriceString(view);

			// Without a popup manager, the purchase runs at once with no confirmation step.
			if (PopupManager.Instance != null)
			{
				// The callback captures pictureId, so a later change of selection does not change
				// which picture is bought.
				PopupManager.Instance.ShowConfirm(
					"تأیید خرید",
					$"آیا مایل به خرید این عکس پروفایل به قیمت {priceStr} هستید؟",
					async () => await ExecuteSelectAsync(pictureId),
					null,
					"بله",
					"خیر"
				);
			}
			else
			{
				await ExecuteSelectAsync(pictureId);
			}
		}
	}

	private async Task ExecuteEquipAsync(int id)
	{
		_isProcessing = true;
		SetActionsEnabled(false);
		try
		{
			await controller.EquipAsync(id);
		}
		finally
		{
			// The finally block clears the flag and restores the buttons even when the controller
			// call throws.
			_isProcessing = false;
			SetActionsEnabled(true);
			UpdateConfirmButton();
		}
	}

	private async Task ExecuteSelectAsync(int id)
	{
		_isProcessing = true;
		SetActionsEnabled(false);
		try
		{
			await controller.SelectAsync(id);
		}
		finally
		{
			_isProcessing = false;
			SetActionsEnabled(true);
			UpdateConfirmButton();
		}
	}

	/// <summary>
	/// Returns a formatted price string like "100 سکه" or "50 الماس".
	/// </summary>
	private string GetPriceString(ProfilePicturesItemView view)
	{
		// The price is read from the controller's item. The result is an empty string if the item
		// isn't found or has no base price.
		var item = controller?.FindItem(view.ItemId);
		if (item == null || !item.basePrice.HasValue)
			return "";

		var priceValue = item.basePrice.Value.ToString("N0");
		// A mainUnitId of 2 picks the first currency name. Any other value picks the second.
		var currencyName = item.mainUnitId == 2
			? "الماس"
			: "سکه";

		return $"{priceValue} {currencyName}";
	}

	private void RefreshAllLocks()
	{
		foreach (var spawned in _spawned)
		{
			if (spawned == null || controller == null)
				continue;

			var controllerItem = controller.FindItem(spawned.ItemId);
			// Locks use the controller's current item, so one that is missing or not owned shows
			// as locked.
			spawned.SetLocked(controllerItem == null || !controllerItem.owned);
		}
	}

	private void SetActionsEnabled(bool enabled)
	{
		if (confirmButton != null)
			confirmButton.interactable = enabled && _selectedView != null;
	}

	private void UpdateConfirmButton()
	{
		if (confirmButton == null)
			return;

		// Confirm needs a selection and no call in flight.
		confirmButton.interactable = _selectedView != null && !_isProcessing;
	}

	private void OnDestroy()
	{
		// Also removes the confirm listener in case the object is destroyed without being disabled
		// first.
		if (confirmButton != null) confirmButton.onClick.RemoveListener(OnConfirmClicked);
	}
}
