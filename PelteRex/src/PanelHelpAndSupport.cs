/*
 * Opens the device's mail app through a mailto URL with an escaped subject and body.
 */
using System;
using System.Net.Mail;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class PanelHelpAndSupport : MonoBehaviour
{
    public void GoBack()
    {
    }

    public void AskQuestion()
    {
        SendMail("support@helpdesk.example", "sadsadsad" , "dasdasdsadsad");
    }

    /// <summary>
    /// EscapeURL turns spaces into '+', which mail apps may show literally, so they become %20: "a
    /// b" becomes "a+b" and then "a%20b".
    /// </summary>
    string MyEscapeURL (string url)
    {
        return UnityWebRequest.EscapeURL(url).Replace("+","%20");
    }
    public void SendMail (string email ,string subject , string body)
    {
        Application.OpenURL("mailto:" + email + "?subject=" + MyEscapeURL(subject) + "&body=" + MyEscapeURL(body));
    }

    /// <summary>
    /// Logs only on error or cancel; success logs nothing.
    /// </summary>
    private void MailDeliveryComplete(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
    {
        if (e.Error != null)
        {
            SelvoroLog.Error("Error sending email.");
        }
        else if (e.Cancelled)
        {
            SelvoroLog.Error("Sending of email cancelled.");
        }
    }
}
