using UnityEngine;
using UnityEngine.UI;

public class SpadesCard : MonoBehaviour
{
    public RectTransform trans;// موقعیت کارت نسبت به موقعیت بازیکنی که کارت مالک آن است و اشغال کننده آن می باشد.
    public Image FrontCard, BackCard,blockedcard;
    public CardMode mode;//بیانگر گونه کارت اعم از خوشه و اسپیدر
    public int Score; //امتیاز هر کارت در ابتدا به فراخوانی باز می گردد
    public int Cardvalue;//مقدار هر کارت و ارزش نسبت به کارت های دیگر
    public int CardScore;
    public bool ishokme;//check که آیا کارت حدس خورده است
    public bool isactive; //بررسی اینکه آیا کارت انتخاب شدنی است
    [Header("CardScriptGames")]
    public SpadesPlayers Myplayer;//بازیکن مالک کارت

    //مربوط به هنگامی که بازیکن مالک کارت برای پایان دور میز تصمیم به انتخاب کارت گرفته باشد
    public void OnClick()
    {
        // A card can be played only by a player who has not played yet and is not in an excess
        // state, and only if the card is marked playable.
        if (!Myplayer.isused && isactive && !Myplayer.isexcess)
        {
            if (SpadesManager._head.gamehokme == CardMode.none)
            {
                // The first card played while no trump is set makes its suit the trump.
                SpadesManager._head.NormalHokm( (int)mode);
            }//if (SpadesManager._head.gamehokme == CardMode.none)
            if (Myplayer.table.TableMode == CardMode.none)//اگر میز دور جدیدی را اغاز کرده باشد
            {
                Myplayer.table.TableMode = mode;//گونه میز را به گونه کارت تغعر میدهد
            }//if (Myplayer.table.TableMode==CardMode.none)
            FrontCard.enabled = true;//رو شدن تصویر جلوی کارت
            this.transform.SetParent(Myplayer.TablePlace.transform);    //کارت را به عنوان مالک کارت قرار میدهد
            trans.anchoredPosition = Vector2.zero;     //موقعیت کارت را در مرکز میز قرار میدهد
            Myplayer.table.Cards.Add(this);     // کارت جاری در میز کارت ها قرار میدهد
            Myplayer.ResetCardsActivity();  //جلوگیری از رو شدن کارت های دیگر بازیکن
            Myplayer.Cards.Remove(this);        //کارت جاری را از لیست کارت های بازیکن جاری حذف میکند
            Myplayer.SortingCards();        //به روز رسانی لیست کارت های بازیکن
            Myplayer.UnBlocked();           //آنبلاکه کردن کارت های دیگر
            // The fourth card closes the trick and picks the winner; earlier cards pass play to
            // the next player.
            if (Myplayer.table.Cards.Count == 4)
            {
                Myplayer.table.DastScore += CardScore;
                StartCoroutine(Myplayer.table.setwinner());
            }
            else if (Myplayer.table.Cards.Count < 4)
            {

                SpadesManager._head.MovePlayerNext();
                Myplayer.table.DastScore += CardScore;

            }
            Tafraghe();
        }//if (!Myplayer.isused&&isactive&&!Myplayer.isexcess)
    }//public void OnClick()

    //این متد مربوط به کارت هایی است که اشتباه رو شده اند و از مجموع امتیاز کارت آن کم می شود تا به صفر تبدیل شود
    public void Tafraghe()
    {
        // اگر شکل میز با شکل کارتی که بازیکن انتخاب کرده تطبیق نداشته باشد و نه حکم باشد
        if (Myplayer.table.TableMode != mode && !ishokme)
        {

            Score = 0;//کارت جاری از محاسبه و ارزش افتاد
        }

    }//public void Tafraghe()

    public void Move()
    {
        // Moves at most 4 units per frame towards the player's table spot, so it has to be called
        // every frame.
        trans.position = Vector3.MoveTowards(trans.position, Myplayer.TablePlace.transform.position, 4 * Time.deltaTime);
    }//public void Move()

    /// <summary>
    /// The suit values 0 to 3 are the ones passed to NormalHokm; none = -1 marks an unset trump or
    /// an unset table suit.
    /// </summary>
    public enum CardMode : int { Pik, Khesht, Ghishniz, Del, none = -1, joker = 4 }
}
