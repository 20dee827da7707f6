/*
 * Shows the current user's tickets as a list of cloned ticket rows and links to the
 * ticket-creation panel. Each time the panel is enabled it requests the user's tickets. A non-null
 * answer replaces the old rows with new ones sorted oldest first. A null answer sends the user to
 * the home page and opens the create-ticket panel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PanelTicketList : PanelBase
{
    [Header("------------->  Panel TicketList Setting")]
    public Transform parentTicket;
    public TicketPrefab ticketPrefab;

    [Space(30)]
    public Button BtnRefresh;
    public Button BtnTicketList;

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
        // Assigned after base.InitPanel, so this panel type is the one that remains even if the
        // base call sets its own.
        typePanel = PanelType.PanelListTicket;
    }

    // Start is called before the first frame update
    void Start()
    {
        this.BtnRefresh.onClick.AddListener((GetListTicket));
        this.BtnTicketList.onClick.AddListener(ShowCreateNewTicketPanel);
    }

    private void OnEnable()
    {
        // Runs on every enable, so reopening the panel always fetches the list again.
        GetListTicket();
    }

    /// <summary>
    /// GetListTicket
    /// </summary>
    public async void GetListTicket()
    {
        List<MessageTicket> listMessageTicket = await SelvoroManager.Instance.ticketMessageApi.GetAllTicketsBy(SelvoroManager.Instance.userData.user.Id);
        if (listMessageTicket != null)
        {
            // Only reached on a non-null list; an empty list still clears the old rows and builds
            // none.
            ClearParent(parentTicket);
            CreateChild(listMessageTicket);
        }
        else
        {
            uiManager.DefaultHomePage();
            ShowCreateNewTicketPanel();
        }
    }

    /// <summary>ClearParent.</summary>
    /// <param name="parentTicket"></param>
    private void ClearParent(Transform parentTicket)
    {
        // Destroy only takes effect at the end of the frame, so childCount stays fixed during the
        // loop and every child is visited.
        for (int i = 0; i < parentTicket.childCount; i++)
        {
            GameObject child = parentTicket.GetChild(i).gameObject;
            if (child != null) Destroy(child);
        }
    }

    private void CreateChild(List<MessageTicket> list)
    {
        // Ascending by RegisterDate: tickets registered on the 3rd, 1st and 2nd come out as 1st,
        // 2nd, 3rd.
        var sortedList = list.OrderBy(x => x.RegisterDate).ToList();
        for (int i = 0; i < sortedList.Count; i++)
        {
            // The shared template is filled first and cloned afterwards, so each copy is taken
            // from the template in the state just set for this ticket.
            ticketPrefab.messageTicket = sortedList[i];
            ticketPrefab.uiManager = uiManager;
            ticketPrefab.SetData(sortedList[i]);

            GameObject newObj = Instantiate(ticketPrefab.gameObject, parentTicket, false) as GameObject;
            newObj.transform.SetParent(parentTicket);
            newObj.transform.localPosition = Vector3.zero;
            newObj.transform.localScale = Vector3.one;
        }
    }

    public void ShowCreateNewTicketPanel()
    {
        PanelType panelCreateTicket = PanelType.PanelCreateTicket;
        uiManager.ShowPanel(panelCreateTicket, true);
    }

}
