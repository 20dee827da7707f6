/*
 * Runs a reward screen that fades itself in and out through a CanvasGroup and shows six sub-panels
 * through matching toggles. Start wires the close buttons and toggle listeners, then makes the
 * daily calendar the initially visible sub-panel. OnEnable fades the group in, and every close
 * button fades it out and deactivates the object when the tween finishes. OpenMiningCoinPanel lets
 * other code jump to the mining sub-panel by switching its toggle on.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Cysharp.Threading.Tasks;


public class DailyRewardPanel : MonoBehaviour
{
    [Header("Fade Settings")]
    [SerializeField] private float fadeDuration = 0.25f;

    /// <summary>
    /// Found or added in Start, so it is still null before Start has run, which OnEnable and
    /// BackCloseButtonClick both check for.
    /// </summary>
    private CanvasGroup _canvasGroup;

    [Space(20)]
    public Button backCloseButton;
    public Button luckyWheelPanelCloseButton;
    public Button socialChannelPanelCloseButton;
    public Button videoAdsPanelCloseButton;
    public Button inviteFriendPanelCloseButton;
    public Button dailyCalenderCloseButton;
    public Button miningCoinCloseButton;



    [Space(20)]
    public GameObject luckyWheelPanel;
    public GameObject socialChannelPanel;
    public GameObject videoAdsPanel;
    public GameObject inviteFriendPanel;
    public GameObject dailyCalenderPanel;
    public GameObject miningCoinPanel;


    [Space(20)]
    public Toggle luckyWheelButton;
    public Toggle videoAdsButton;
    public Toggle socialChannelButton;
    public Toggle inviteFriendButton;
    public Toggle dailyCalenderButton;
    public Toggle miningCoinButton;

    private void Start()
    {
        // Adding the component when it is missing guarantees the fade code always has a
        // CanvasGroup to drive.
        _canvasGroup = GetComponent<CanvasGroup>();
        if (_canvasGroup == null)
        {
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        backCloseButton.onClick.AddListener(BackCloseButtonClick);
        // Every sub-panel close button closes the whole reward screen, not only its own sub-panel.
        luckyWheelPanelCloseButton.onClick.AddListener(BackCloseButtonClick);
        socialChannelPanelCloseButton.onClick.AddListener(BackCloseButtonClick);
        videoAdsPanelCloseButton.onClick.AddListener(BackCloseButtonClick);
        inviteFriendPanelCloseButton.onClick.AddListener(BackCloseButtonClick);
        dailyCalenderCloseButton.onClick.AddListener(BackCloseButtonClick);
        miningCoinCloseButton.onClick.AddListener(BackCloseButtonClick);

        // Each lambda ignores its argument and passes the toggle's current isOn, which is the
        // value the event just reported.
        luckyWheelButton.onValueChanged.AddListener((bool a) => { luckyWheelButtonOnChange(luckyWheelButton.isOn); });
        videoAdsButton.onValueChanged.AddListener((bool a) => { videoAdsButtonOnChange(videoAdsButton.isOn); });
        socialChannelButton.onValueChanged.AddListener((bool a) => { socialChannelButtonOnChange(socialChannelButton.isOn); });
        inviteFriendButton.onValueChanged.AddListener((bool a) => { inviteFriendButtonOnChange(inviteFriendButton.isOn); });
        dailyCalenderButton.onValueChanged.AddListener((bool a) => { dailyCalenderButtonOnChange(dailyCalenderButton.isOn); });
        miningCoinButton.onValueChanged.AddListener((bool a) => { miningCoinButtonOnChange(miningCoinButton.isOn); });

        // Listeners are already attached, so any isOn assignment below that changes a toggle's
        // value also runs its handler, which sets the same panel state again and plays the click
        // sound.
        luckyWheelPanel.SetActive(false);
        socialChannelPanel.SetActive(false);
        videoAdsPanel.SetActive(false);
        inviteFriendPanel.SetActive(false);
        dailyCalenderPanel.SetActive(true);
        miningCoinPanel.SetActive(false);

        luckyWheelButton.isOn = false;
        videoAdsButton.isOn = false;
        socialChannelButton.isOn = false;
        inviteFriendButton.isOn = false;
        dailyCalenderButton.isOn = true;
        miningCoinButton.isOn = false;
        // Sets alpha directly because the first OnEnable ran before this Start, when the group did
        // not exist yet and no fade happened.
        if (!gameObject.activeSelf)
        {
            _canvasGroup.alpha = 0f;

        }
        else
        {
            _canvasGroup.alpha = 1f;
        }
    }
    private void OnEnable()
    {
        if (_canvasGroup != null)
        {
            // DOKill(true) finishes any tween still running on the group so it cannot overwrite
            // the alpha reset here; raycasts and interactivity are restored before the fade
            // starts.
            _canvasGroup.DOKill(true);
            _canvasGroup.alpha = 0f;
            _canvasGroup.blocksRaycasts = true;
            _canvasGroup.interactable = true;

            // Fades from 0 to 1 over fadeDuration, 0.25 seconds by default.
            _canvasGroup.DOFade(1f, fadeDuration).SetUpdate(true);
        }

        StartCoroutine(startTutorialWithDelay());
    }

    private System.Collections.IEnumerator startTutorialWithDelay()
    {
        yield return new WaitForSeconds(1.0f);
    }


    void Update()
    {

    }

    public void BackCloseButtonClick()
    {
        SoundManager.Instance.Play(SoundType.ClosePanel);
        if (_canvasGroup != null)
        {
            // Finishes any running fade-in before starting the fade-out; deactivation waits for
            // OnComplete so the panel stays visible while it fades.
            _canvasGroup.DOKill(true);

            _canvasGroup.DOFade(0f, fadeDuration)
                .SetUpdate(true) // ادامه بده حتی اگه Time.timeScale = 0
                .OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });
        }
        else
        {
            // A null group means Start has not run yet, so the object is hidden at once without a
            // fade.
            gameObject.SetActive(false);
        }
    }

    public void LuckyWheelPanelCloseButtonClick()
    {

    }
    public void SocialChannelPanellCloseButtonClick()
    {

    }
    public void VideoAdsPanellCloseButtonClick()
    {

    }
    public void InviteFriendPanellCloseButtonClick()
    {

    }
    public void DailyCalenderPanelCloseButtonClick()
    {

    }
    /// <summary>
    /// Each toggle handler below sets only its own sub-panel's active state and then plays the
    /// click sound.
    /// </summary>
    public void luckyWheelButtonOnChange(bool isOn)
    {
        luckyWheelPanel.SetActive(isOn);
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void videoAdsButtonOnChange(bool isOn)
    {
        videoAdsPanel.SetActive(isOn);
        SoundManager.Instance.Play(SoundType.ButtonClick);

    }
    public void socialChannelButtonOnChange(bool isOn)
    {
        socialChannelPanel.SetActive(isOn);
        SoundManager.Instance.Play(SoundType.ButtonClick);

    }
    public void inviteFriendButtonOnChange(bool isOn)
    {
        inviteFriendPanel.SetActive(isOn);
        SoundManager.Instance.Play(SoundType.ButtonClick);

    }
    public void dailyCalenderButtonOnChange(bool isOn)
    {
        dailyCalenderPanel.SetActive(isOn);
        SoundManager.Instance.Play(SoundType.ButtonClick);

    }
    public void miningCoinButtonOnChange(bool isOn)
    {
        miningCoinPanel.SetActive(isOn);
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }

    public void OpenMiningCoinPanel()
    {
        // Setting isOn raises onValueChanged only when the value changes, which runs
        // miningCoinButtonOnChange(true); if the toggle is already on, nothing happens.
        miningCoinButton.isOn = true;
    }

}
