/*
 * Lets the user send a free-text comment, with optional contact text, as a ReportBug record of
 * category NewComment. Sending fills one reused record from the inputs and the current user. When
 * a room is active, it also adds the room and the user's present in it. The record is then posted
 * and a success or failure popup is shown; retry sends again with the current input text. Every
 * close path destroys the whole panel object, and enabling the panel resets both popups and
 * fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PostCommentPanel : MonoBehaviour
{
    [Space(30)]
    public InputField postCommentDescriptionInputField;
    public InputField postCommentContactInputField;

    [Space(30)]
    public Button postCommentBackgroundButton;
    public Button postCommentCloseButton;
    public Button postCommentSendButton;

    [Space(30)]
    public GameObject postCommentSuccessPopUpPanel;
    public Button postCommentSuccessPopUpPanelDoneButton;
    public Button postCommentSuccessPopUpPanelSupportButton;
    public Button postCommentSuccessPopUpPanelCloseButton;

    [Space(30)]
    public GameObject postCommentFailPopUpPanel;
    public Button postCommentFailPopUpPanelRetryButton;
    public Button postCommentFailPopUpPanelSupportButton;
    public Button postCommentFailPopUpPanelCloseButton;

    /// <summary>
    /// One record is reused across sends, so fields written by an earlier attempt remain unless
    /// they are overwritten.
    /// </summary>
    public ReportBug reportBug = new ReportBug();

    void Start()
    {
        postCommentBackgroundButton.onClick.AddListener(PostCommentBackgroundButtonClick);
        postCommentCloseButton.onClick.AddListener(PostCommentCloseButtonClick);
        postCommentSendButton.onClick.AddListener(PostCommentSendButtonClick);

        postCommentSuccessPopUpPanelDoneButton.onClick.AddListener(PostCommentSuccessPopUpPanelDoneButtonClick);
        postCommentSuccessPopUpPanelSupportButton.onClick.AddListener(PostCommentSuccessPopUpPanelSupportButtonClick);
        postCommentSuccessPopUpPanelCloseButton.onClick.AddListener(PostCommentSuccessPopUpPanelCloseButtonClick);

        postCommentFailPopUpPanelRetryButton.onClick.AddListener(PostCommentFailPopUpPanelRetryButtonClick);
        postCommentFailPopUpPanelSupportButton.onClick.AddListener(PostCommentFailPopUpPanelSupportButtonClick);
        postCommentFailPopUpPanelCloseButton.onClick.AddListener(PostCommentFailPopUpPanelCloseButtonClick);
    }

    void OnEnable()
    {
        // Reset on every enable, so a reused panel never opens with a popup from a previous send
        // or with old text.
        postCommentSuccessPopUpPanel.SetActive(false);
        postCommentFailPopUpPanel.SetActive(false);

        postCommentDescriptionInputField.text = string.Empty;
        postCommentContactInputField.text = string.Empty;
    }

    public void PostCommentBackgroundButtonClick()
    {
        Destroy(gameObject);
    }

    public void PostCommentCloseButtonClick()
    {
        Destroy(gameObject);
    }

    public async void PostCommentSendButtonClick()
    {
        reportBug.IdReportBugCategory = (int)ReportCategoryType.NewComment;
        reportBug.Body = postCommentDescriptionInputField.text;
        // Stamped in UTC at each send, so a retry gets a new time.
        reportBug.RegisterDateTime = DateTime.UtcNow;
        reportBug.IdUser = SelvoroManager.Instance.userData.user.Id;

        var activeGame = SelvoroManager.Instance.gamesManager.ActiveGame;
        // Room data is added only when the active game has a room; otherwise IdRoom and IdPresent
        // keep their current values.
        if (activeGame != null && activeGame.room != null)
        {
            reportBug.IdRoom = activeGame.room.Id;

            if (activeGame.room.Presents != null)
            {
                // Takes the first present whose UserId matches the sender and stops there; with no
                // match, IdPresent is not changed.
                for (int i = 0; i < activeGame.room.Presents.Count; i++)
                {
                    if (activeGame.room.Presents[i].UserId == reportBug.IdUser)
                    {
                        reportBug.IdPresent = activeGame.room.Presents[i].Id;
                        break;
                    }
                }
            }
        }

        reportBug.ExtraData = postCommentContactInputField.text;
        reportBug.BundleVersionCode = Utility.GetBundleVersion();

        // The result decides which popup opens; the panel stays until a popup button or the close
        // button destroys it.
        bool success = await SelvoroManager.Instance.selvoroApi.AddReportBug(reportBug);
        if (success)
        {
            postCommentSuccessPopUpPanel.SetActive(true);
        }
        else
        {
            postCommentFailPopUpPanel.SetActive(true);
        }
    }

    public void PostCommentSuccessPopUpPanelDoneButtonClick()
    {
        postCommentSuccessPopUpPanel.SetActive(false);
        Destroy(gameObject);
    }

    public void PostCommentSuccessPopUpPanelSupportButtonClick()
    {

    }

    public void PostCommentSuccessPopUpPanelCloseButtonClick()
    {
        postCommentSuccessPopUpPanel.SetActive(false);
        Destroy(gameObject);
    }

    public void PostCommentFailPopUpPanelRetryButtonClick()
    {
        // The popup is hidden before resending so that the next result shows a fresh popup; the
        // input texts are read again.
        postCommentFailPopUpPanel.SetActive(false);
        PostCommentSendButtonClick();
    }

    public void PostCommentFailPopUpPanelSupportButtonClick()
    {

    }

    public void PostCommentFailPopUpPanelCloseButtonClick()
    {
        postCommentFailPopUpPanel.SetActive(false);
        Destroy(gameObject);
    }
}
