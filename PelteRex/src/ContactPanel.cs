/*
 * Shows a contact screen whose buttons either move to another UI panel or hand an external address
 * to the operating system through Application.OpenURL, with a sound played on each click. Start
 * registers every handler, so every button field must be assigned in the Inspector; an unassigned
 * one stops the registrations after it. Back and support both hide this panel and reach the main
 * menu through the SelvoroManager singleton's UiManager, not through the uiManager field inherited
 * from PanelBase.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContactPanel : PanelBase
{
    [Space(30)]
    public Button backButton;
    public Button supportButton;

    public Button phoneButton;
    public Button telegramButton;
    public Button eetaButton;
    public Button emailButton;
    public Button siteButton;
    public Button whatsappButton;
    public Button instagramButton;
    public Button aparatButton;
    public Button baleButton;
    public Button discordButton;
    public Button facebookButton;
    public Button gapButton;
    public Button linkedinButton;
    public Button rubikaButton;
    public Button tiktokButton;
    public Button twitterButton;
    public Button youtubeButton;


    /// <summary>
    /// Listeners are added here rather than in Awake, so clicks only reach these handlers after
    /// this panel's first Start.
    /// </summary>
    void Start()
    {
        backButton.onClick.AddListener(BackButtonClick);
        supportButton.onClick.AddListener(SupportButtonClick);
        phoneButton.onClick.AddListener(PhoneButtonClick);
        telegramButton.onClick.AddListener(TelegramButtonClick);
        eetaButton.onClick.AddListener(EitaButtonClick);
        emailButton.onClick.AddListener(EmailButtonClick);
        siteButton.onClick.AddListener(SiteButtonClick);
        whatsappButton.onClick.AddListener(WhatsappButtonClick);
        instagramButton.onClick.AddListener(InstagramButtonClick);
        aparatButton.onClick.AddListener(AparatButtonClick);
        baleButton.onClick.AddListener(BaleButtonClick);
        discordButton.onClick.AddListener(DiscordButtonClick);
        facebookButton.onClick.AddListener(FacebookButtonClick);
        gapButton.onClick.AddListener(GapButtonClick);
        linkedinButton.onClick.AddListener(LinkedinButtonClick);
        rubikaButton.onClick.AddListener(RubikaButtonClick);
        tiktokButton.onClick.AddListener(TiktokButtonClick);
        twitterButton.onClick.AddListener(TwitterButtonClick);
        youtubeButton.onClick.AddListener(YoutubeButtonClick);
    }

    void Update()
    {
        
    }

    /// <summary>
    /// Overrides the PanelBase default of false; with it, TryHandleHardwareBack calls
    /// BackButtonClick and reports the back key as handled while this panel is active and enabled.
    /// </summary>
    protected override bool AllowHardwareBack => true;

    public override void BackButtonClick()
    {
        // Deactivates itself directly instead of calling the base uiManager.GoBack, then shows the
        // main menu and plays the back sound.
        gameObject.SetActive(false);
        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelMainMenu20, false, -1);

        SoundManager.Instance.Play(SoundType.BackButton);
    }

    public void SupportButtonClick()
    {
        // Shows the main menu first and only then looks it up in PanelDictionary and switches its
        // supportButton on, so the menu opens with that control selected; the panel object must
        // carry a MainMenuPanel component or GetComponent returns null here.
        SelvoroManager.Instance.uiManager.ShowPanel(PanelType.PanelMainMenu20, true, 1);

        SelvoroManager.Instance.uiManager.PanelDictionary[PanelType.PanelMainMenu20].gameObject.GetComponent<MainMenuPanel>().supportButton.isOn = true;
        gameObject.SetActive(false);

        SoundManager.Instance.Play(SoundType.ButtonClick);

    }
    /// <summary>
    /// The link handlers below open an address with Application.OpenURL, which passes it to the
    /// platform's default handler, and then play the click sound.
    /// </summary>
    public void PhoneButtonClick()
    {
        // The tel scheme asks the platform to hand the number to its dialer rather than to a
        // browser.
        Application.OpenURL("tel://+10000000000");
        SoundManager.Instance.Play(SoundType.ButtonClick);

    }
    public void TelegramButtonClick()
    {
        Application.OpenURL("https://t.me/examplechannel");
        SoundManager.Instance.Play(SoundType.ButtonClick);

    }
    public void EitaButtonClick()
    {
        Application.OpenURL("https://eitaa.com/examplechannel");
        SoundManager.Instance.Play(SoundType.ButtonClick);

    }
    public void EmailButtonClick()
    {
        // Puts the user's id, username, phone number and email from SelvoroManager.userData into
        // the mail subject, with %20 standing for spaces because the whole string goes into a
        // mailto URL; the body is prefilled the same way.
        string subject = $"userid:{SelvoroManager.Instance.userData.user.Id}%20username:{SelvoroManager.Instance.userData.user.Username}%20phone:{SelvoroManager.Instance.userData.user.PhoneNumber}%20email|{SelvoroManager.Instance.userData.user.Email}";
        Application.OpenURL($"mailto:support@site.example?subject={subject}&body=Hi%20Team");
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void SiteButtonClick()
    {
        Application.OpenURL("https://site.example");
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void WhatsappButtonClick()
    {
        Application.OpenURL("https://chat.whatsapp.com/INVITE_CODE");
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void InstagramButtonClick()
    {
        Application.OpenURL("https://www.instagram.com/examplechannel");
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void AparatButtonClick()
    {
        Application.OpenURL("https://www.aparat.com/examplechannel");
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void BaleButtonClick()
    {
        Application.OpenURL("https://web.bale.ai/examplechannel");
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void DiscordButtonClick()
    {
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void FacebookButtonClick()
    {
        Application.OpenURL("https://www.facebook.com/examplechannel");
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void GapButtonClick()
    {
        Application.OpenURL("https://gap.im/examplechannel");
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void LinkedinButtonClick()
    {
        Application.OpenURL("https://www.linkedin.com/company/examplecompany");
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void RubikaButtonClick()
    {
        Application.OpenURL("https://rubika.ir/examplechannel");
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void TiktokButtonClick()
    {
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void TwitterButtonClick()
    {
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
    public void YoutubeButtonClick()
    {
        Application.OpenURL("https://www.youtube.com/@ExampleChannel");
        SoundManager.Instance.Play(SoundType.ButtonClick);
    }
}
