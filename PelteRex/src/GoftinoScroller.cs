using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Scrolled list of support chat messages; Messages holds the item views.
/// </summary>
public class GoftinoScroller : MonoBehaviour
{
    public GoftinoManager goftinomanager;

    public List<GMessage> messagesdata = new List<GMessage>();
    public List<GoftinoMessage> Messages = new List<GoftinoMessage>();
    public RectTransform content;
    public RectTransform TempContent;
    public ScrollRect Scroll;
    public Scrollbar bar;

    public int poolSize = 100;
    private int FirstMessageIndex = 0;

    public void AddNewMessage(GoftinoMessage message)
    {
    }

    public void Test()
    {
    }

    #region FirstTry
    /// <summary>
    /// Acts only at the scrollbar's ends: 0 or less recycles toward the top, 1 or more toward the
    /// bottom.
    /// </summary>
    public void OnScrollChanged()
    {
        if (Messages?.Count > 0)
        {
            if (bar.value <= 0)
            {
                ScrollUp();
            }
            else if (bar.value >= 1)
            {
                ScrollDown();
            }
        }
    }

    [ContextMenu("Test My Function")]
    private void ScrollUp()
    {
        RecycleMessagesUp();
    }

    [ContextMenu("Test Back")]
    private void ScrollDown()
    {
        RecycleMessagesDown();
    }

    void RecycleMessagesUp()
    {
        SetMessageToTop();
    }
    void RecycleMessagesDown()
    {
        SetMessageToDown();
    }
    #endregion

    #region CheckMethods
    private void SetMessageToTop()
    {
        if(Messages.Count > 0 && Messages.First().gameObject.activeSelf)
        {
            // Takes the first element of Messages, moves it under TempContent, hidden, and rotates it to the end of the list.
            GoftinoMessage lastMessage = Messages.First();
            Messages.RemoveAt(0);
            Messages.Add(lastMessage);
            lastMessage.gameObject.name = "Selected";
            lastMessage.gameObject.SetActive(false);
            lastMessage.trans.SetParent(TempContent);

            SelvoroLog.Log("RecycleMessagesUp");
        }
    }

    private void SetMessageToDown()
    {
        // No empty check here, so Last() throws when Messages is empty. OnScrollChanged guards
        // against this; the context menu does not.
        GoftinoMessage targetMessageDown = Messages.Last();
        // Only a message hidden by SetMessageToTop comes back; a shown one keeps its place.
        if (targetMessageDown.gameObject.activeSelf)
            return;
        Messages.RemoveAt(Messages.Count - 1);
        Messages.Insert(0, targetMessageDown);
        targetMessageDown.gameObject.SetActive(true);
        targetMessageDown.trans.SetParent(content);
        targetMessageDown.trans.SetAsFirstSibling();

        SelvoroLog.Log("RecycleMessagesDown");
    }
    #endregion

}
