/*
 * Lets the user change their username. On enable, the field is filled from the stored user, and
 * typing strips everything except ASCII letters and digits. The set button sends a clone carrying
 * the new name to the user API, and the stored username changes only if the API reports success.
 * On failure an error text appears and the panel stays open. Both set and cancel invoke
 * setButtonClickCallback, through which other panels continue their flow.
 */
using Cysharp.Threading.Tasks;
using RTLTMPro;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class UserProfileUpdateUsernamePanel : PanelBase
{
    [Space(20)]
    public RTLTextMeshPro ErrorText;
    public InputField usernameInputField;
    public Button setButton;
    public Button cancelButton;

    /// <summary>
    /// Invoked after every set attempt, successful or not, and on cancel.
    /// </summary>
    public Func<UniTaskVoid> setButtonClickCallback;

    // Start is called before the first frame update
    void Start()
    {
        setButton.onClick.AddListener(SetButtonClick);
        cancelButton.onClick.AddListener(CancelButtonClick);

        usernameInputField.onValueChanged.AddListener(UsernameInputFieldChanged);
    }

    private void OnEnable()
    {
        usernameInputField.text = SelvoroManager.Instance.userData.user.Username;
        ErrorText.enabled = false;
        AnalyticsManager.LogEvent("UserProfileUpdateUsername:Start");
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void UsernameInputFieldChanged(string value)
    {
        // Each match is one allowed character, and joining all matches drops everything else; for
        // example "ab_c 1!" becomes "abc1".
        string pattern = @"[A-Za-z0-9]";

        var match = Regex.Matches(value, pattern);
        // Assigning the text raises onValueChanged again, but the filtered string contains only
        // allowed characters, so that second pass leaves it as it is.
        usernameInputField.text = string.Concat(match);
    }

    public async void SetButtonClick()
    {
        // Edits go to a clone, so the live user keeps its old username if the update fails.
        User tempuser = (User)SelvoroManager.Instance.userData.user.Clone();
        tempuser.Id = SelvoroManager.Instance.userData.user.Id;
        tempuser.Username = usernameInputField.text;
        tempuser.Name = SelvoroManager.Instance.userData.user.Name;
        tempuser.Description = SelvoroManager.Instance.userData.user.Description;
        tempuser.BirthDate = SelvoroManager.Instance.userData.user.BirthDate;
        tempuser.Gender = SelvoroManager.Instance.userData.user.Gender;
        tempuser.Avatar = SelvoroManager.Instance.userData.user.Avatar;

        AnalyticsManager.LogEvent("UserProfileUpdateUsername:SetButtonClick");

        if (await SelvoroManager.Instance.userApi.UpdateUser(tempuser))
        {
            // Only the username is copied back; the other fields of the stored user are left
            // untouched.
            SelvoroManager.Instance.userData.user.Username = tempuser.Username;
            ErrorText.enabled = false;
            AnalyticsManager.LogEvent("UserProfileUpdateUsername:Done");
            gameObject.SetActive(false);
        }
        else
        {
            AnalyticsManager.LogEvent("UserProfileUpdateUsername:Fail");
            ErrorText.enabled = true;
        }
        // Runs after both outcomes; after a success the panel is already inactive.
        setButtonClickCallback?.Invoke();
    }

    public void CancelButtonClick()
    {
        AnalyticsManager.LogEvent("UserProfileUpdateUsername:CancelButton");
        AnalyticsManager.LogEvent("UserProfileUpdateUsername:End");

        setButtonClickCallback?.Invoke();
        gameObject.SetActive(false);
    }
}
