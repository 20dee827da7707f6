/*
 * Drives the request and reject buttons for one Friend. SendRequest and RejectRequest call the
 * matching Friend method according to the status, and when that method reports success, SetUi
 * redraws the buttons from the friend's status. The request button's label comes from a Smart
 * Format persistent variable, which is read and written through requestButtonText.
 */
using System;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.Extensions;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

public class PanelRequestToFriend : MonoBehaviour
{



    public Button btnRequest;
    public Button btnRejectRequest;
    public Text buttonText;

    [NonSerialized]
    public Friend friend;

    /// <summary>
    /// Looks up the player-name variable in the global-sample group of the persistent variables
    /// source; the as cast yields null if that entry is not a StringVariable.
    /// </summary>
    StringVariable GetVariable()
    => LocalizationSettings.StringDatabase.SmartFormatter
        .GetSourceExtension<PersistentVariablesSource>()["global-sample"]
        ["player-name"] as StringVariable;
    public string requestButtonText
    {
        get => GetVariable().Value;
        set => GetVariable().Value = value;
    }

    public void SendRequest()
    {
        if (friend == null) return;
        // PendingSender only redraws, while PendingReciver and CurrentFriend both go through
        // ConfirmRequest; any other status does nothing.
        if (friend.FriendStatusId == (byte)FriendStatusEnum.NoRequest)
        {
            if (friend.SendRequest())
            {
                SetUi();
            }
        }
        else if (friend.FriendStatusId == (byte)FriendStatusEnum.PendingSender)
        {
            SetUi();
            return;
        }
        else if (friend.FriendStatusId == (byte)FriendStatusEnum.PendingReciver)
        {
            if (friend.ConfirmRequest())
            {
                SetUi();
            }
        }
        else if (friend.FriendStatusId == (byte)FriendStatusEnum.CurrentFriend)
        {
            if (friend.ConfirmRequest())
            {
                SetUi();
            }
        }

    }
    public void RejectRequest()
    {
        if (friend == null) return;
        if (friend.RejectRequest())
        {
            SetUi();
        }
    }
    public void SetUi()
    {
        if (friend != null)
        {
            switch (friend.FriendStatusId)
            {
                // Statuses without a case, such as CurrentFriend, leave the buttons as they are.
                default:
                    return;
                case (byte)FriendStatusEnum.NoRequest:
                    btnRejectRequest.gameObject.SetActive(false);
                    btnRequest.gameObject.SetActive(true);
                    btnRequest.interactable = true;
                    buttonText.text = requestButtonText;
                    break;
                case (byte)FriendStatusEnum.PendingSender:
                    btnRejectRequest.gameObject.SetActive(false);
                    btnRequest.gameObject.SetActive(false);
                    break;
                // The reject button is hidden and then shown again, so this case ends with both
                // buttons visible and clickable.
                case (byte)FriendStatusEnum.PendingReciver:
                    btnRejectRequest.gameObject.SetActive(false);
                    btnRequest.gameObject.SetActive(true);
                    btnRequest.interactable = true;
                    btnRejectRequest.gameObject.SetActive(true);
                    btnRejectRequest.interactable = true;
                    buttonText.text = requestButtonText;
                    break;


            }
        }
    }
}
