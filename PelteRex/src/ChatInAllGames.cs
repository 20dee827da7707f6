/*
 * Shows one chat entry, either loading its sender's profile picture or, as a notification,
 * expiring by itself. For notifications, Start sets an expiry time, FixedUpdate polls it, and
 * DestroyVFX fades the entry out and destroys the object. ReportMessage opens the report panel at
 * the entry's position.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UIKit.Samples;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class ChatInAllGames : MonoBehaviour
{
    public ChatCell cell;
    public ProfileImage profile;
    public Message message;
    public RectTransform rectTransform;
    public Image message_background;
    public Text body;
    public Text userName;
    public Text datetime;
    public bool IsNotif = false;
    bool killnotif;
    public DateTime NotifLifeTime;
    /// <summary>
    /// In milliseconds: the default 5000 expires a notification 5 seconds after Start, and
    /// DieAfterLifeTime divides by 1000 to wait the same time.
    /// </summary>
    public float LifeTime = 5000;
    public void Start()
    {
        if (IsNotif)
            NotifLifeTime = DateTime.UtcNow.AddMilliseconds(LifeTime);
        else
            SetData(cell.userId);
    }
    private void FixedUpdate()
    {
        if(IsNotif && DateTime.UtcNow > NotifLifeTime)
        {
            DestroyVFX();
        }
    }
    public void OnEnable()
    {
        
    }
    public void SetData(Int32 userid)
    {
        if(userid != 0)
        {
            // A watcher who came in after the start is in no seated player's room: the default picture then.
            User u = SelvoroManager.Instance.gamesManager.ActiveRoom.Presents.Find(p => p.user.Id == userid)?.user;
                
                profile.SetImageByUser(u);
        }
    }
    public IEnumerator DieAfterLifeTime()
    {
        yield return new WaitForSeconds(LifeTime / 1000f);
        DestroyVFX();
    }
    public void DestroyVFX()
    {
        // FixedUpdate calls this on every step once the entry has expired, so the flag lets the
        // fade and destroy start only once.
        if (killnotif == false)
        {
            killnotif = true;
            SelvoroLog.Log("Die");
            message_background.DOColor(new Color(255, 255, 255, 0), 0.5f);
            body.DOColor(new Color(255, 255, 255, 0), 0.5f);
            // All three fades last 0.5 seconds, so destroying on the name's completion waits for
            // the others too.
            userName.DOColor(new Color(255, 255, 255, 0), 0.5f).OnComplete(() => { Destroy(gameObject); });

        }
    }
    public void ReportMessage()
    {
        GamesChatReport.instance.ShowPanel(cell, rectTransform.position);
    }
}
