using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens a support ticket: loads the ticket categories into the dropdown each time it is shown,
/// then sends the subject, text and chosen category. On success the fields are cleared and the
/// ticket list is shown; an empty subject or text sends nothing.
/// </summary>
public class PanelCreateTicket : PanelBase
{
    [Header("------------->  Panel CreateTicket Setting")]
    public InputField txtSubject;
    public InputField txtMessage;
    public Dropdown dropdownCategory;
    public Button BtnSend;

    private List<TicketCategoryGroup> categories = new List<TicketCategoryGroup>();

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
        typePanel = PanelType.PanelCreateTicket;
    }

    private void Start()
    {
        BtnSend.onClick.AddListener(SendTicket);
    }

    private async void OnEnable()
    {
        List<TicketCategoryGroup> list = await SelvoroManager.Instance.ticketMessageApi.GetAllTicketCategory();
        if (this == null || list == null) return;
        categories = list;
        dropdownCategory.ClearOptions();
        foreach (TicketCategoryGroup category in categories)
            dropdownCategory.options.Add(new Dropdown.OptionData(category.departement));
        dropdownCategory.RefreshShownValue();
    }

    public async void SendTicket()
    {
        string subject = txtSubject.text.Trim(), text = txtMessage.text.Trim();
        if (subject == "" || text == "") return;
        var ticket = new MessageTicket
        {
            Subject = subject,
            Text = text,
            RegisterDate = System.DateTime.UtcNow,
            CategoryId = categories.Count > dropdownCategory.value ? (byte)categories[dropdownCategory.value].id : (byte)0,
        };
        BtnSend.interactable = false;
        bool sent = await SelvoroManager.Instance.ticketMessageApi.CreateNewTicket(ticket);
        if (this == null) return;
        BtnSend.interactable = true;
        if (!sent)
        {
            PopupManager.Instance.ShowErrorToast("ارسال تیکت ناموفق بود.", 3);
            return;
        }
        txtSubject.text = "";
        txtMessage.text = "";
        uiManager.ShowPanel(PanelType.PanelListTicket, true);
    }
}
