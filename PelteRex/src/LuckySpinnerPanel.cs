/*
 * Runs a prize-wheel panel in Unity. It reads the active lucky spinner and its prize details from
 * SelvoroManager's cached user data, fills eight wheel slots, shows the spin count held in main
 * unit 6 and counts down to the next cycle. A spin click asks the server for a result, then turns
 * the wheel with DOTween onto the slot that holds the drawn prize, playing a click as slots pass.
 * When the turn ends it plays the currency animation and rebuilds the panel. Socket messages are
 * queued by a global handler that is registered only while the panel is enabled, and Update drains
 * them one per frame. A lock panel blocks input from the start of the turn until the prize is
 * collected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Network;
using UnityEngine.UI;
using DG.Tweening;

    public class LuckySpinnerPanel : MonoBehaviour

    {
        [Header("Panel Fade")]
        [SerializeField] private float fadeDuration = 0.25f;
        [SerializeField] private bool fadeOnClose = true;
        /// <summary>
        /// Spin count read from main unit 6 by InitilizePanel. It is not lowered during a spin; the
        /// next rebuild after collection refreshes it.
        /// </summary>
        long luckySpinnerAmount;
        [Space(10)]
        public Text luckySpinnerTimerText;
        /// <summary>
        /// Seconds left in the current spinner cycle, rewritten every frame by Update while an
        /// active spinner has a positive TimeToAdd.
        /// </summary>
        public double timeBySecond;
        private CanvasGroup _canvasGroup;
        /// <summary>
        /// Holds only the close fade, so OnEnable can kill it before its OnComplete hides the panel
        /// that is just being reopened.
        /// </summary>
        private Tween _fadeTween;

        

        [Space(10)]
        //in this part we have lucuSpinnerButton
        public Button luckySpinnerNailSpinButton;
        public Text luckySpinnerValueText;

        [Space(20)]
        public MainUnitItemImage[] mainUnitItemImages;

        [Space(20)]
        //in this part we have spinButton Obj
        public RectTransform fullColorBackWheelRect;
        public LuckySpinnerElemet[] luckySpinnerElement;
        [Space(20)]
        public Button spinButton;
        public Text spinText;
        public Color spinTextActiveColor;
        public Color spinTextDeactiveColor;


        [Space(10)]
        public float animationTimeMin;
        public float animationTimeMax;


        [Space(5)]
        public int roundCountAnimatioanMin;
        public int roundCountAnimatioanMax;

        [Space(5)]
        public Ease animationEase;
        public AnimationCurve animationEaseCurve;
        [Header("Spinner Intro Effect")]
        [SerializeField] private float introRotateAngle = 25f;
        [SerializeField] private float introDuration = 0.35f;
        [SerializeField] private Ease introEase = Ease.OutCubic;
        [SerializeField] private int introPunchLoops = 1;

        [Space(20)]
        public AudioClip spinnerIndicatorAudioClip;
        /// <summary>
        /// Index into luckySpinnerElement of the slot whose passing plays the next click. Each spin
        /// resets it to 1, and CheckForSoundTrigger wraps it from 7 back to 0.
        /// </summary>
        public int IndexOfNextLuckySpinnerTriggerSound = 0;
        [Space(30), Header("ObServer Data Recive From Server")]
        protected Queue<ObjectForSend> buffer = new Queue<ObjectForSend>();
        /// <summary>
        /// Once this many messages are waiting, the oldest one is dropped for each new arrival.
        /// </summary>
        [SerializeField] protected int bufferCapacity = 100;
        //variable that  we use for save data
        [Space(20)]
        public LuckySpinner currentLuckySpinner;
        public List<LuckySpinnerDetail> currentLuckySpinnerDetail;




        void Awake()
        {
            // Runs before OnEnable, so the fade in OnEnable always has a CanvasGroup to work on.
            _canvasGroup = GetComponent<CanvasGroup>();
            if (_canvasGroup == null)
            {
                _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        void Start()
        {
            // Both buttons lead to the same handler, which checks the spin count and the active
            // spinner itself.
            spinButton.onClick.AddListener(SpinButtonClick);
            luckySpinnerNailSpinButton.onClick.AddListener(SpinButtonClick);

            TutorialManager.Instance.StartTutorial("dailyReward");
        }

        void OnEnable()
        {
            if (_canvasGroup != null)
            {
                // Kill(false) stops a close fade still running without completing it, so its
                // OnComplete cannot deactivate the panel after it reopens.
                _fadeTween?.Kill(false);
                _canvasGroup.DOKill(true);
                _canvasGroup.alpha = 0f;
                _canvasGroup.blocksRaycasts = true;
                _canvasGroup.interactable = true;
                // SetUpdate(true) makes the fade ignore Time.timeScale, so it still plays if the
                // game is paused.
                _canvasGroup.DOFade(1f, fadeDuration).SetUpdate(true);
            }
            InitilizePanel();
            // Drops any messages kept from an earlier opening, because InitilizePanel has just
            // read fresh data.
            if (buffer != null) buffer.Clear();

            SocketServiceLocator.GetObserverRegistry.RegisterGlobalHandler(ReceiveMessage);
            PlaySpinnerIntroEffect();
           

        }

        private void PlaySpinnerIntroEffect()
        {
            if (fullColorBackWheelRect == null) return;

            // DOKill(true) completes any earlier intro or spin tween first, so the angle captured
            // next is a settled one.
            fullColorBackWheelRect.DOKill(true);

            Vector3 currentLocalEuler = fullColorBackWheelRect.localEulerAngles;
            // Rotates forward by introRotateAngle and, on completion, back to the captured angle
            // over 60% of the time. With 25 and 0.35 s, the wheel moves +25° in 0.35 s and returns
            // in 0.21 s.
            float introTargetZ = currentLocalEuler.z + introRotateAngle;

            fullColorBackWheelRect
                .DOLocalRotate(new Vector3(currentLocalEuler.x, currentLocalEuler.y, introTargetZ), introDuration)
                .SetEase(introEase)
                .SetUpdate(true)
                .OnComplete(() =>
                {
                    fullColorBackWheelRect
                        .DOLocalRotate(new Vector3(currentLocalEuler.x, currentLocalEuler.y, currentLocalEuler.z), introDuration * 0.6f)
                        .SetEase(Ease.OutCubic)
                        .SetUpdate(true);
                });
        }

        public void CloseWithFade()
        {
            if (!fadeOnClose || _canvasGroup == null)
            {
                gameObject.SetActive(false);
                return;
            }

            _fadeTween?.Kill(false);
            _canvasGroup.DOKill(true);
            // Input is turned off at once, so clicks during the fade-out reach nothing;
            // SetActive(false) at the end then triggers OnDisable.
            _canvasGroup.blocksRaycasts = false;
            _canvasGroup.interactable = false;
            _fadeTween = _canvasGroup
                .DOFade(0f, fadeDuration)
                .SetUpdate(true)
                .OnComplete(() => gameObject.SetActive(false));
        }

        /// <summary>
        /// Rebuilds the panel from SelvoroManager's cached user data. It runs on enable, after a stats
        /// update and after each prize is collected.
        /// </summary>
        public void InitilizePanel()
        {

            // Picks the spinner whose start–end window contains now, the earliest start winning if
            // several overlap. If none matches, currentLuckySpinner becomes null and the detail
            // list keeps whatever it held before.
            currentLuckySpinner = SelvoroManager.Instance.userData.luckySpinner.Where(x => x.StartDateTime < DateTime.UtcNow && x.EndDateTime > DateTime.UtcNow).OrderBy(x => x.StartDateTime).FirstOrDefault();
            if (currentLuckySpinner != null) currentLuckySpinnerDetail = SelvoroManager.Instance.userData.luckySpinnerDetail.Where(x => x.LuckySpinnerId == currentLuckySpinner.Id).OrderBy(x => x.Priority).ToList();
            // A null Amount counts as 0 spins.
            luckySpinnerAmount = SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == 6).FirstOrDefault().Amount ?? default;
            luckySpinnerValueText.text = luckySpinnerAmount + "x";
            // With no spins left, both buttons and the label take the inactive color; otherwise
            // they take the active one.
            if (luckySpinnerAmount == 0)
            {
                luckySpinnerNailSpinButton.image.color = spinTextDeactiveColor;
                spinButton.image.color = spinTextDeactiveColor;
                spinText.color = spinTextDeactiveColor;
                spinText.color = spinTextDeactiveColor;
            }
            else
            {
                luckySpinnerNailSpinButton.image.color = spinTextActiveColor;
                spinButton.image.color = spinTextActiveColor;
                spinText.color = spinTextActiveColor;
                spinText.color = spinTextActiveColor;

            }
            // Fills up to 8 wheel slots, one a detail. It needs at least 8 elements. Details are
            // sorted by Priority, so slot i shows the i-th detail.
            for (int i = 0; i < 8 && i < currentLuckySpinnerDetail.Count; i++)
            {
                //deta sati k darim az serveri mian
                luckySpinnerElement[i].luckySpinnerDetailId = currentLuckySpinnerDetail[i].Id ?? default;
                luckySpinnerElement[i].itemText.text = currentLuckySpinnerDetail[i].Value.ToString();
                // Every entry whose mainUnitId matches is applied in turn, so with duplicate ids
                // the last entry's sprite is shown.
                for (int j = 0; j < mainUnitItemImages.Length; j++)
                {
                    if (currentLuckySpinnerDetail[i].MainUnitId == mainUnitItemImages[j].mainUnitId)
                        luckySpinnerElement[i].itemImage.sprite = mainUnitItemImages[j].mainUnitImage;
                }
            }

        }
        private void ReceiveMessage(ObjectForSend objectForSend)
        {
            // Example: with capacity 100 and 100 messages queued, the oldest is dequeued before
            // the new one goes in, so the count stays at 100.
            if (buffer.Count >= bufferCapacity)
            {
                buffer.Dequeue();
                SelvoroLog.Log($"{gameObject.name} Buffer is Full we deleted oldest objectForSend");
            }
            buffer.Enqueue(objectForSend);
        }

        private void ProcessMessage(ObjectForSend objectForSend)
        {
            // Only user game statistics are acted on. Their first payload string is deserialized
            // into the full wallet list and replaces the cached one before the panel is rebuilt.
            if (objectForSend != null && objectForSend.todoEnum == ObjectForSend.TodoEnum.GetUserGameStatistics)
            {
                List<UserMainUnit> resualtOfGetUserGameStatistics = Serializer.Deserialize<List<UserMainUnit>>(objectForSend.objectData[0]);
                SelvoroManager.Instance.userData.userMainUnit = resualtOfGetUserGameStatistics;
                luckySpinnerValueText.text = SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == 6).FirstOrDefault()?.Amount.ToString() + "x";
                InitilizePanel();

            }
        }

        void Update()
        {
            // At most one queued message is handled per frame, so a burst is spread over several
            // frames.
            if (buffer.Count > 0)
            {
                ObjectForSend objectForSend = buffer.Dequeue();
                ProcessMessage(objectForSend);
            }
            if (currentLuckySpinner != null)
            {
                // Without a positive cycle length the modulo below would be meaningless, so the
                // timer text is left as it is.
                if (currentLuckySpinner.TimeToAdd.HasValue == false) return;
                if (currentLuckySpinner.TimeToAdd <= 0) return;
                double timeCycle = (double)currentLuckySpinner.TimeToAdd;
                DateTime utcNow = DateTime.UtcNow;
                DateTime StartDateTime = currentLuckySpinner.StartDateTime ?? default;
                TimeSpan elapsed = utcNow - StartDateTime;
                double secondsInCycle = elapsed.TotalSeconds % timeCycle;
                // Seconds until the next multiple of the cycle after StartDateTime. With a cycle
                // of 3600 and 5000 s elapsed, secondsInCycle is 1400 and 2200 remain, shown as
                // 00:36:40. The outer modulo turns an exact boundary (3600 − 0) into 0 instead of
                // a full cycle.
                timeBySecond = (timeCycle - secondsInCycle) % timeCycle;
                int totalSeconds = (int)timeBySecond;
                int hours = totalSeconds / 3600;
                int minutes = (totalSeconds % 3600) / 60;
                int seconds = totalSeconds % 60;
                luckySpinnerTimerText.text = $"{hours:D2}:{minutes:D2}:{seconds:D2}";
            }
        }
        [Serializable]
        public class MainUnitItemImage
        {
            public int mainUnitId;
            public Sprite mainUnitImage;

        }
        [Serializable]
        public class LuckySpinnerElemet
        {
            /// <summary>
            /// Detail id set by InitilizePanel. SpinButtonClick matches the server's drawn detail
            /// against it to find which slot to stop on.
            /// </summary>
            public int luckySpinnerDetailId;
            public RectTransform itemRect;
            public Image itemImage;
            public Text itemText;
            /// <summary>
            /// Range from which the final wheel angle is drawn when this slot holds the prize.
            /// </summary>
            public float minAngel;
            public float maxAngel;
        }
        /// <summary>
        /// Being async void, the click returns to Unity at the server call. The rest runs when the
        /// answer arrives, and any exception there is not passed back to a caller.
        /// </summary>
        public async void SpinButtonClick()
        {
            // The cached luckySpinnerAmount guards against spinning with no spins or no active
            // spinner; the server then draws the prize.
            if (luckySpinnerAmount > 0 && currentLuckySpinner != null)
            {
                UserLuckySpinner userLuckySpinner = new UserLuckySpinner();
                userLuckySpinner.UserId = SelvoroManager.Instance.userData.user.Id;
                userLuckySpinner.LuckySpinnerId = currentLuckySpinner.Id;

                UserLuckySpinner resultUserLuckySpinner = await SelvoroManager.Instance.selvoroApi.AddUserLuckySpinner(userLuckySpinner);
                if (resultUserLuckySpinner != null)
                {
                    // Takes one spin off main unit 6 locally once the server has accepted the
                    // spin, without waiting for a stats message.
                    SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == 6).FirstOrDefault().Amount = SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == 6).FirstOrDefault().Amount - 1;
                    luckySpinnerValueText.text = SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == 6).FirstOrDefault().Amount.ToString() + "x";
                    DailyRewardsAttentionIndicator.NotifyRewardsChanged();

                    int luckySpinnerElementIndex = -1;
                    // The scan does not stop at a match, so if two slots share a detail id the
                    // later slot is chosen. A result with no matching slot takes the else branch.
                    for (int i = 0; i < luckySpinnerElement.Length; i++)
                    {
                        if (luckySpinnerElement[i].luckySpinnerDetailId == resultUserLuckySpinner.LuckySpinnerDetailsId)
                        {
                            luckySpinnerElementIndex = i;
                        }
                    }
                    if (luckySpinnerElementIndex > -1)
                    {
                        // The drawn prize is held as the server holds it, so a refresh of the wallet while the wheel turns leaves it so.
                        LuckySpinnerDetail templuckySpinnerDetail = SelvoroManager.Instance.userData.luckySpinnerDetail.Where(x => x.Id == resultUserLuckySpinner.LuckySpinnerDetailsId).FirstOrDefault();
                        SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == templuckySpinnerDetail.MainUnitId).FirstOrDefault().Amount = SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == templuckySpinnerDetail.MainUnitId).FirstOrDefault().Amount + templuckySpinnerDetail.Value;
                        float animationTime = UnityEngine.Random.Range(animationTimeMin, animationTimeMax);
                        // Unity's integer Random.Range excludes its upper bound, so
                        // roundCountAnimatioanMax itself is never drawn; the float range for time
                        // and angle includes both ends.
                        int roundCountAnimatioan = UnityEngine.Random.Range(roundCountAnimatioanMin, roundCountAnimatioanMax);
                        float ItemAngel = UnityEngine.Random.Range(luckySpinnerElement[luckySpinnerElementIndex].minAngel, luckySpinnerElement[luckySpinnerElementIndex].maxAngel);
                        // Example: 5 rounds and an item angle of 30 give 1830°. Since the wheel is
                        // reset to identity first and the turn is added on the local axis, it ends
                        // at 30°, whatever angle it had before.
                        float angel = (roundCountAnimatioan * 360) + ItemAngel;
                        fullColorBackWheelRect.localRotation = Quaternion.identity;
                        SelvoroLog.Log($"{luckySpinnerElementIndex}" +
                            $"   {animationTime}" +
                            $"   {roundCountAnimatioan}" +
                            $"   {ItemAngel}" +
                            $"   {angel}");
                        // Restarts the click sequence at slot 1 for this turn.
                        IndexOfNextLuckySpinnerTriggerSound = 1;//in baz jaygozini sound ejra mishe
                        luckySpinnerNailSpinButton.image.color = spinTextDeactiveColor;
                        spinButton.image.color = spinTextDeactiveColor;
                        spinText.color = spinTextDeactiveColor;
                        // Blocks the rest of the UI until CollectPrizeOnCompleteSpinRound hides it
                        // again.
                        SelvoroManager.Instance.uiManager.lockPanel.SetActive(true);
                        fullColorBackWheelRect.DORotate(new Vector3(0, 0, angel), animationTime, RotateMode.LocalAxisAdd)
                    .SetEase(animationEaseCurve)
                    .OnUpdate(CheckForSoundTrigger)
                    .OnComplete(() =>
                    {
                        CollectPrizeOnCompleteSpinRound(resultUserLuckySpinner, luckySpinnerElementIndex);
                    });
                    }
                    else
                    {
                        luckySpinnerNailSpinButton.image.color = spinTextDeactiveColor;
                        spinButton.image.color = spinTextDeactiveColor;
                        spinText.color = spinTextDeactiveColor;
                        // Shown when the drawn prize has no slot on the wheel; the buttons turn
                        // inactive and no turn is played.
                        PopupManager.Instance.ShowToast("لطفا تا زمان تمام شدن تایمر منتظر بمون", 2f);
                        SelvoroLog.Error("luckySpinnerButton ElementIndex is wrong");
                    }

                }
                else
                {
                    // Reached when the server call returns null. The spin count is not changed,
                    // and the buttons turn inactive.
                    luckySpinnerNailSpinButton.image.color = spinTextDeactiveColor;
                    spinButton.image.color = spinTextDeactiveColor;
                    spinText.color = spinTextDeactiveColor;
                    PopupManager.Instance.ShowToast("لطفا تا زمان تمام شدن تایمر منتظر بمون", 2f);
                    SelvoroLog.Error("SpinButtonClick");
                }
            }
            else
            {
                luckySpinnerNailSpinButton.image.color = spinTextDeactiveColor;
                spinButton.image.color = spinTextDeactiveColor;
                spinText.color = spinTextDeactiveColor;
                PopupManager.Instance.ShowToast("لطفا تا زمان تمام شدن تایمر منتظر بمون", 2f);
                SelvoroLog.Error("luckySpinnerButton LuckSpinner Amount is 0 or no spinner is active");
            }
        }
        private void CollectPrizeOnCompleteSpinRound(UserLuckySpinner resultUserLuckySpinner, int luckySpinnerElementIndex)
        {
            // Looks the drawn detail up again by the id the server returned, as SpinButtonClick
            // did.
            LuckySpinnerDetail templuckySpinnerDetail = SelvoroManager.Instance.userData.luckySpinnerDetail.Where(x => x.Id == resultUserLuckySpinner.LuckySpinnerDetailsId).FirstOrDefault();
            // The wallet holds the prize from the server's answer on, so the currency animation counts
            // up from the amount before it.
            long beforeAmount = SelvoroManager.Instance.userData.userMainUnit.Where(x => x.IdMainUnit == templuckySpinnerDetail.MainUnitId).FirstOrDefault().Amount - templuckySpinnerDetail.Value ?? default;
          
            SelvoroLog.Log($"{(CurrencyType)(templuckySpinnerDetail.MainUnitId ?? default)}   " +
                $"{luckySpinnerElement[luckySpinnerElementIndex].itemImage.gameObject}   " +
                $"{(int)Math.Clamp(templuckySpinnerDetail.Value ?? default, 0, 20)}   " +
                $"{beforeAmount}    {templuckySpinnerDetail.Value ?? default}");
            // The icon count is clamped to 0–20, so a prize of 50 flies 20 icons and a prize of 3
            // flies 3. The currency type passed is MainUnitId minus one, so MainUnitId 2 becomes
            // CurrencyType value 1. The animation starts from the prize slot's image.
            CurrencyAnimationManager.Instance.PlayFromTransformToDefaultCurrencyPos((CurrencyType)((templuckySpinnerDetail.MainUnitId ?? default) - 1), luckySpinnerElement[luckySpinnerElementIndex].itemImage.gameObject.transform.position, (int)Math.Clamp(templuckySpinnerDetail.Value ?? default, 0, 20), templuckySpinnerDetail.Value??default, beforeAmount, null);
            // Rebuilds from the updated cache, which also refreshes luckySpinnerAmount and the
            // button colors after the spin.
            InitilizePanel();

            SelvoroManager.Instance.uiManager.lockPanel.SetActive(false);
        }
        private void CheckForSoundTrigger()
        {
            // Reads the world z angle of the next slot. Each frame that angle lies above 335° or
            // below 180°, a click plays and the index moves on to the next slot.
            if (luckySpinnerElement[IndexOfNextLuckySpinnerTriggerSound].itemRect.eulerAngles.z > 335 || luckySpinnerElement[IndexOfNextLuckySpinnerTriggerSound].itemRect.eulerAngles.z < 180)
            {
                SoundManager.Instance.Play(spinnerIndicatorAudioClip);
                IndexOfNextLuckySpinnerTriggerSound++;
                if (IndexOfNextLuckySpinnerTriggerSound > 7)
                {
                    IndexOfNextLuckySpinnerTriggerSound = 0;
                }
            }
        }

        void OnDisable()
        {
            // Check if instance was removed (e.g., by ResetSocketService)
            if (SocketServiceLocator.IsRegistered)
            {
                SocketServiceLocator.GetObserverRegistry?.UnregisterGlobalHandler(
                ReceiveMessage
                 );
            }

            if (buffer != null)
            {
                // Messages still waiting are discarded; OnEnable reads fresh data when the panel
                // is shown again.
                buffer.Clear();
                SelvoroLog.Log($"{gameObject.name} ({GetType().Name}): Buffer cleared on Disable.");
            }
        }
    }
