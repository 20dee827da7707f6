using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
/// <summary>
/// Lays out a player's hand. Each card sits under one HandPoint, and the points are spaced
/// horizontally inside CardsParent.
/// </summary>
public class HokmeSortingCardsSystem : MonoBehaviour
{
    public HokmePlayer MyPlayer;            // بازیکن مقصد که کارت‌ها به او تعلق می‌گیرند

    // تنظیمات چیدمان
    public RectTransform HandAoe;           // ناحیه مجاز برای چیدمان کارت‌ها
    public RectTransform CardsParent;       // والد کارت‌ها (محل نمایش بصری)
    public RectTransform StartParent;       // کارت‌های جدید ابتدا به این والد هدایت می‌شوند

    private float TimeToMove = 0.3f;        // زمان جابجایی کارت‌ها
    
    private float SpaceBitweenCards = 0f;   // فاصله‌ی بین کارت‌ها
    private float CardsSize = 176f;         // عرض کارت (پیکسل)
    /// <summary>
    /// This is a count of cards, not pixels. Past this count the parent stops growing and the cards
    /// overlap instead.
    /// </summary>
    private int MaxCardsParentXSize = 6;    // حداکثر محدوده قبل از فشرده‌سازی نمایش
    private bool IsCardsParentFullSize = false; // آیا والد کارت‌ها در حالت کوچک شده است؟ 
    private Dictionary<RectTransform, Vector2> HandPointsPositions = new Dictionary<RectTransform, Vector2>(); // ذخیره موقعیت هر نقطه دست

    void Start()
    {
        // Runs in Start, so MyPlayer must be assigned in the scene before this object starts.
        if (!MyPlayer.IsOwner) // برای بازیکنان غیر مالک، تنظیمات نمایش متفاوت است
            SetAsOtherPlayers();
    }

    /// <summary>
    /// تنظیم نمایش برای بازیکن غیر مالک (تمام فرم‌های بازیکن)
    /// </summary>
    public void SetAsOtherPlayers()
    {
        // Other players' hands use narrow cards and grow up to 13 cards wide before compacting.
        CardsSize = 50f;                // کوچک‌تر کردن اندازه کارت
        MaxCardsParentXSize = 13;       // افزایش فضای قابل استفاده
    }

    /// <summary>
    /// اضافه کردن لیست جدید کارت‌ها و جدا کردن انها در موقعیت های تعیین شده
    /// </summary>
    public void AddCards(List<PassoreCard> cards)
    {
        foreach (PassoreCard card in cards)
        {
            if (MyPlayer.IsOwner && !card.FrontCard.enabled) // اگر بازیکن مالک است و کارت هنوز رویش دیده نمی‌شود
                card.FrontCardActivity(true); // نمایش کارت

            //اگر کارت به هیچ بازیکنی وصل نباشد ، بهش اسکریپت بازیکن جدید را نسبت میدهیم
            if (card.Myplayer == null)
            {
                // Only cards with no owner are claimed and moved to StartParent. Cards that
                // already have an owner keep their parent.
                card.Myplayer = MyPlayer;
                card.trans.SetParent(StartParent);
                card.trans.localPosition = Vector3.zero;
            }
        }

        // اگر تعداد نقاط خالی کمتر از تعداد کارت‌هاست → ایجاد نقاط جدید
        if (MyPlayer.HandPoints.Count < MyPlayer.Cards.Count)
        {
            // Points are only ever added here, never removed, so after this step HandPoints.Count
            // is at least Cards.Count.
            int NeedPointsCount = MyPlayer.Cards.Count - MyPlayer.HandPoints.Count; // مجموع نقاطلازم
            _MakeHandPoint(NeedPointsCount); // ساخت نقاط جدید
        }

        // Must run before the positioning step, because it sets IsCardsParentFullSize, which the
        // spacing calculation reads.
        _ReScaleCardsParent(); // تغییر اندازه والد بر اساس تعداد کارت‌ها
        _SetHandPointsPosition(); // به روز رسانی موقعیت نقاط دست و والد
    }

    /// <summary>
    /// اضافه کردن فضای خالی بین انتهای کارت‌ها قابل دسترس برای بازیکن
    /// </summary>
    public void AddEmptyCards()
    {
        _MakeEmptyPointInCurrectSibiling();  // ایجاد نقاط خالی در موقعیت فعلی
        _ReScaleCardsParent();               // بازتنظیم اندازه والد
        _SetHandPointsPositionToDictionary(); // ذخیره موقعیت نقاط در Dictionary
        _MoveHandPointsWithDictionary(); // جابجایی نقاط دست بر اساس Dictionary
    }

    /// <summary>
    /// حذف نقاط خالی که کارت‌های وضعیت غیرفعال بودند از بین نقاط خالی که در موقعیت هر کارت قرار گرفته است
    /// 
    /// </summary>
    public void RemoveEmptyCards()
    {
        // Every point without a child card joins EmptyPoints. Entries already in that list are
        // kept as well.
        MyPlayer.EmptyPoints.AddRange(MyPlayer.HandPoints.Where(point => point.childCount == 0).ToList()); // اضافه کردن نقاط بدون کارت به لیست EmptyPoints

        int EmptyCardsCount = MyPlayer.EmptyPoints.Count;

        // The count is taken once before the loop, because the loop shrinks EmptyPoints.
        for (int i = 0; i < EmptyCardsCount; i++)
        {
            var pointRect = MyPlayer.EmptyPoints[0]; // گرفتن اولین نقطه خالی
            MyPlayer.EmptyPoints.Remove(pointRect); // حذف آن از لیست خالی‌ها
            MyPlayer.HandPoints.Remove(pointRect); // حذف آن از لیست عمومی

            if (pointRect != null)
            {
                // Null entries are removed from both lists but are not returned to the pool.
                HokmeManager._head.StoringPoint(pointRect); // بازگرداندن نقطه به Pool برای استفاده مجدد
            }
        }

        // مرتب‌سازی نقاط باقی‌مانده بر اساس ایندکس نمایش
        MyPlayer.HandPoints.Sort((a, b) => a.GetSiblingIndex().CompareTo(b.GetSiblingIndex()));

        _ReScaleCardsParent(); // تنظیم اندازه والد
        _SetHandPointsPositionToDictionary(); // محاسبه موقعیت‌های جدید و ذخیره در Dictionary
        _MoveHandPointsWithDictionary(); // جابجایی کارت‌ها و نقاط خالی
    }

    /// <summary>
    /// مرتب‌سازی کارت‌های دست بازیکن – چینش مجدد ساختار سلسله‌مراتبی کارت‌ها در UI
    /// برای تضمین نظم بصری صحیح، جابجایی هر کارت به محل (Parent) داخل کارت دیگر (Parent)
    /// 
    /// </summary>
    public void SortCards()
    {
        List<PassoreCard> UselessCard = new List<PassoreCard>();

        foreach (PassoreCard card in MyPlayer.Cards)
        {
            try
            {
                // Only a card whose grandparent is CardsParent, meaning it sits in a HandPoint,
                // counts as placed. All other cards get placed again.
                if (card.trans.parent.parent == null || card.trans.parent.parent != CardsParent) // پدر شود Parent = CardsParent اکنون به جابجایی داخلی بین کارت‌ها نیازی نیست.
                    UselessCard.Add(card);  //تنها اگر کارت مستقیماً زیر CardsParent قرار می‌گیرد ، آن را به لیست کارت‌های بدون کارکرد در آن حالت اضافه کن
            }
            catch // اگر parent پیدا نشود → یعنی کارت مستقیماً زیرمجموعه CardsParent است و نیاز به چینش مجدد دارد
            {
                // A card with no parent makes the grandparent lookup throw. It is caught and
                // treated as needing placement.
                UselessCard.Add(card);
            }
        }

        // Run first so that enough empty points exist for the reparenting loop below.
        AddCards(UselessCard); // اضافه کردن دوباره کارت‌هایی که به درستی زیر CardsParent نیستند

        // جابجایی هر کارت به جای مناسب باز خواندن
        foreach (var card in UselessCard)
        {
            // If no point is free, Find returns null and the card is detached from any parent.
            card.trans.SetParent(MyPlayer.HandPoints.Find(x => x.childCount == 0)); // جایگزینی کارت با یک HandPoint خالی
        }
    }

    /// <summary>
    /// ایجاد نقاط جدید در لیست HandPoints برای بازیکن
    /// این نقاط بعداً به عنوان پایه نمایش و چینش کارت‌ها استفاده می‌شوند
    /// </summary>
    /// <param name="number">تعداد نقاطی که باید ایجاد شود</param>
    private void _MakeHandPoint(int number)
    {
        for (int i = 0; i < number; i++)
        {
            RectTransform newPoint = HokmeManager._head.GetPoint(); // گرفتن یک نقطه از pool یا ایجاد جدید
            // The anchor and pivot on the left edge at mid height make anchoredPosition.x the
            // card's left edge, measured from the parent's left side.
            newPoint.SetParent(CardsParent); // قرار دادن آن در والد کارت‌های مهن
            newPoint.anchorMin = new Vector2(0, 0.5f); // تنظیم فقط برای چینش افقی
            newPoint.anchorMax = new Vector2(0, 0.5f);
            newPoint.pivot = new Vector2(0, 0.5f);

            // تنظیم موقعیت و چرخش اولیه
            newPoint.localPosition = Vector3.zero;
            newPoint.localRotation = Quaternion.identity;

            // اضافه کردن نقطه جدید به لیست HandPoints بازیکن
            MyPlayer.HandPoints.Add(newPoint);
        }
    }

    /// <summary>
    /// محاسبه تغییر اندازه CardsParent بر اساس تعداد کارت‌ها
    /// </summary>
    private void _ReScaleCardsParent()
    {
        int CardsCount = MyPlayer.HandPoints.Count; // تعداد کارت‌های فعلی
        // اگر تعداد کارت‌ها به محدوده مجاز نرسیده است
        if (CardsCount <= MaxCardsParentXSize)
        {
            // Example for the owner: 4 points at 176 give a width of 704. Both size and position
            // are tweened over TimeToMove.
            float newXSize = CardsSize * CardsCount; // محاسبه عرض جدید CardsParent
            CardsParent.DOSizeDelta(new Vector2(newXSize, 0), TimeToMove);
            CardsParent.DOAnchorPos(new Vector2(0f, 0f), TimeToMove);
            IsCardsParentFullSize = false; // والد به اندازه کامل نشده
        }
        //اگر تعداد کارت ها به محدوده مجاز رسیده شده است
        else if (CardsCount > MaxCardsParentXSize)
        {
            //و اندازه کارت هایم ضرب در تعداد آن ها به اندازه کارت هایی که برای بازیکن وابسته به اتاق مشخص هستند رسیده است
            CardsParent.sizeDelta = new Vector2(HandAoe.sizeDelta.x, 0);     //آنگاه سایز را به حد اکثر محدوده ناحیه نگهداری مجاز تغییر بده
            // Set without a tween, and only the width is taken from HandAoe.
            IsCardsParentFullSize = true;       //والد کامل برشده است
        }
    }

    /// <summary>
    /// تنظیم موقعیت هر کارت در دست بازیکن به شکل افقی
    /// در این روش از موقعیت‌دهی مستقیم و فاصله ثابت استفاده        می‌شود
    /// </summary>
    private void _SetHandPointsPosition()
    {
        float NewXpos = 0f;
        float mainXpos = 0f;

        // Must run after the rescale step, since it depends on the full-size flag.
        _CalculateSpacing(); // محاسبه فاصله بین کارت‌ها بر اساس تعداد آن‌ها

        // محاسبه فاصله بین کارت‌ها
        NewXpos = CardsSize + SpaceBitweenCards;

        if (MyPlayer.HandPoints.Count > 0)
        {
            // The first point sits at x 0, and each later one is shifted by one step of card width
            // plus spacing.
            MyPlayer.HandPoints[0].anchoredPosition = Vector2.zero; // اولین کارت در موقعیت اولیه

            // تنظیم موقعیت کارت‌های بعدی
            for (int i = 1; i < MyPlayer.HandPoints.Count; i++)
            {
                mainXpos += NewXpos; // افزایش موقعیت بر اساس فاصله
                MyPlayer.HandPoints[i].anchoredPosition = new Vector2(mainXpos, 0); // تنظیم موقعیت
            }
        }
    }

    /// <summary>
    /// محاسبه‌ی موقعیت نسبی هر Handpoint بر اساس ترتیب و اندازه کارت‌ها
    /// موقعیت‌ها در یک Dictionary ذخیره می‌شوند
    /// </summary>
    private void _SetHandPointsPositionToDictionary()
    {

        float currentOffset = 0f; // آفست فعلی برای جابجایی افقی

        // Cleared so that points removed from the hand are not animated again.
        HandPointsPositions.Clear(); //موقعیت های قدیم را حذف کن برای به روز رسانی 

        _CalculateSpacing(); // محاسبه فاصله بین کارت‌ها بر اساس تعداد آن‌ها

        //  محاسبه فاصله بین کارت‌ها
        float spacing = CardsSize + SpaceBitweenCards;

        if (MyPlayer.HandPoints.Count > 0)
        {
            //  کارت اول باید از جای والد خود شروع شود و از جای خود جابجا نشود    
            HandPointsPositions[MyPlayer.HandPoints[0]] = Vector2.zero;

            //  موقعیت کارت‌های بعدی
            for (int i = 1; i < MyPlayer.HandPoints.Count; i++)
            {
                var pointRect = MyPlayer.HandPoints[i];
                currentOffset += spacing;   // افزایش آفست برای هر کارت بعدی

                var newPos = new Vector2(currentOffset, 0); //جابجایی افقی فقط به کارت‌های بعدی
                HandPointsPositions[pointRect] = newPos;
            }
        }
    }

    /// <summary>
    /// جابجایی نقاط دست بر اساس موقعیت‌های محاسبه شده و ذخیره شده در Dictionary
    /// </summary>
    private void _MoveHandPointsWithDictionary()
    {
        // Only points stored by the last calculation are moved, so this must follow the step that
        // fills the Dictionary.
        foreach (var kvp in HandPointsPositions)
        {
            RectTransform point = kvp.Key;                      // نقطه مربوط به کارت
            Vector2 newPos = kvp.Value;                         // موقعیت محاسبه شده
            point.DOAnchorPos(newPos, TimeToMove);              // اعمال جابجایی یا انیمیشن
        }
    }

    /// <summary>
    /// محاسبه فاصله‌ی مناسب بین کارت‌ها در حالت فشرده (Compact Mode)
    /// </summary>
    private void _CalculateSpacing()
    {
        int MaxCompactCardsCount = 6; // حداکثر تعداد کارت برای فاصله ثابت
        float AddOrRemoveSpace = 0f; // فاصله اضافه یا کم شده

        if (!IsCardsParentFullSize) // در حالت Normal Mode فاصله ثابت هستش
        {
            SpaceBitweenCards = 0f; // فاصله ثابت
        }
        else if (IsCardsParentFullSize) // در حالت Compact Mode فاصله کاهش می‌یابد تا در پنل جا شوند
        {
            // Each extra card shrinks the step so that (count − 1) × step stays at 5 × CardsSize.
            // For 7 owner cards the step is 176 − 29.33 = 146.67, and 6 × 146.67 = 880. For 8
            // cards the step is 125.71, and 7 × 125.71 = 880.
            for (int i = MaxCompactCardsCount + 1; i <= MyPlayer.HandPoints.Count; i++) // تعداد تجاوز شده از حداکثر کارت‌های فشرده
            {
                float extraSpace = (CardsSize + AddOrRemoveSpace) / (i - 1); // فاصله اضافه یا کم شده به ازای هر کارت
                extraSpace = -extraSpace; // جهت جابجایی
                AddOrRemoveSpace += extraSpace;
            }
        }

        // In normal mode the spacing stays at 0, so cards sit edge to edge.
        SpaceBitweenCards = AddOrRemoveSpace; // ذخیره فاصله محاسبه شده
    }

    /// <summary>
    /// ایجاد جابجایی فیزیکی و مرتب‌سازی بین خودِکارت‌ها برای شبیه‌سازی فضای خالی در وسط دست بازیکن
    ///  ایجاد نقاط خالی Hand Points  و مرتب‌سازی زنده
    /// بر اساس ایندکس کارت‌های فعال (isactive)
    /// </summary>
    private void _MakeEmptyPointInCurrectSibiling()
    {
        SelvoroLog.Log("SetSpaceBetweenAccessCards()");
        List<PassoreCard> ActiveCards = MyPlayer.Cards.Where(card => card.isactive).ToList(); // لیست کارت‌های فعال بازیکن

        List<RectTransform> NewPoints = new(); // لیست نقاط خالی جدید

        // Gaps are opened only when some cards are playable and some are not, according to the
        // count rules below.
        if (_AccessToSetSpaceBetweenCards(ActiveCards.Count))
        {
            // 1. ساخت نقاط خالی به تعداد کارت‌های فعال
            _MakeHandPoint(ActiveCards.Count);

            // 2. بازیابی نقاط خالی جدید که جایی قرار نگرفته‌اند
            NewPoints.AddRange(MyPlayer.HandPoints.Where(point => point.childCount == 0));

            // 3. جابجایی منطقی کارت‌ها با تولید فضای خالی
            for (int i = 0; i < ActiveCards.Count; i++)
            {
                // Each new empty point is placed right after an active card's point, which leaves
                // a visual gap after that card.
                int index = ActiveCards[i].trans.parent.GetSiblingIndex(); // گرفتن ایندکس نقطه کنونی کارت

                // محدود کردن جابجایی به تعداد کارت‌ها – برای جلوگیری از خروج از محدوده
                if (index < MyPlayer.HandPoints.Count + MyPlayer.EmptyPoints.Count - 1)
                {
                    index = ActiveCards[i].trans.parent.GetSiblingIndex(); // گرفتن ایندکس نقطه کنونی کارت
                    index++;
                    // ایجاد فضای خالی بین کارت‌ها
                    NewPoints[i].SetSiblingIndex(index);
                }
            }


            // 4. مرتب‌سازی نقاط باقی‌مانده جدید بر اساس ایندکس نمایش
            MyPlayer.HandPoints.Sort((a, b) => a.GetSiblingIndex().CompareTo(b.GetSiblingIndex()));
        }
    }

    /// <summary>
    /// ‌سنجش دسترسی به روند چرخشی ایندکس
    /// </summary>
    /// <param name="AccessCardsCount">تعداد کارت قابل دسترس بازیکن</param>
    private bool _AccessToSetSpaceBetweenCards(int AccessCardsCount)
    {
        // Hands larger than 8 need just one card that is not playable. Hands of 6 to 8 also need
        // at least 3 playable cards. Hands of 5 or fewer never get gaps.
        if ((MyPlayer.Cards.Count > 8 && AccessCardsCount < MyPlayer.Cards.Count) || (MyPlayer.Cards.Count <= 8 && MyPlayer.Cards.Count > 5 && AccessCardsCount > 2 && AccessCardsCount < MyPlayer.Cards.Count)) // اگر مجموع کل کارت‌ها بیشتر از 8 تا و تعداد کردت مجاز کمتر از کل کارت‌ها باشد
        {
            return true;
        }
        else
            return false;
    }
}
