/*
 * Hosts a profile picture gallery. It finds a ProfilePicturesController, listens for its
 * OnEquipped event while enabled, and closes itself when a picture is equipped or the close button
 * is pressed. Both paths log analytics, invoke avatarButtonSelectClickCallback and hide the panel,
 * so the callback runs whether or not a picture changed.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class UserProfilePicChoicePanel : PanelBase
{
    /// <summary>
    /// Invoked on equip and on close. The returned UniTaskVoid is not awaited.
    /// </summary>
    public Func<UniTaskVoid> avatarButtonSelectClickCallback;

    [Space(20)]
    [SerializeField] public Button closeButton;
    
    [Header("Profile pictures gallery")]
    [SerializeField] private ProfilePicturesController controller;

    /// <summary>
    /// Looks for the controller on this object, then in children including inactive ones, and logs
    /// an error if none is found.
    /// </summary>
    private void Awake()
    {
        // 1) Auto-assign if forgot in Inspector
        if (controller == null)
            controller = GetComponent<ProfilePicturesController>();
        if (controller == null)
            controller = GetComponentInChildren<ProfilePicturesController>(true);

        if (controller == null)
            SelvoroLog.Error("[UserProfilePicChoicePanel] Assign ProfilePicturesController.", this);
        if (closeButton != null)
            closeButton.onClick.AddListener(CloseButtonClick);
    }

    private void OnEnable()
    {
        // Subscribed on enable and removed on disable, so showing the panel again never adds a
        // second handler.
        if (controller != null)
            controller.OnEquipped += HandleEquipped;
        
        AnalyticsManager.LogEvent("UserProfilePicChoice:Start");
    }

    private void OnDisable()
    {
        if (controller != null)
            controller.OnEquipped -= HandleEquipped;
    }

    private void OnDestroy()
    {
        if (closeButton != null)
            closeButton.onClick.RemoveListener(CloseButtonClick);
    }
    
    private void HandleEquipped(Selvoro.Model.Profile.ProfilePictureItem item, System.Collections.Generic.IReadOnlyList<Selvoro.Model.Profile.ProfilePictureItem> items)
    {
        AnalyticsManager.LogEvent("UserProfilePicChoice:AvatarButtonSelect");
        AnalyticsManager.LogEvent("UserProfilePicChoice:End");
        
        if (PopupManager.Instance != null)
            PopupManager.Instance.ShowNotification("", "عکس با موفقیت بروز شد !");

        avatarButtonSelectClickCallback?.Invoke();
        gameObject.SetActive(false);
    }

    private void CloseButtonClick()
    {
        AnalyticsManager.LogEvent("UserProfilePicChoice:CloseButton");
        AnalyticsManager.LogEvent("UserProfilePicChoice:End");

        avatarButtonSelectClickCallback?.Invoke();
        gameObject.SetActive(false);
    }
}
