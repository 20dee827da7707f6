/*
 * Decides when to ask the user to rate the app and guides them through two popups, storing the
 * outcome in localData on file. rateUsLaterCounter counts postponements, -1 marks a refusal, and
 * rateUs marks a rating page that opened successfully; either of the last two stops any further
 * asks. On yes, the feeling popup leads to the market popup; on no, it opens a comment panel. The
 * market popup only opens the store page when the current store channel supports rating.
 */
using UnityEngine;
using UnityEngine.UI;
using PelteRex.Domain.StoreCore;
using PelteRex.Domain.StoreCore.Channels;

public class RateUsPopup : PanelBase
{
    [Space(20)]
    [Header("AskFeelingPopup")]
    public GameObject askFeelingPopup;
    public Button askFeelingYesButton;
    public Button askFeelingNoButton;
    public Button askFeelingBackgroundButton;

    [Space(20)]
    [Header("MoveToMarketPopup")]
    public GameObject moveToMarketPopup;
    public Button moveToMarketYesButton;
    public Button moveToMarketLaterButton;
    public Button moveToMarketNoButton;
    public Button moveToMarketBackgroundButton;

    void Start()
    {
        askFeelingYesButton.onClick.AddListener(AskFeelingYesButtonClick);
        askFeelingNoButton.onClick.AddListener(AskFeelingNoButtonClick);
        askFeelingBackgroundButton.onClick.AddListener(AskFeelingBackgroundButtonClick);

        moveToMarketYesButton.onClick.AddListener(MoveToMarketYesButtonClick);
        moveToMarketLaterButton.onClick.AddListener(MoveToMarketLaterButtonClick);
        moveToMarketNoButton.onClick.AddListener(MoveToMarketNoButtonClick);
        moveToMarketBackgroundButton.onClick.AddListener(MoveToMarketBackgroundButtonClick);
    }

    public void CheckShowRateUsPopup()
    {
        if (SelvoroManager.instance == null || SelvoroManager.Instance.userData?.localData == null) return;

        LocalData localData = SelvoroManager.Instance.userData.localData;
        // -1 means the user declined and rateUs means a rate page already opened, so in either
        // case the user is not asked again.
        if (localData.rateUsLaterCounter == -1 || localData.rateUs) return;

        int gamePlayRequirement = localData.rateUsLaterCounter + 1;
        // The needed play count is (counter + 1)³ + 5: counter 0 gives 6, 1 gives 13 and 2 gives
        // 32. The play counter must exceed this value, so the first ask comes after 7 games.
        gamePlayRequirement = (gamePlayRequirement * gamePlayRequirement) * gamePlayRequirement + 5;

        if (localData.rateUsGamePlayedCounter > gamePlayRequirement)
        {
            askFeelingPopup.SetActive(true);
        }
    }

    private void AskFeelingYesButtonClick()
    {
        askFeelingPopup.SetActive(false);

        // Nothing is saved on this path, so the same check can show the popup again later.
        if (!StoreChannelManager.Current.SupportsRateComment)
        {
            StoreLog.Warning($"RateUsPopup: rate unsupported on {StoreChannelManager.Current.DisplayName}; not marking rateUs.");
            return;
        }

        moveToMarketPopup.SetActive(true);
    }

    private void AskFeelingNoButtonClick()
    {
        // Saved as a refusal before the comment panel opens under the same parent as this popup.
        SelvoroManager.Instance.userData.localData.rateUsLaterCounter = -1;
        SelvoroManager.Instance.fileManagerController.fileManager.SaveLocalDataOnFile(SelvoroManager.Instance.userData.localData);
        askFeelingPopup.SetActive(false);

        Instantiate(SelvoroManager.Instance.uiManager.postCommentPanel, gameObject.transform.parent);
    }

    private void AskFeelingBackgroundButtonClick()
    {
        askFeelingPopup.SetActive(false);
        // Raising the counter raises the next threshold, for example from 6 to 13 games.
        SelvoroManager.Instance.userData.localData.rateUsLaterCounter++;
        SelvoroManager.Instance.fileManagerController.fileManager.SaveLocalDataOnFile(SelvoroManager.Instance.userData.localData);
    }

    private void MoveToMarketYesButtonClick()
    {
        IStoreChannel channel = StoreChannelManager.Current;
        moveToMarketPopup.SetActive(false);

        if (!channel.SupportsRateComment)
        {
            StoreLog.Warning($"RateUsPopup: rate unsupported on {channel.DisplayName}.");
            return;
        }

        // Only a Success result marks rateUs; any other result leaves localData unchanged, so the
        // ask can come back.
        StoreChannelActionResult result = channel.OpenRatePage();
        if (result == StoreChannelActionResult.Success)
        {
            SelvoroManager.Instance.userData.localData.rateUs = true;
            SelvoroManager.Instance.fileManagerController.fileManager.SaveLocalDataOnFile(SelvoroManager.Instance.userData.localData);
        }
        else
        {
            StoreLog.Warning($"RateUsPopup: OpenRatePage failed on {channel.DisplayName}; rateUs not marked.");
        }
    }

    private void MoveToMarketLaterButtonClick()
    {
        SelvoroManager.Instance.userData.localData.rateUsLaterCounter++;
        SelvoroManager.Instance.fileManagerController.fileManager.SaveLocalDataOnFile(SelvoroManager.Instance.userData.localData);
        moveToMarketPopup.SetActive(false);
    }

    private void MoveToMarketNoButtonClick()
    {
        SelvoroManager.Instance.userData.localData.rateUsLaterCounter = -1;
        SelvoroManager.Instance.fileManagerController.fileManager.SaveLocalDataOnFile(SelvoroManager.Instance.userData.localData);
        moveToMarketPopup.SetActive(false);
    }

    private void MoveToMarketBackgroundButtonClick()
    {
        // Dismissing the market popup counts as choosing later.
        MoveToMarketLaterButtonClick();
    }

}
