/*
 * Shows one profile picture entry in a list. Bind stores the item and a click callback, then sets
 * the name, picture, price, lock, selection and equipped state and hooks up the select button. A
 * click passes this view to the stored callback, and the list owner then changes the selection,
 * lock and equipped flags through the public setters.
 */
using System;
using Selvoro.Model.Profile;
using RTLTMPro;
using UIKit;
using UnityEngine;
using UnityEngine.UI;

public class ProfilePicturesItemView : MonoBehaviour
{
	[SerializeField] private RTLTextMeshPro nameText;
	[SerializeField] private RTLTextMeshPro priceText;
	[SerializeField] private ProfileImage pictureImage;
	[SerializeField] private Button selectButton;
	[SerializeField] private GameObject frameButton;
	[SerializeField] private GameObject equippedCheckmark;
	[SerializeField] private GameObject lockOverlay;
	[SerializeField] private GameObject selectedBorder;
	[SerializeField] private Image coinIcon;
	[SerializeField] private Image gemIcon;

	private ProfilePictureItem _item;
	private Action<ProfilePicturesItemView> _onSelect;

	/// <summary>
	/// While no item is bound, these return 0, false and an empty URL rather than throwing.
	/// </summary>
	public int ItemId => _item?.id ?? 0;
	public bool IsOwned => _item != null && _item.owned;
	public string PictureUrl => _item?.imageUrl ?? "";
	public ProfilePictureItem Item => _item;
	/// <summary>
	/// Write-only: it replaces the click callback without rebinding the view.
	/// </summary>
	public Action<ProfilePicturesItemView> OnSelect { set => _onSelect = value; }

	public void SetEquipped(bool isEquipped)
	{
		if (equippedCheckmark != null)
			equippedCheckmark.SetActive(isEquipped);
	}

	public void Bind(ProfilePictureItem item, Sprite fallbackSprite, bool isEquipped, Action<ProfilePicturesItemView> onSelect)
	{
		_item = item;
		_onSelect = onSelect;

		if (nameText != null)
			nameText.text = item?.name ?? "";

		ApplyPicture(item);
		UpdatePriceDisplay(item);
		// The lock overlay follows ownership, so an unowned item shows the lock.
		SetLocked(!IsOwned);
		// Selection is cleared on every bind, so a reused view never keeps an old highlight.
		SetSelected(false);
		SetEquipped(isEquipped);

		WireButton();
	}

	public void SetSelected(bool selected)
	{
		if (selectedBorder != null)
			selectedBorder.SetActive(selected);
	}

	public void SetLocked(bool locked)
	{
		if (lockOverlay != null)
			lockOverlay.SetActive(locked);
	}

	private void OnBlockClicked()
	{
		_onSelect?.Invoke(this);
	}

	private void ApplyPicture(ProfilePictureItem item)
	{
		if (pictureImage == null)
			return;

		pictureImage.SetImageByUser(new User
		{
			Avatar = item?.imageUrl ?? "",
			Id = 1
		});
	}

	private void WireButton()
	{
		if (selectButton == null)
			return;

		// Removing every listener first means repeated Bind calls leave exactly one click handler
		// on the button.
		selectButton.onClick.RemoveAllListeners();
		selectButton.onClick.AddListener(OnBlockClicked);
	}

	private void UpdatePriceDisplay(ProfilePictureItem item)
	{
		// The price, both currency icons and the frame are hidden together when there is no price
		// text, no item, the item can't be bought, or it has no base price.
		if (priceText == null || item == null || !item.CanPurchase || !item.basePrice.HasValue)
		{
			if (priceText != null && priceText.gameObject != null)
				priceText.gameObject.SetActive(false);
			
			if (coinIcon != null)
				coinIcon.gameObject.SetActive(false);
				
			if (gemIcon != null)
				gemIcon.gameObject.SetActive(false);
			
			if (frameButton != null)
				frameButton.gameObject.SetActive(false);
				
			return;
		}

		if (priceText != null)
		{
			priceText.gameObject.SetActive(true);
			// N0 gives no decimals and culture-dependent group separators; for example, 1500
			// becomes 1,500 under an English culture.
			priceText.text =item.basePrice.Value.ToString("N0");
		}

		// A mainUnitId of 2 shows the gem icon. Any other value, including 0, shows the coin icon.
		var isGem = item.mainUnitId == 2;

		if (gemIcon != null) gemIcon.gameObject.SetActive(isGem);
		if (coinIcon != null) coinIcon.gameObject.SetActive(!isGem);
	}

	private void OnDestroy()
	{
		// Clears the click handlers added by WireButton when the view is destroyed.
		if (selectButton != null) selectButton.onClick.RemoveAllListeners();
	}
}
