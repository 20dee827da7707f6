/*
 * Shows the active rewarded-video offer as a row of reward cards and pays a card's reward after
 * its ad is watched. OnEnable fades the panel in, clears the message buffer and registers a socket
 * handler, then a coroutine picks the offer and reveals its cards one by one. Socket messages are
 * queued by ReceiveMessage and handled one per frame in Update, which also draws the reset
 * countdown. A card click stores its index and shows an ad. A rewarded close sends the claim to
 * the server, updates local amounts and redraws through InitilizePanel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Network;
using UnityEngine;
using UnityEngine.UI;

public class VideoAdsPanel : MonoBehaviour
{
    /// <summary>
    /// Socket messages waiting to be processed: filled by ReceiveMessage, drained in Update,
    /// emptied on every OnEnable.
    /// </summary>
    [Space(30)] [Header("ObServer Data Recive From Server")] protected Queue<ObjectForSend> buffer = new();
    /// <summary>
    /// When the queue holds this many messages, ReceiveMessage drops the oldest before adding. With
    /// 100, the 101st message evicts the first.
    /// </summary>
    [SerializeField] protected int bufferCapacity = 100;

    [Header("Panel Fade")]
    [SerializeField] private float fadeDuration = 0.25f;

    [SerializeField] private bool fadeOnClose = true;

    [Header("Staggered Reveal")]
    [SerializeField] private float staggerDelay = 0.08f; // seconds between each card

    [Space(10)]
    public Text videoAdsTimerText;

    /// <summary>
    /// Seconds left until the current offer resets, recomputed every frame in Update; only the
    /// whole seconds are shown.
    /// </summary>
    public double timeBySecond;
    [Serializable]
    public class MainUnitItemImage
    {
        public int mainUnitId;
        public Sprite mainUnitImage;
    }

    [Space(20f)]

    public MainUnitItemImage[] mainUnitItemImages;

    /// <summary>
    /// References for one card, plus the id of the VideoAdsDetail it shows. getRewardAmount sends
    /// that id to the server.
    /// </summary>
    [Serializable]
    public class VideoAdsElement
    {
        public int videoAdsElementDetailId;
        public GameObject videoAdsElementObject;
        public GameObject arrowImage;
        public Button watchVideoAdsButton;
        public Image mainUnitItemRewardImage;
        public Text mainUnitItemRewardText;
        public GameObject watchVideoAdsButtonPlayImage;
        public GameObject watchVideoAdsButtonLockImage;
        public Text claimedText;
    }

    /// <summary>
    /// Cards in display order. Card i shows the i-th detail by Priority, and its position also
    /// decides whether it is claimed, current or locked.
    /// </summary>
    [Space(20f)] public VideoAdsElement[] videoAdsElements;

    [Space(20f)]

    public VideoAd currentVideoAd;
    public List<VideoAdsDetail> currentVideoAdDetail;
    /// <summary>
    /// Card whose ad was last requested. It is set before ShowAd so that OnRewardedClosed, which
    /// gets no card information, knows which card to pay out.
    /// </summary>
    public int itemIndex;

    private CanvasGroup _canvasGroup;
    /// <summary>
    /// Runs before OnEnable, so the fade there always has a CanvasGroup, whether found or newly
    /// added.
    /// </summary>
    private void Awake()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        if (_canvasGroup == null)
        {
            _canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
    }

    private void Start()
    {
        for (int i = 0; i < videoAdsElements.Length; i++)
        {
            int index = i; // Capture by value so the closure has its own copy
            videoAdsElements[i].watchVideoAdsButton.onClick
                .AddListener(() => VideoAdsElementButtonClick(index));
        }

        // The reward callback is subscribed once for the life of the panel, not per enable.
        SelvoroManager.Instance.adiveryManager.adiveryModel.listener.OnRewardedAdClosed += OnRewardedClosed;
    }

    private void OnEnable()
    {
        // Completes any running fade on the group first, so a half-finished close fade cannot
        // fight the new fade-in. The panel then restarts from fully transparent and clickable.
        _canvasGroup.DOKill(true);
        _canvasGroup.alpha = 0f;
        _canvasGroup.blocksRaycasts = true;
        _canvasGroup.interactable = true;

        if (buffer != null)
        {
            // Drops messages left over from before the panel was disabled, because they describe a
            // state the coroutine is about to redraw from userData anyway.
            buffer.Clear();
            SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Enable.");
        }

        SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);

        // SetUpdate(true) runs the tween on unscaled time, so the fade also plays when
        // Time.timeScale is 0.
        _canvasGroup.DOFade(1f, fadeDuration).SetUpdate(true);

        StartCoroutine(InitilizePanelWithStaggeredReveal());
        StartCoroutine(startTutorialWithDelay());
    }

    // ✅ PANEL FUNCTIONS
    private System.Collections.IEnumerator InitilizePanelWithStaggeredReveal()
    {
        // Hides every card first so the staggered reveal starts from an empty row.
        for (int i = 0; i < videoAdsElements.Length; i++)
        {
            if (videoAdsElements[i] != null && videoAdsElements[i].videoAdsElementObject != null)
            {
                videoAdsElements[i].videoAdsElementObject.SetActive(false);
            }

        }

        // --- same logic as InitilizePanel but always data-driven ---
        currentVideoAd = SelvoroManager.Instance.userData.videoAd
            .Where(x => x.StartTime < DateTime.UtcNow && x.EndTime > DateTime.UtcNow)
            .OrderBy(x => x.StartTime).FirstOrDefault();

        // The offer is the one whose StartTime–EndTime window contains the current UTC time. If
        // several qualify, the earliest StartTime wins: with offers started at 08:00 and 10:00
        // both running, the 08:00 one is used.
        if (currentVideoAd != null)
        {
            currentVideoAdDetail = SelvoroManager.Instance.userData.videoAdsDetail
                .Where(x => x.VideoAdsId == currentVideoAd.Id)
                .OrderBy(x => x.Priority).ToList();
        }
        else
        {
            // An empty list makes maxCount 0, so no card is revealed and all of them end up
            // hidden.
            currentVideoAdDetail = new List<VideoAdsDetail>();
        }

        // The Amount of the user main unit with IdMainUnit 7 serves as the count of cards already
        // claimed. getRewardAmount raises it by one per paid ad.
        var videoUserMainUnit = SelvoroManager.Instance.userData.userMainUnit
            .Where(x => x.IdMainUnit == 7).FirstOrDefault();

        // With 5 cards and 3 details, the first 3 cards are filled and revealed, and the last 2
        // are hidden by the loop after this one.
        int maxCount = Mathf.Min(videoAdsElements.Length, currentVideoAdDetail.Count);
        for (int i = 0; i < maxCount; i++)
        {
            // A detail with a null Id gives the card id 0.
            videoAdsElements[i].videoAdsElementDetailId = currentVideoAdDetail[i].Id.GetValueOrDefault();
            videoAdsElements[i].mainUnitItemRewardText.text = currentVideoAdDetail[i].Value.ToString();

            // Position against the claimed count picks the state. With Amount 2, cards 0 and 1
            // show as claimed, card 2 gets the arrow and a live play button, and cards 3 onward
            // show a locked, non-clickable button.
            if (i < videoUserMainUnit.Amount)
            {
                videoAdsElements[i].arrowImage.SetActive(false);
                videoAdsElements[i].watchVideoAdsButton.gameObject.SetActive(false);
                videoAdsElements[i].claimedText.gameObject.SetActive(true);
                videoAdsElements[i].watchVideoAdsButton.interactable = false;
            }
            else if (i == videoUserMainUnit.Amount)
            {
                videoAdsElements[i].arrowImage.SetActive(true);
                videoAdsElements[i].watchVideoAdsButton.gameObject.SetActive(true);
                videoAdsElements[i].claimedText.gameObject.SetActive(false);
                videoAdsElements[i].watchVideoAdsButtonPlayImage.SetActive(true);
                videoAdsElements[i].watchVideoAdsButtonLockImage.SetActive(false);
                videoAdsElements[i].watchVideoAdsButton.interactable = true;
            }
            else
            {
                videoAdsElements[i].arrowImage.SetActive(false);
                videoAdsElements[i].watchVideoAdsButton.gameObject.SetActive(true);
                videoAdsElements[i].claimedText.gameObject.SetActive(false);
                videoAdsElements[i].watchVideoAdsButtonPlayImage.SetActive(false);
                videoAdsElements[i].watchVideoAdsButtonLockImage.SetActive(true);
                videoAdsElements[i].watchVideoAdsButton.interactable = false;
            }

            // Activate first
            videoAdsElements[i].videoAdsElementObject.SetActive(true);
            var cg = videoAdsElements[i].videoAdsElementObject.GetComponent<CanvasGroup>();
            if (cg != null) { cg.DOKill(true); cg.alpha = 0; cg.DOFade(1f, 0.18f).SetUpdate(true); }
            // Cards appear one every staggerDelay seconds; with 0.08 s, five cards take about 0.4
            // s. WaitForSeconds uses scaled time, unlike the fades.
            yield return new WaitForSeconds(staggerDelay);
        }

        // deactivate remaining
        for (int i = maxCount; i < videoAdsElements.Length; i++)
        {
            // Null-conditional check so that empty array slots are skipped.
            if (videoAdsElements[i]?.videoAdsElementObject != null)
                videoAdsElements[i].videoAdsElementObject.SetActive(false);
        }
    }

    /// <summary>
    /// Turns off clicks at once, so no card can be pressed during the fade-out. The object is
    /// deactivated only when the fade completes, or immediately if fadeOnClose is off.
    /// </summary>
    public void CloseWithFade()
    {
        if (!fadeOnClose) { gameObject.SetActive(false); return; }
        _canvasGroup.DOKill(true);
        _canvasGroup.blocksRaycasts = false;
        _canvasGroup.interactable = false;
        _canvasGroup.DOFade(0f, fadeDuration).SetUpdate(true)
            .OnComplete(() => gameObject.SetActive(false));
    }
    
    private IEnumerator startTutorialWithDelay()
    {
        yield return new WaitForSeconds(1f);

        // Waits one second after enabling, letting the panel start its reveal before the tutorial
        // for the "videoAds" key starts.
        TutorialManager.Instance.StartTutorial("videoAds");
    }
    /// <summary>
    /// Redraws the cards at once, with no hiding or stagger. It is used after server data or a
    /// reward changes the amounts.
    /// </summary>
    public void InitilizePanel()
    {
        currentVideoAd = SelvoroManager.Instance.userData.videoAd.Where(x => x.StartTime < DateTime.UtcNow && x.EndTime > DateTime.UtcNow).OrderBy(x => x.StartTime).FirstOrDefault();
        if (currentVideoAd != null)
        {
            currentVideoAdDetail = SelvoroManager.Instance.userData.videoAdsDetail.Where(x => x.VideoAdsId == currentVideoAd.Id).OrderBy(x => x.Priority).ToList();
        }

        var videoUserMainUnit = SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == 7).FirstOrDefault();


        for (int i = 0; i < videoAdsElements.Length; i++)
        {
            // Cards beyond the detail count are hidden here, but the state branch below still runs
            // for them.
            if (i < currentVideoAdDetail.Count)
            {
                videoAdsElements[i].videoAdsElementObject.SetActive(true);
                videoAdsElements[i].videoAdsElementDetailId = currentVideoAdDetail[i].Id.GetValueOrDefault();
                videoAdsElements[i].mainUnitItemRewardText.text = currentVideoAdDetail[i].Value.ToString();
            }
            else
            {
                videoAdsElements[i].videoAdsElementObject.SetActive(false);
            }


            if (i < videoUserMainUnit.Amount)
            {
                videoAdsElements[i].arrowImage.SetActive(false);
                videoAdsElements[i].watchVideoAdsButton.gameObject.SetActive(false);
                videoAdsElements[i].claimedText.gameObject.SetActive(true);
            }
            else if (i == videoUserMainUnit.Amount)
            {
                videoAdsElements[i].arrowImage.SetActive(true);
                videoAdsElements[i].watchVideoAdsButton.gameObject.SetActive(true);
                videoAdsElements[i].claimedText.gameObject.SetActive(false);
                videoAdsElements[i].watchVideoAdsButtonPlayImage.SetActive(true);
                videoAdsElements[i].watchVideoAdsButtonLockImage.SetActive(false);
                videoAdsElements[i].watchVideoAdsButton.interactable = true;
            }
            else
            {
                videoAdsElements[i].arrowImage.SetActive(false);
                videoAdsElements[i].watchVideoAdsButton.gameObject.SetActive(true);
                videoAdsElements[i].claimedText.gameObject.SetActive(false);
                videoAdsElements[i].watchVideoAdsButtonPlayImage.SetActive(false);
                videoAdsElements[i].watchVideoAdsButtonLockImage.SetActive(true);
                videoAdsElements[i].watchVideoAdsButton.interactable = false;
            }
        }



    }

    #region SocketBase

    /// <summary>
    /// Only enqueues the message; all handling is deferred to ProcessMessage via Update.
    /// </summary>
    private void ReceiveMessage(ObjectForSend objectForSend)
    {
        if (buffer.Count >= bufferCapacity)
        { buffer.Dequeue(); SelvoroLog.Log($"{gameObject.name} Buffer is Full we deleted oldest objectForSend"); }
        buffer.Enqueue(objectForSend);
    }
    private void ProcessMessage(ObjectForSend objectForSend)
    {
        // Other message kinds are dequeued and ignored. For game statistics, the first payload
        // entry replaces the whole userMainUnit list, then the cards are redrawn from it.
        if (objectForSend != null && objectForSend.todoEnum == ObjectForSend.TodoEnum.GetUserGameStatistics)
        {
            var userMainUnits = Serializer.Deserialize<List<UserMainUnit>>(objectForSend.objectData[0]);

            SelvoroManager.Instance.userData.userMainUnit = userMainUnits;

            InitilizePanel();
        }
    }

    #endregion SocketBase

    #region Update


    private void Update()
    {
        // At most one message is handled per frame, so three queued messages take three frames.
        if (buffer.Count > 0)
        {
            var objectForSend = buffer.Dequeue();
            ProcessMessage(objectForSend);
        }

        if (currentVideoAd != null)
        {
            // A non-positive reset period skips the countdown and keeps the modulo below from
            // using zero.
            if (currentVideoAd.TimeToReset <= 0) { return; }
            // Time left in the current reset cycle. With a period of 86400 s and 90000 s since
            // StartTime, 90000 % 86400 = 3600 and 86400 − 3600 = 82800, shown as 23:00:00. The
            // outer modulo turns an exact cycle boundary (86400) into 0.
            timeBySecond = (currentVideoAd.TimeToReset - (DateTime.UtcNow - currentVideoAd.StartTime.GetValueOrDefault()).TotalSeconds % currentVideoAd.TimeToReset) % currentVideoAd.TimeToReset;
            int time = (int)timeBySecond;
            int hour = time / 3600;
            int minute = (time % 3600) / 60;
            int second = time % 60;
            // D2 pads each part to two digits, so 3725 s shows as 01:02:05.
            videoAdsTimerText.text = String.Format("{0:D2}:{1:D2}:{2:D2}", hour, minute, second);
        }
    }
    #endregion Update

    #region Buttons

    private void VideoAdsElementButtonClick(int itemIndex)
    {
        this.itemIndex = itemIndex;
        // The ad's result arrives later through OnRewardedClosed, which uses the itemIndex stored
        // just before.
        SelvoroManager.Instance.adiveryManager.ShowAd();
    }

    public void OnRewardedClosed(object caller, AdiveryUnity.AdiveryReward reward)
    {
        // A closed ad without a reward grants nothing and leaves the cards unchanged.
        if (reward.IsRewarded)
        {
            getRewardAmount();
        }
    }

    /// <summary>
    /// async void, so callers cannot await it and exceptions are not returned to them. The claim
    /// names the user, the current offer and the detail id of the card stored in itemIndex.
    /// </summary>
    public async void getRewardAmount()
    {
        UserVideoAd addUserVideoAdRequest = new UserVideoAd();
        addUserVideoAdRequest.UserId = SelvoroManager.Instance.userData.user.Id;
        addUserVideoAdRequest.VideoAdsId = currentVideoAd.Id;
        addUserVideoAdRequest.VideoAdsDetailsId = videoAdsElements[itemIndex].videoAdsElementDetailId;


        var resultUserVideoAd = await SelvoroManager.Instance.selvoroApi
            .AddUserVideoAd(addUserVideoAdRequest);

        // A null result from the server leaves all local data and the panel untouched.
        if (resultUserVideoAd != null)
        {

            // Raises the claimed-card count, so after the redraw the next card becomes the current
            // one.
            SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == 7).FirstOrDefault().Amount += 1;



            // The reward is looked up by the detail id the server returned, not the one the card
            // holds.
            VideoAdsDetail tempVideoAdsDetail = SelvoroManager.Instance.userData.videoAdsDetail.Where(x => x.Id == resultUserVideoAd.VideoAdsDetailsId).FirstOrDefault();
            // The balance is read before the reward is added, so the animation below can count up
            // from the old value.
            long firstAmount = SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == tempVideoAdsDetail.MainUnitId).FirstOrDefault().Amount.GetValueOrDefault();

            // Adds the detail's Value to the matching unit's Amount. Both are nullable, so if
            // either is null the Amount becomes null.
            SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == tempVideoAdsDetail.MainUnitId).FirstOrDefault().Amount = SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == tempVideoAdsDetail.MainUnitId).FirstOrDefault().Amount + tempVideoAdsDetail.Value;



            // Main unit id minus one picks the CurrencyType. The number of flying icons is the
            // reward clamped to 0–20: a reward of 50 animates 20 icons while the full 50 is passed
            // as the amount.
            CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos((CurrencyType)(tempVideoAdsDetail.MainUnitId.GetValueOrDefault() - 1), videoAdsElements[itemIndex].videoAdsElementObject.gameObject.transform.position, (int)Math.Clamp(tempVideoAdsDetail.Value.GetValueOrDefault(), 0, 20), (int)tempVideoAdsDetail.Value.GetValueOrDefault(), firstAmount, null);

            // Redraws the cards from the updated amounts, moving the current-card marker forward.
            InitilizePanel();

        }
    }

    #endregion Buttons
}
