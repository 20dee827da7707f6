/*
 * Shows the replies of the ticket held in uiManager.ticketMessage and sends new replies to it. On
 * enable, the header row is filled from that ticket and its replies are fetched. Each reply is
 * written into one shared template, which is then cloned under content. Sending posts the trimmed
 * input text and, when the API reports success, reloads the whole list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PanelTicketReply : PanelBase
{
    [Header("------------->  Panel TicketReply Setting")]
    public Transform content;
    public InputField txtMessage;
    public ReplyTicketPrefab replyTicket;
    public TicketPrefab ticketPrefab;
    private readonly MessageTicket messageTicket;

    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }

    private void OnEnable()
    {
        ticketPrefab.SetData(uiManager.ticketMessage);
        GetAllTicketReply();
    }

    private void Createobject(GameObject obj, ReplayTicket replayTicket)
    {
        ticketPrefab.SetData(uiManager.ticketMessage);

        GameObject newObj = Instantiate(obj, content, false);
        newObj.transform.SetParent(content, false);
        newObj.transform.localPosition = Vector3.zero;
        newObj.transform.localScale = Vector3.one;
    }

    private void clearAll()
    {
        for (int i = 0; i < content.childCount; i++)
        {
            Transform child = content.GetChild(i);
            if (child != null) Destroy(child.gameObject);
        }
    }

    private async void GetAllTicketReply()
    {
        // With no selected ticket nothing is fetched, and the rows already shown stay in place.
        if (uiManager.ticketMessage == null) return;

        List<ReplayTicket> listTicketReply = await SelvoroManager.Instance.ticketMessageApi.GetAllTicketReplyBy(uiManager.ticketMessage.Id);
        // Clearing happens after the await, so earlier rows stay visible until the answer arrives;
        // a null answer leaves the list empty.
        clearAll();
        if (listTicketReply != null)
        {
            for (int i = 0; i < listTicketReply.Count; i++)
            {
                // The second SetData argument is false for replies written by the current user and
                // true for replies from anyone else.
                if (listTicketReply[i].UserId == SelvoroManager.Instance.userData.user.Id)
                {
                    replyTicket.SetData(listTicketReply[i], false);
                    Createobject(replyTicket.gameObject, listTicketReply[i]);
                }
                else
                {
                    replyTicket.SetData(listTicketReply[i], true);
                    Createobject(replyTicket.gameObject, listTicketReply[i]);
                }
            }
        }
    }

    public async void SendReply()
    {
        SelvoroLog.Info($"PanelTicketReply: SendReply()");
        // The reply carries the ticket Id, the current user's Id and the input text with its
        // surrounding whitespace removed.
        if (await SelvoroManager.Instance.ticketMessageApi.SendReplyTicket(new reply(uiManager.ticketMessage.Id, SelvoroManager.Instance.userData.user.Id, txtMessage.text.Trim())))
        {
            GetAllTicketReply();
        }
    }
}

public struct reply
{
    public long ticketId { get; set; }
    public int userId { get; set; }
    public string text { get; set; }
    public reply(long ticketId, int userId, string text)
    {
        this.ticketId = ticketId;
        this.userId = userId;
        this.text = text;
    }
}
