using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// کلاس پایه برای تمام پنل‌های سیستم UI.
/// این کلاس مشترکات رفتار باز و بسته شدن پنل‌ها را کنترل می‌کند
/// و برای دسترسی سیستم UIManager به پنل‌ها استفاده می‌شود.
/// </summary>
public abstract class PanelBase : MonoBehaviour
{
    /// <summary>مرجع به سیستم مدیریت پنل‌های UI</summary>
    public UiManager uiManager;
    /// <summary>
    /// Base classes never assign gamesManager or localization, so Translate depends on a subclass
    /// setting localization first.
    /// </summary>
    protected GamesManager gamesManager;
    protected SelvoroLocalization localization;

    /// <summary>مقداردهی اولیه پنل</summary>
    public virtual void InitPanel(UiManager uiManager) 
    { 
        this.uiManager = uiManager;
    }

    [Header("--------------------------------->  Base Panel Setting")]
    public PanelType typePanel;
    public string PanelTitle;
    public bool ShowMenu;
    public Button BtnGoBack;
    public Button BtnMenu;

    /// <summary>دکمه برگشت که در همه‌ی پنل‌ها مشترک ا ست</summary>
    public virtual void BackButtonClick()
    {
        uiManager.GoBack();
    }

    /// <summary>
    /// Hardware back is off unless a subclass overrides this to return true.
    /// </summary>
    protected virtual bool AllowHardwareBack => false;

    /// <summary>
    /// آیا پنل اجازه پردازش دکمه سخت‌افزاری برگشت را دارد؟
    /// </summary>
    public bool SupportsHardwareBack => AllowHardwareBack;

    /// <summary>
    /// پردازش دکمه سخت‌افزاری برگشت در صورت پشتیبانی پنل.
    /// </summary>
    /// <returns>در صورت پردازش شدن true، در غیر این صورت false.</returns>
    public virtual bool TryHandleHardwareBack()
    {
        if (!AllowHardwareBack)
            return false;

        // A panel that is hidden or disabled declines the press, so another panel can handle it.
        if (!isActiveAndEnabled || !gameObject.activeInHierarchy)
            return false;

        BackButtonClick();
        return true;
    }

    /// <summary>
    /// Throws if localization was never assigned.
    /// </summary>
    public string Translate(string tabelName, string entityText)
    {
        return localization.TranslateText(tabelName, entityText);
    }

    [Space(10)]
    public State state = State.config;

}
