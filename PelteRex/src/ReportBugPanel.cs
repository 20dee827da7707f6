/*
 * Runs a three-step bug-report flow: choose a game category, choose a category description, then
 * type a description and contact text and send. ShowPanel resets the step panels and input fields
 * and rebuilds the category buttons from the user data's reportBugCategory list. Each category
 * button rebuilds the description buttons for its GameId, and each description button stores its
 * category Id in the shared reportBug. The send handler fills the rest of reportBug and posts it
 * to the server API. Whatever the API returns, it then sends the same data as a text message
 * through GoftinoNetwork.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UIKit;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using UnityEngine.Events;

/// <summary>
/// Kept in one instance that survives scene loads. Every step shows its buttons by instantiating a
/// prefab into its parent and tracking the copies in a list, so the next rebuild can destroy them.
/// </summary>
public class ReportBugPanel : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. Later copies destroy their own GameObject instead.
    /// </summary>
    static ReportBugPanel instance;
    public static ReportBugPanel Instance => instance;

    public GameObject ReportPanelBug;

    [Space(30)]//------------------------------------->
    public GameObject centerPanel01;

    [Space(10)]//------------------------------------->
    public ReportBugCategoryButton reportBugCategoryButton;
    public Transform reportBugCategoryButtonParent;
    /// <summary>
    /// Holds the category buttons built by the last rebuild, so DestroyReportBugCategoryButton can
    /// remove them before new ones are created.
    /// </summary>
    public List<ReportBugCategoryButton> reportBugCategoryButtonList;

    [Space(30)]//------------------------------------->
    public GameObject centerPanel02;
    public Button centerPanel02CategoryDescriptionPreviousButton;

    [Space(10)]//------------------------------------->
    public ReportBugCategoryDescriptionButton reportBugCategoryDescriptionButton;
    public Transform reportBugCategoryDescriptionButtonParent;
    /// <summary>
    /// Holds the description buttons of the last chosen category. They are cleared on every
    /// category click.
    /// </summary>
    public List<ReportBugCategoryDescriptionButton> reportBugCategoryDescriptionButtonList;

    [Space(30)]//------------------------------------->
    public GameObject centerPanel03;
    public InputField descriptionInputField;
    public InputField contactInputField;
    public Button centerPanel03DescriptionPreviousButton;
    public Button centerPanel03DescriptionSendButton;

    [Space(30)]//------------------------------------->
    public GameObject reportBugSuccessPopUpPanel;
    public Button reportBugSuccessPopUpPanelDoneButton;
    public Button reportBugSuccessPopUpPanelSupportButton;
    public Button reportBugSuccessPopUpPanelCloseButton;

    [Space(30)]//------------------------------------->
    public GameObject reportBugFailPopUpPanel;
    public Button reportBugFailPopUpPanelRetryButton;
    public Button reportBugFailPopUpPanelSupportButton;
    public Button reportBugFailPopUpPanelCloseButton;

    [Space(30)]//------------------------------------->
    public Button reportBugBackgroundButton;
    public Button reportBugCloseButton;

    //------------------------------------------->

    public ReportBug reportBug = new ReportBug();

    //------------------------------------------->

    [Space(20)] public ReportBugCategoryInfo[] reportBugCategoryInfo;

    /// <summary>
    /// Local display data for one category GameId. A category button takes its name from here, and
    /// its image too unless image is null, in which case the server game icon is used.
    /// </summary>
    [System.Serializable]
    public class ReportBugCategoryInfo
    {
        public int GameId;
        public string name;
        public Sprite image;
    }

    //------------------------------------------->

    public void ShowPanel()
    {
        // OnEnablePanel calls HidePanel synchronously before its first await, so the panel must be
        // activated after that call or it would be left hidden.
        OnEnablePanel();
        ReportPanelBug.SetActive(true);
    }

    public void HidePanel()
    {
        ReportPanelBug.SetActive(false);
    }

    private void Awake()
    {
        // A second instance, such as one from a reloaded scene, removes itself so that Instance
        // keeps pointing at the first one.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    private void Start()
    {
        // Listeners are added once here rather than on each show, so repeated ShowPanel calls do
        // not stack duplicate handlers on these fixed buttons.
        centerPanel02CategoryDescriptionPreviousButton.onClick.AddListener(CenterPanel02CategoryDescriptionPreviousButtonClick);
        centerPanel03DescriptionPreviousButton.onClick.AddListener(CenterPanel03DescriptionPreviousButtonClick);
        centerPanel03DescriptionSendButton.onClick.AddListener(CenterPanel03DescriptionSendButtonClick);

        reportBugSuccessPopUpPanelDoneButton.onClick.AddListener(reportBugSuccessPopUpPanelDoneButtonClick);
        reportBugSuccessPopUpPanelSupportButton.onClick.AddListener(reportBugSuccessPopUpPanelSupportButtonClick);
        reportBugSuccessPopUpPanelCloseButton.onClick.AddListener(reportBugSuccessPopUpPanelCloseButtonClick);

        reportBugFailPopUpPanelRetryButton.onClick.AddListener(reportBugFailPopUpPanelRetryButtonClick);
        reportBugFailPopUpPanelSupportButton.onClick.AddListener(reportBugFailPopUpPanelSupportButtonClick);
        reportBugFailPopUpPanelCloseButton.onClick.AddListener(reportBugFailPopUpPanelCloseButtonClick);

        reportBugBackgroundButton.onClick.AddListener(ReportBugBackgroundButtonClick);
        reportBugCloseButton.onClick.AddListener(ReportBugCloseButtonClick);
    }

    /// <summary>
    /// Puts the flow back at step one with empty inputs, closes both popups, then rebuilds the
    /// category buttons. It is async void, so ShowPanel does not wait for icon downloads.
    /// </summary>
    private async void OnEnablePanel()
    {
        centerPanel01.SetActive(true);
        centerPanel02.SetActive(false);
        centerPanel03.SetActive(false);
        reportBugSuccessPopUpPanel.SetActive(false);
        reportBugFailPopUpPanel.SetActive(false);

        descriptionInputField.text = string.Empty;
        contactInputField.text = string.Empty;

        await PreparingCreateReportBugCategoryButton();
    }

    //--------------------------------------------------------------->
    //--------------------------------------------------------------->
    //--------------------------------------------------------------->

    private async Task PreparingCreateReportBugCategoryButton()
    {
        DestroyReportBugCategoryButton();
        // Reads the category list from the shared user data each time, so categories loaded after
        // the last show are picked up.
        await CreateReportBugCategoryButton(SelvoroManager.Instance.userData.reportBugCategory);
    }

    //--------------------------------------------------------------->

    private void DestroyReportBugCategoryButton()
    {
        if (reportBugCategoryButtonList != null)
        {
            for (int i = 0; i < reportBugCategoryButtonList.Count; i++)
            {
                Destroy(reportBugCategoryButtonList[i].gameObject);
            }
            reportBugCategoryButtonList.Clear();
        }

        // Hides the panel as a side effect. ShowPanel relies on activating the panel afterwards.
        HidePanel();
    }

    //--------------------------------------------------------------->

    private async Task CreateReportBugCategoryButton(List<ReportBugCategory> reportBugCategory)
    {
        // Builds one button per distinct GameId below 100. Sorting by GameId descending puts
        // duplicates next to each other, and a button is made only when GameId drops below the
        // last one used. Example: GameIds 3,1,3,2,100 sort to 100,3,3,2,1. The 100 fails 100 <
        // 100, so buttons are made for 3, 2 and 1 only.
        reportBugCategory = reportBugCategory.OrderByDescending(r => r.GameId).ToList();
        // Upper bound and running minimum for the dedupe above. GameIds of 100 or more never get a
        // button.
        int? reportBugCategoryGameID = 100;

        if (reportBugCategory != null)
        {
            for (int i = 0; i < reportBugCategory.Count; i++)
            {
                if (reportBugCategory[i].GameId < reportBugCategoryGameID)
                {
                    reportBugCategoryGameID = reportBugCategory[i].GameId;

                    GameObject gameObject = Instantiate(reportBugCategoryButton.gameObject, reportBugCategoryButtonParent);
                    gameObject.name = string.Format("ReportBugCategoryButton: ID{0}_G{1}", reportBugCategory[i].Id, reportBugCategory[i].GameId);
                    // The button is already parented by Instantiate. It is placed at the parent's
                    // origin, which leaves the final layout to the parent.
                    gameObject.transform.SetParent(reportBugCategoryButtonParent);
                    gameObject.transform.localPosition = Vector3.zero;
                    ReportBugCategoryButton reportBugCategoryButtonTemp = gameObject.GetComponent<ReportBugCategoryButton>();
                    // Copied into a per-iteration local so each click handler keeps this button's
                    // GameId and not a later value of the running minimum.
                    int tempReportBugCategoryGameID = (int)reportBugCategoryGameID;
                    reportBugCategoryButtonTemp.reportBugCategoryButton.onClick.AddListener(() => 
                    {
                        ReportBugCategoryButtonClick(tempReportBugCategoryGameID);
                    });

                    // Every info entry with a matching GameId is applied in turn, so a later
                    // duplicate entry overrides the name and image.
                    for (int j = 0; j < reportBugCategoryInfo.Length; j++)
                    {
                        if (reportBugCategoryInfo[j].GameId == reportBugCategory[i].GameId)
                        {
                            reportBugCategoryButtonTemp.reportBugCategoryButtonNameText.text = reportBugCategoryInfo[j].name;

                            if (reportBugCategoryInfo[j].image != null)
                            {
                                reportBugCategoryButtonTemp.reportBugCategoryButtonImage.sprite = reportBugCategoryInfo[j].image;
                            }
                            else
                            {
                                // Used as a not-found marker. The loop keeps the last ServerGames
                                // index whose Id matches the category's GameId.
                                byte gameIndexID = 255;
                                for (byte index = 0; index < SelvoroManager.Instance.userData.ServerGames.Count; index++)
                                {
                                    if (SelvoroManager.Instance.userData.ServerGames[index].Id == reportBugCategory[i].GameId)
                                    {
                                        gameIndexID = index;
                                    }
                                }

                                if (gameIndexID != 255 && !string.IsNullOrEmpty(SelvoroManager.Instance.userData.ServerGames[gameIndexID].Icon))
                                {
                                    // The icon is cached under the persistent data path using the
                                    // icon string as the file name. The cache is read first, and
                                    // the icon is downloaded only when no file exists.
                                    string path = Application.persistentDataPath + "\\\\" + SelvoroManager.Instance.userData.ServerGames[gameIndexID].Icon;

                                    if (SelvoroManager.Instance.fileManagerController.fileManager.CheckForExistFile(path))
                                    {
                                        reportBugCategoryButtonTemp.reportBugCategoryButtonImage.sprite = SelvoroManager.Instance.fileManagerController.fileManager.GetSpriteFromFile(path, 250, 250);
                                    }
                                    else
                                    {
                                        // Each download is awaited inside the loop, so buttons
                                        // appear one after another. A button is added to the list
                                        // only after its icon work finishes.
                                        byte[] imageDownload = await SelvoroManager.Instance.appApi.DownloadImageAsync(SelvoroManager.Instance.userData.ServerGames[gameIndexID].Icon);
                                        // A null result leaves the prefab's sprite in place and
                                        // writes no cache file.
                                        if (imageDownload != null)
                                        {
                                            reportBugCategoryButtonTemp.reportBugCategoryButtonImage.sprite = Utility.ByteToSprite(imageDownload);
                                            SelvoroManager.Instance.fileManagerController.fileManager.SaveByte(path, imageDownload);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    reportBugCategoryButtonList.Add(reportBugCategoryButtonTemp);
                }
            }
        }
    }


    /// <summary>
    /// Moves to step two and rebuilds the description buttons for the chosen GameId.
    /// </summary>
    public void ReportBugCategoryButtonClick(int reportBugCategoryGameID)
    {
        centerPanel01.SetActive(false);
        centerPanel02.SetActive(true);
        centerPanel03.SetActive(false);

        PreparingCreateReportBugCategoryDescriptionButton(reportBugCategoryGameID);
    }

    //--------------------------------------------------------------->

    private void PreparingCreateReportBugCategoryDescriptionButton(int reportBugCategoryGameID)
    {
        DestroyReportBugCategoryDescriptionButton();
        CreateReportBugCategoryDescriptionButton(SelvoroManager.Instance.userData.reportBugCategory,reportBugCategoryGameID);
    }

    //--------------------------------------------------------------->

    private void DestroyReportBugCategoryDescriptionButton()
    {
        if (reportBugCategoryDescriptionButtonList != null)
        {
            for (int i = 0; i < reportBugCategoryDescriptionButtonList.Count; i++)
            {
                Destroy(reportBugCategoryDescriptionButtonList[i].gameObject);
            }
            reportBugCategoryDescriptionButtonList.Clear();
        }

        // Also removes any children of the parent that are not in the list, so only the buttons
        // created next remain under it.
        foreach (Transform child in reportBugCategoryDescriptionButtonParent)
        {
            GameObject.Destroy(child.gameObject);
        }
    }

    //--------------------------------------------------------------->

    private void CreateReportBugCategoryDescriptionButton(List<ReportBugCategory> reportBugCategory, int reportBugCategoryGameID)
    {
        // Keeps every entry whose GameId equals the chosen one, duplicates included. Each entry
        // becomes its own button labelled with its Description.
        reportBugCategory = reportBugCategory.OrderBy(r => r.GameId).ToList();

        if (reportBugCategory != null)
        {
            for (int i = 0; i < reportBugCategory.Count; i++)
            {
                if (reportBugCategory[i].GameId == reportBugCategoryGameID)
                {
                    GameObject gameObject = Instantiate(reportBugCategoryDescriptionButton.gameObject, reportBugCategoryDescriptionButtonParent);
                    gameObject.name = string.Format("ReportBugCategoryDescriptionButton: ID{0}_G{1}", reportBugCategory[i].Id, reportBugCategory[i].GameId);
                    gameObject.transform.SetParent(reportBugCategoryDescriptionButtonParent);
                    gameObject.transform.localPosition = Vector3.zero;
                    ReportBugCategoryDescriptionButton reportBugCategoryDescriptionButtonTemp = gameObject.GetComponent<ReportBugCategoryDescriptionButton>();
                    // Captured per iteration so each click passes its own category Id.
                    int idReportBugCategory = reportBugCategory[i].Id;
                    reportBugCategoryDescriptionButtonTemp.reportBugCategoryDescriptionButton.onClick.AddListener(() => 
                    {
                        ReportBugCategoryDescriptionButtonClick(idReportBugCategory);
                    });
                    reportBugCategoryDescriptionButtonTemp.reportBugCategoryDescriptionTextButton.text = reportBugCategory[i].Description;
                    reportBugCategoryDescriptionButtonList.Add(reportBugCategoryDescriptionButtonTemp);
                }
            }
        }
    }

    /// <summary>
    /// Moves to step three and records the chosen category in reportBug. That value stays there
    /// until another description is chosen.
    /// </summary>
    public void ReportBugCategoryDescriptionButtonClick(int idReportBugCategory)
    {
        centerPanel01.SetActive(false);
        centerPanel02.SetActive(false);
        centerPanel03.SetActive(true);

        reportBug.IdReportBugCategory = idReportBugCategory;
    }



    /// <summary>
    /// Goes back to the category step without rebuilding its buttons.
    /// </summary>
    public void CenterPanel02CategoryDescriptionPreviousButtonClick()
    {
        centerPanel01.SetActive(true);
        centerPanel02.SetActive(false);
        centerPanel03.SetActive(false);
    }

    /// <summary>
    /// Goes back to the description step. The buttons built for the last chosen category are still
    /// there.
    /// </summary>
    public void CenterPanel03DescriptionPreviousButtonClick()
    {
        centerPanel01.SetActive(false);
        centerPanel02.SetActive(true);
        centerPanel03.SetActive(false);
    }

    /// <summary>
    /// Shows a loading popup, fills reportBug from the inputs and game state, and awaits
    /// AddReportBug. It shows a success or failure notification depending on the result and hides
    /// the panel only on success. The same data is always forwarded through GoftinoNetwork, and
    /// then the loading popup is hidden.
    /// </summary>
    public async void CenterPanel03DescriptionSendButtonClick()
    {
        PopupManager.Instance.ShowLoading("در حال ارسال ...", true, () =>
        {
            PopupManager.Instance.HideLoading();
        });
        reportBug.Body = descriptionInputField.text;
        // The time is stored in UTC, and the Goftino message prints this same value.
        reportBug.RegisterDateTime = DateTime.UtcNow;
        reportBug.IdUser = SelvoroManager.Instance.userData.user.Id;
        // IdRoom and IdPresent are assigned only when an active game has a room with a Presents
        // list. Otherwise they keep whatever value reportBug already holds.
        if (SelvoroManager.Instance.gamesManager.ActiveGame != null && SelvoroManager.Instance.gamesManager.ActiveGame.room != null && SelvoroManager.Instance.gamesManager.ActiveGame.room.Presents != null)
        {
            reportBug.IdRoom = SelvoroManager.Instance.gamesManager.ActiveGame.room.Id;
            // Finds the current user's entry in the room by UserId. If none is found, IdPresent is
            // not assigned.
            var userPresent = SelvoroManager.Instance.gamesManager.ActiveGame.room.Presents.Find(present => present.UserId == reportBug.IdUser);
            if (userPresent != null)
            {
                reportBug.IdPresent = userPresent.Id;
            }
        }
        reportBug.ExtraData = contactInputField.text;
        reportBug.BundleVersionCode = Utility.GetBundleVersion();

        if (await SelvoroManager.Instance.selvoroApi.AddReportBug(reportBug))
        {
            PopupManager.Instance.ShowNotification("",
                       "گزارش شما با موفقیت ارسال شد !", 4f);
            HidePanel();
        }
        else
        {
            PopupManager.Instance.ShowNotification("",
                       "ارسال گزارش شما با مشکل مواجه شد !", 4f);
        }
        // Called after both outcomes, so the message is sent even when the server call failed.
        SendReportBugToGoftino();
        PopupManager.Instance.HideLoading();
    }
    
    public void SendReportBugToGoftino()
    {
        // Both lookups use the category Id chosen in step two. If it matches no category,
        // Description is null and gameId falls back to 0, so GameName is usually null as well.
        string ReportBugCategoryDescription = SelvoroManager.Instance.userData.reportBugCategory
            .FirstOrDefault(x => x.Id == reportBug.IdReportBugCategory)?.Description;
        int gameId = SelvoroManager.Instance.userData.reportBugCategory
            .FirstOrDefault(x => x.Id == reportBug.IdReportBugCategory)?.GameId ?? 0;
        string GameName = SelvoroManager.Instance.userData.ServerGames
            .FirstOrDefault(x => x.Id == gameId)?.Name;
        string goftinoMessage;

        goftinoMessage = "[Selvoro]\n" +
            $"IdReportBugCategory:[{reportBug.IdReportBugCategory}]\n" +
            $"ReportBugCategoryDescription:[{ReportBugCategoryDescription}]\n" +
            $"Body:[{reportBug.Body}]\n" +
            $"RegisterDateTime:[{reportBug.RegisterDateTime}]\n" +
            $"IdUser:[{reportBug.IdUser}]\n" +
            $"IdRoom:[{reportBug.IdRoom}]\n" +
            $"IdPresent:[{reportBug.IdPresent}]\n" +
            $"GameId:[{gameId}]\n" +
            $"GameName:[{GameName}]\n" +
            $"ExtraData:[{reportBug.ExtraData}]\n" +
            $"StateIn:[{reportBug.StateIn} ]\n" +
            $"BundleVersionCode:[{reportBug.BundleVersionCode}]"
            ;

        // The message goes out in a coroutine on this component. Its callback only logs the report
        // text, so the outcome does not affect the UI.
        StartCoroutine(GoftinoNetwork.Instance.SendMessage(goftinoMessage, (isSuccess, report, getMessageResponse) =>
        {
            SelvoroLog.LogColor(report, Color.blueViolet);
        }));
    }



    /// <summary>
    /// Clicking the background closes the panel in the same way as the close button.
    /// </summary>
    public void ReportBugBackgroundButtonClick()
    {
        HidePanel();
    }

    public void ReportBugCloseButtonClick()
    {
        HidePanel();
    }

    //--------------------------------------------------------------->
    //---------------------------------->

    public void reportBugSuccessPopUpPanelDoneButtonClick()
    {
        // Each popup button closes its popup and then the whole panel.
        reportBugSuccessPopUpPanel.SetActive(false);
        HidePanel();
    }

    public void reportBugSuccessPopUpPanelSupportButtonClick()
    {
        reportBugSuccessPopUpPanel.SetActive(false);
        HidePanel();
    }

    public void reportBugSuccessPopUpPanelCloseButtonClick()
    {
        reportBugSuccessPopUpPanel.SetActive(false);
        HidePanel();
    }

    //---------------------------------->

    public void reportBugFailPopUpPanelRetryButtonClick()
    {
        reportBugFailPopUpPanel.SetActive(false);
        // Retrying runs the full send again, which reads the current input fields and game state
        // afresh.
        CenterPanel03DescriptionSendButtonClick();
    }

    public void reportBugFailPopUpPanelSupportButtonClick()
    {
        reportBugFailPopUpPanel.SetActive(false);
        HidePanel();
    }

    public void reportBugFailPopUpPanelCloseButtonClick()
    {
        reportBugFailPopUpPanel.SetActive(false);
        HidePanel();
    }
}
