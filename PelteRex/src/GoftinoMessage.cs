/*
 * Displays a single chat message in the chat list. Setdata stores the message and writes its date
 * as a zero-padded Persian-calendar date with a clock time, and fills in the text. It mirrors the
 * layout for operator messages, then sets the profile visuals and the seen marker. OnEnable
 * re-checks the profile image against the chat cell's user id once data has been set.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using UIKit.Samples;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GoftinoMessage : MonoBehaviour
{
    public ChatCell chatCell;
    public GMessage messagedata;
    public RectTransform trans;
    public GameObject ProfileParent;
    public ProfileImage ProfileImage;
    public VerticalLayoutGroup verticalLayoutGroup;
    public Sprite GoftinoResponse;
    public Image OperatorProfile;
    public Image background;
    public Image OperatorSeen;
    public Text text;
    public Text datetime;
    /// <summary>
    /// Runs only after Setdata has stored a message. A cell whose user id is 0 hides the user's
    /// profile image; any other id shows it and loads the logged-in user's picture.
    /// </summary>
    public void OnEnable()
    {
        if (messagedata != null)
        {
            if (chatCell.userId == 0)
            {
                ProfileImage.gameObject.SetActive(false);
            }
            else
            {
                ProfileImage.gameObject.SetActive(true);
                ProfileImage.SetImageByUser(SelvoroManager.Instance.userData.user);

            }
        }
    }
    /// <summary>
    /// A missing date falls back to the current UTC time. The date line takes year, month and day
    /// from the Persian conversion and the time from the DateTime itself, for example "1403/01/05
    /// 09:07:03".
    /// </summary>
    public void Setdata(GMessage Messagedata, bool Profile_Activity = false)
    {
        messagedata = Messagedata;
        DateTime ShamsiDT;
        if (Messagedata.date != null)
        {
            ShamsiDT = DateTime.Parse(Messagedata.date);
        }
        else
        {
            ShamsiDT = System.DateTime.UtcNow;
        }

        SelvoroLog.Log(ShamsiDT);
        List<int> datelist = ConvertDateTimeTo_Shamsi(ShamsiDT);
        datetime.text = string.Format("{0:D4}/{1:D2}/{2:D2}  {3:D2}:{4:D2}:{5:D2}", datelist[0], datelist[1], datelist[2], ShamsiDT.Hour, ShamsiDT.Minute, ShamsiDT.Second);
        text.text = messagedata.content;
        // Only operator messages change the layout. They align to the upper left, use the reply
        // sprite, and set an x scale of -1 on both the cell and its background.
        if (messagedata.sender.from == "operator")
        {
            verticalLayoutGroup.childAlignment = TextAnchor.UpperLeft;
            text.alignment = TextAnchor.UpperLeft;
            background.sprite = GoftinoResponse;
            this.trans.localScale = new Vector3(-1f, 1f, 1f);
            background.GetComponent<RectTransform>().localScale = new Vector3(-1f, 1f, 1f);
        }
        ProfileActivity(Profile_Activity);
        OperatorSeen.enabled = Messagedata.is_seen;
    }
    /// <summary>
    /// Unlike the manager's version, this returns only the Persian year, month and day; callers
    /// take the time from the DateTime.
    /// </summary>
    public List<int> ConvertDateTimeTo_Shamsi(DateTime miladiDate)
    {
        PersianCalendar persianCalendar = new PersianCalendar();
        int persianYear = persianCalendar.GetYear(miladiDate);
        int persianMonth = persianCalendar.GetMonth(miladiDate);
        int persianDay = persianCalendar.GetDayOfMonth(miladiDate);
        SelvoroLog.Log($"{persianYear}/{persianMonth}/{persianDay}");
        List<int> datelist = new List<int>();
        datelist.Add(persianYear);
        datelist.Add(persianMonth);
        datelist.Add(persianDay);
        return datelist;
    }
    /// <summary>
    /// When false, the whole profile area is hidden. When true, operator messages show the operator
    /// icon and user messages show the logged-in user's picture.
    /// </summary>
    public void ProfileActivity(bool Profile_Activity)
    {
        if (Profile_Activity)
        {
            if (messagedata.sender.from == "operator")
            {
                OperatorProfile.enabled = true;
                ProfileImage.gameObject.SetActive(false);
            }
            else
            {
                OperatorProfile.enabled = false;
                ProfileImage.SetImageByUser(SelvoroManager.Instance.userData.user);
                ProfileImage.gameObject.SetActive(true);
            }
        }
        else
        {
            ProfileParent.SetActive(false);
        }

    }
    public void GetDateTime()
    {
    }


}
