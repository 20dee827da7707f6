/*
 * Holds the support screen's references: the ticket row prefab and its parent, the reply, create
 * and list sub-panels, and a byte-keyed map of ticket group names.
 */
using System.Net.Mime;
using System.Collections.Generic;
using UnityEngine;

public class PanelSupport : PanelBase
{
    public GameObject ticket;
    public Transform parentTicket;

    [Header("Confige Panel's")]
    public PanelTicketReply panelTicketReply;
    public PanelCreateTicket panelCreateTicket;
    public PanelTicketList panelTicketList;


    public Dictionary<byte, string> ticketGroupNames;


    public override void InitPanel(UiManager uiManager)
    {
        base.InitPanel(uiManager);
    }
}
