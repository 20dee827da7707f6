using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Date chooser in the Persian (Shamsi) calendar with year, month and day dropdowns. It gives a date
/// only once one was set or picked.
/// </summary>
public class PersianDatePicker : MonoBehaviour
{
    [SerializeField] private Dropdown yearDropdown;
    [SerializeField] private Dropdown monthDropdown;
    [SerializeField] private Dropdown dayDropdown;
    [SerializeField] private int firstYear = 1300;

    private readonly PersianCalendar calendar = new PersianCalendar();
    private bool hasDate;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (yearDropdown.options.Count > 0)
            return;
        Fill(yearDropdown, firstYear, calendar.GetYear(DateTime.Now));
        Fill(monthDropdown, 1, 12);
        Fill(dayDropdown, 1, 31);
        yearDropdown.onValueChanged.AddListener(_ => hasDate = true);
        monthDropdown.onValueChanged.AddListener(_ => hasDate = true);
        dayDropdown.onValueChanged.AddListener(_ => hasDate = true);
    }

    private static void Fill(Dropdown dropdown, int from, int to)
    {
        dropdown.ClearOptions();
        for (int i = from; i <= to; i++)
            dropdown.options.Add(new Dropdown.OptionData(i.ToString()));
        dropdown.RefreshShownValue();
    }

    public void SetDate(DateTime date)
    {
        Init();
        yearDropdown.SetValueWithoutNotify(calendar.GetYear(date) - firstYear);
        monthDropdown.SetValueWithoutNotify(calendar.GetMonth(date) - 1);
        dayDropdown.SetValueWithoutNotify(calendar.GetDayOfMonth(date) - 1);
        hasDate = true;
    }

    /// <summary>
    /// A day past the end of the chosen month (30 or 31 Esfand) becomes its last day.
    /// </summary>
    public DateTime? GetSelectedDateAsGregorian()
    {
        if (!hasDate)
            return null;
        int year = firstYear + yearDropdown.value;
        int month = monthDropdown.value + 1;
        int day = Math.Min(dayDropdown.value + 1, calendar.GetDaysInMonth(year, month));
        return calendar.ToDateTime(year, month, day, 0, 0, 0, 0);
    }
}
