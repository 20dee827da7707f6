/*
 * Builds three scrolling pickers of year, month and day labels and turns the labels the user
 * centres into the user's birth date. FillDateTimes creates one label for each value from each
 * Minimom bound to its Maximom bound. The FindSelected methods map a picker's horizontal offset to
 * a list index, then enlarge and recolour that label while restoring the previous one. Done writes
 * the three highlighted values into BirthDate one part at a time through the edit panel's
 * conversion methods. The temp fields hold each picker's highlighted label and are shared by both
 * steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using System;

public class UserProfileEditAllBirthData : MonoBehaviour
{

    public Button done;
    public UserProfileEditPanel userprofileeditpanel;
    [Space(50)]
    public RectTransform Year;
    public RectTransform Month;
    public RectTransform Day;
    RectTransform yeartemp;
    RectTransform monthtemp;
    RectTransform daytemp;
    /// <summary>
    /// Index k holds the label for value Minimom + k of its picker, in creation order.
    /// </summary>
    public List<RectTransform> Year_rtc = new List<RectTransform>();
    public List<RectTransform> Month_rtc = new List<RectTransform>();
    public List<RectTransform> Day_rtc = new List<RectTransform>();
    public Color backcolor = new Color(255, 255, 255,157);

    [Space(20)]
    public GameObject PrefabDataTime;

    [Space(20)]
    public int Minimom_Year;
    public int Maximom_Year;
    [Space(20)]
    public int Minimom_Month;
    public int Maximom_Month;
    [Space(20)]
    public int Minimom_Day;
    public int Maximom_Day;

    void Start()
    {
        FillDateTimes();

        done.onClick.AddListener(Done);
    }

    private void FillDateTimes()
    {

        for (var i = Minimom_Year; i <= Maximom_Year; i++)
        {
            var cy = Instantiate(PrefabDataTime).GetComponent<RectTransform>();
            cy.SetParent(Year);
            cy.localScale = new Vector3(1, 1, 1);
            Year_rtc.Add(cy);

            cy.GetComponentInChildren<Text>().text = i.ToString();
        }

        for (var i = Minimom_Month; i <= Maximom_Month; i++)
        {
            var cy = Instantiate(PrefabDataTime).GetComponent<RectTransform>();
            cy.SetParent(Month);
            cy.localScale = new Vector3(1, 1, 1);
            Month_rtc.Add(cy);

            cy.GetComponentInChildren<Text>().text = i.ToString();
        }

        for (var i = Minimom_Day; i <= Maximom_Day; i++)
        {
            var cy = Instantiate(PrefabDataTime).GetComponent<RectTransform>();
            cy.SetParent(Day);
            cy.localScale = new Vector3(1, 1, 1);
            Day_rtc.Add(cy);

            cy.GetComponentInChildren<Text>().text = i.ToString();
        }

        // Starting highlights are the first month, the first day and the year at index 70, which
        // needs at least 71 year labels.
        yeartemp = Year_rtc[70];
        daytemp = Day_rtc[0];
        monthtemp = Month_rtc[0];
    }
    public void FindSelectedTime()
    {
        float propnt = 9900;
        float clcnt = (Year.offsetMax.x - 25);
        clcnt = Mathf.Round(clcnt);
        // Index = (9900 - round(offsetMax.x - 25)) / 100 with integer division, one slot per 100
        // units. For example, offsetMax.x 2525 gives 2500, then 7400 / 100 = 74, the label for
        // Minimom_Year + 74. The result must fall inside Year_rtc.
        int valueYear = ((int)(propnt - clcnt)) / 100;
        // A label above scale 1 is already highlighted, so repeated calls at the same position
        // change nothing.
        if (Year_rtc[valueYear].localScale.x <= 1)
        {
            SelvoroLog.Log(valueYear);
            yeartemp.GetComponentInChildren<Text>().color = backcolor;
            yeartemp.localScale = Vector3.one;


            yeartemp = Year_rtc[valueYear];
            yeartemp.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            yeartemp.GetComponentInChildren<Text>().color = new Color(255, 255, 255, 255);

        }

    }

    public void FindSelectedTimeMonth()
    {
        float dow = 1100;
        float clcnt = (Month.offsetMax.x - 25);
        clcnt = Mathf.Round(clcnt);
        // Uses the same mapping with base 1100: offsetMax.x 525 gives 1100 - 500 = 600, which is
        // index 6.
        int valueMonth = ((int)(dow - clcnt)) / 100;

        if (Month_rtc[valueMonth].localScale.x <= 1)
        {
            SelvoroLog.Log(valueMonth);
            monthtemp.GetComponentInChildren<Text>().color = backcolor;
            monthtemp.localScale = Vector3.one;


            monthtemp = Month_rtc[valueMonth];
            monthtemp.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            monthtemp.GetComponentInChildren<Text>().color = new Color(255, 255, 255, 255);

        }
    }
    public void FindSelectedTimeDay()
    {
        float propnt = 3000.00f;
        float clcnt = (Day.offsetMax.x - 25);
        clcnt = Mathf.Round(clcnt);
        // Uses the same mapping with base 3000: offsetMax.x 1525 gives 3000 - 1500 = 1500, which
        // is index 15.
        int valueMonth = ((int)(propnt - clcnt)) / 100;
        if (Day_rtc[valueMonth].localScale.x <= 1)
        {
            SelvoroLog.Log(valueMonth);
            daytemp.GetComponentInChildren<Text>().color = backcolor;
            daytemp.localScale = Vector3.one;


            daytemp = Day_rtc[valueMonth];
            daytemp.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            daytemp.GetComponentInChildren<Text>().color = new Color(255, 255, 255, 255);

        }
    }

    public void Done()
    {
        // All three setters read BirthDate.Value, so a missing date gets a default first.
        if (SelvoroManager.Instance.userData.user.BirthDate == null)
        {
            SelvoroManager.Instance.userData.user.BirthDate = new DateTime(2000, 10, 10);
        }
        // The order matters: each setter converts the date the previous one stored, swaps in its
        // own part and stores the result, so the three choices accumulate.
        YearSit();
        MonthSit();
        DaySit();
        gameObject.SetActive(false);
    }
    void YearSit()
    {
        int yar = int.Parse(yeartemp.GetComponentInChildren<Text>().text);
        // The converted list is read as year, month and day; the chosen year replaces element 0
        // and the other two are kept.
        List<int> date = userprofileeditpanel.ConvertDateTimeTo_Shamsi(SelvoroManager.Instance.userData.user.BirthDate.Value);
        DateTime birth = userprofileeditpanel.ConvertToMiladi(yar, date[1], date[2]);
        yar = birth.Year;
        if (yar < 1900)
        {
            yar = 1900;
        }
        else if (yar > DateTime.Now.Year - 1)
        {
            yar = DateTime.Now.Year - 1;
        }
        SelvoroManager.Instance.userData.user.BirthDate = birth;
    }
    void MonthSit()
    {
        int mon = int.Parse(monthtemp.GetComponentInChildren<Text>().text);
        List<int> date = userprofileeditpanel.ConvertDateTimeTo_Shamsi(SelvoroManager.Instance.userData.user.BirthDate.Value);
        // Keeps the year and day from the stored date and swaps in the chosen month.
        DateTime birth = userprofileeditpanel.ConvertToMiladi(date[0], mon, date[2]);

        mon = birth.Month;
        if (mon < 1)
        {
            mon = 1;
        }
        else if (mon > 12)
        {
            mon = 12;
        }
        SelvoroManager.Instance.userData.user.BirthDate = birth;
    }
    void DaySit()
    {
        int day = int.Parse(daytemp.GetComponentInChildren<Text>().text);
        List<int> date = userprofileeditpanel.ConvertDateTimeTo_Shamsi(SelvoroManager.Instance.userData.user.BirthDate.Value);
        // Keeps the year and month from the stored date and swaps in the chosen day.
        DateTime birth = userprofileeditpanel.ConvertToMiladi(date[0], date[1], day);

        day = birth.Day;
        if (day < 1)
        {
            day = 1;
        }
        else if (day > 30)
        {
            day = 30;
        }
        SelvoroManager.Instance.userData.user.BirthDate = birth;
    }
}
