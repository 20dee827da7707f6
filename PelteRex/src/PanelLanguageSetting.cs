/*
 * Lets the user pick the app language from the locales that Unity Localization offers. On enable
 * it fetches the current user from the server and replaces the shared user data only when a user
 * comes back. Start waits for localization to initialize, fills the dropdown with one option per
 * available locale and preselects the active one. Picking an option then switches the selected
 * locale and asks the UI manager to show this language panel again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;
using Newtonsoft.Json;

public class PanelLanguageSetting : PanelBase
{
    [Header("------------->  Panel Language Setting")]
    [SerializeField]
    Dropdown dropdownLanguage;
    [SerializeField]
    Dropdown dropdownTimeZone;

    /// <summary>
    /// Keeps the option index chosen in the dropdown; it stays -1 until the user makes a choice.
    /// </summary>
    [HideInInspector]
    public int indexSelectedLanguage=-1;
    private CultureInfo[] cultures;

    public Button BtnSaveSetting;

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }


    private async void OnEnable()
    {
        User userdata = await SelvoroManager.Instance.userApi.GetUserById(SelvoroManager.Instance.userData.user.Id);
        if (userdata != null)
        {
            SelvoroManager.Instance.userData.user = userdata;
        }
    }
    IEnumerator Start()
    {
        BtnSaveSetting.onClick.AddListener(SaveDate);
        cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);

        dropdownLanguage.options.Clear();
        // The available and selected locales are read only after this operation completes, so the
        // coroutine yields on it first.
        yield return LocalizationSettings.InitializationOperation;
        List<Dropdown.OptionData> optionDatas = new List<Dropdown.OptionData>();
        int index = 0;
        for (int i = 0; i < LocalizationSettings.AvailableLocales.Locales.Count; ++i)
        {
            var locale = LocalizationSettings.AvailableLocales.Locales[i];
            if (LocalizationSettings.SelectedLocale == locale)
            {
                index = i;
            }
            optionDatas.Add(new Dropdown.OptionData(locale.name));
        }
        dropdownLanguage.options = optionDatas;
        // The value is set before the listener is added, so preselecting the active locale does
        // not run LocaleSelected; with three locales and the second one active, index is 1.
        dropdownLanguage.value = index;
        dropdownLanguage.onValueChanged.AddListener(LocaleSelected);

    }
    void LocaleSelected(int index)
    {

        AnalyticsManager.LogEvent("SocialNetwork:PanelSetting:PanelSetting_TimeAndLanguage:DropDownLanguage");
        LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.Locales[index];
        indexSelectedLanguage = index;
        PanelType panelType = PanelType.Panel_LanguageSetting;
        uiManager.ShowPanel(panelType, true, 1);
    }
    public void SaveDate()
    {
    }
}
