/*
 * Switches and lists the Unity Localization locales and looks up localized strings. SetLanguage
 * and its static twin SetDefaultLanguage select a locale by index and record that index, or -1, in
 * SelvoroManager.Instance.SelectedLanguageByUser. Translate and TranslateText return a string only
 * when the lookup has already finished. SetLocalizations fills a dropdown with the locale names
 * and selects the active one.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class SelvoroLocalization
{
    public void SetLanguage(int index)
    {
        if (LocalizationSettings.AvailableLocales.Locales.Count > 0)
        {
            // On a valid index the locale becomes active and the index is stored; a null entry at
            // that index stores -1 instead. With no locales, nothing changes.
            if (LocalizationSettings.AvailableLocales.Locales[index] != null)
            {
                LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[index];

                SelvoroManager.Instance.SelectedLanguageByUser = index;
            }
            else
            {
                SelvoroManager.Instance.SelectedLanguageByUser = -1;
            }
        }
    }

    public static string Translate(string tabelName, string entityText)
    {
        // The lookup is not awaited. If it has not completed by the time IsDone is checked, the
        // caller gets an empty string rather than the text.
        var operation = LocalizationSettings.StringDatabase.GetLocalizedStringAsync(tabelName, entityText);

        if (operation.IsDone)
        {
            return operation.Result;
        }
        else
        {
            return string.Empty;
        }

    }
    /// <summary>
    /// Same lookup as Translate, callable through an instance.
    /// </summary>
    public string TranslateText(string tabelName, string entityText)
    {
        var operation = LocalizationSettings.StringDatabase.GetLocalizedStringAsync(tabelName, entityText);

        if (operation.IsDone)
        {
            return operation.Result;
        }
        else
        {
            return string.Empty;
            
        }

    }
    /// <summary>
    /// Same logic as SetLanguage, usable without an instance.
    /// </summary>
    public static void SetDefaultLanguage(int index)
    {
        if (LocalizationSettings.AvailableLocales.Locales.Count > 0)
        {
            if (LocalizationSettings.AvailableLocales.Locales[index] != null)
            {
                LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[index];

                SelvoroManager.Instance.SelectedLanguageByUser = index;
            }
            else
            {
                SelvoroManager.Instance.SelectedLanguageByUser = -1;
            }
        }
    }
    /// <summary>
    /// Rebuilds the options in locale order, so option i maps to locale index i as SetLanguage
    /// expects. If the selected locale is not in the list, the dropdown falls back to option 0.
    /// </summary>
    public void SetLocalizations(Dropdown dropdown)
    {
        dropdown.options.Clear();
        int selectedIndex = 0;
        for (int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; i++)
        {
            Locale locale = LocalizationSettings.AvailableLocales.Locales[i];
            if (LocalizationSettings.SelectedLocale == (Locale)locale)
            {
                selectedIndex = i;
            }
            Dropdown.OptionData option = new Dropdown.OptionData(locale.name);
            dropdown.options.Add(option);
        }
        dropdown.value = selectedIndex;
    }
}
