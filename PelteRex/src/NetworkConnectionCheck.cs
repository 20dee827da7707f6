/*
 * Keeps a single polling object that tracks whether the socket service is authenticated, and
 * raises OnOnline or OnOffline when that flips. Subscribers read IsOnline for the current state,
 * because the events fire only on a change.
 */
using UnityEngine;
using System;
using System.Collections;
using Network;

public class NetworkConnectionCheck : MonoBehaviour
{
    public static NetworkConnectionCheck Instance;
    public bool IsOnline { get; private set; }

    public event Action OnOnline;
    public event Action OnOffline;

    private float checkInterval = .5f;
    /// <summary>
    /// A second instance destroys its whole GameObject and leaves the first as Instance.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    void Start()
    {
        StartCoroutine(CheckInternet());
    }

    IEnumerator CheckInternet()
    {
        while (true)
        {
            bool previous = IsOnline;

            // Goes by SocketService authentication, not raw network reachability; before the
            // service is initialized (or after it shut down) that is offline.
            IsOnline = SocketService.IsInitialized && SocketService.Instance.State.IsAuthenticated;

            // IsOnline starts false. If the socket is already authenticated, the first pass fires
            // OnOnline; if it is not, nothing fires at start.
            if (IsOnline != previous)
            {
                SelvoroLog.Log($"[NetworkCheck] Status Changed → {(IsOnline ? "ONLINE" : "OFFLINE")}");
                if (IsOnline)
                {
                    SelvoroLog.Log("[NetworkCheck] Event Fired: OnOnline");
                    OnOnline?.Invoke();
                }
                else
                {
                    SelvoroLog.Log("[NetworkCheck] Event Fired: OnOffline");
                    OnOffline?.Invoke();
                }
            }

            // Polls every half second, so a change is noticed at most about 0.5 s after it
            // happens.
            yield return new WaitForSeconds(checkInterval);
        }
    }
}
