/*
 * Links UI actions to the scene's MediaStreamController: join, leave, mute and state-logging calls
 * each bind to the controller first, then forward to it. Binding subscribes to the controller's
 * grant and error events, and grant changes enable or disable the optional mute button. Start and
 * Update keep trying to bind without logging until a controller is found, and OnDestroy removes
 * the subscriptions and the button listener.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Wire two buttons from your existing panel:
///   - "Present" success → call <see cref="OnPresentSuccess"/>
///   - "Leave"           → call <see cref="OnLeaveRoom"/>
///
/// Optional: a "Mute" Button that calls <see cref="ToggleMute"/> (interactable
/// only when CanPublish is true; kept in sync via the OnGrantsChanged event).
/// </summary>
public class MyVoiceBridge : MonoBehaviour
{
    [Tooltip("Optional mute button. Interactable only when server allows canPublish.")]
    [SerializeField] private Button muteButton;

    /// <summary>
    /// Holds the resolved controller; once set, it is reused and never looked up again.
    /// </summary>
    private MediaStreamController _voice;
    /// <summary>
    /// The delegate is kept so that OnDestroy removes the same instance that Start added.
    /// </summary>
    private UnityEngine.Events.UnityAction _onMuteClicked;

    void Start()
    {
        // Binding here and in Update passes logIfMissing false, so early misses stay silent, while
        // button-driven calls log an error.
        TryBindVoice(logIfMissing: false);

        if (muteButton != null)
        {
            _onMuteClicked = ToggleMute;
            muteButton.onClick.AddListener(_onMuteClicked);
        }
    }

    // Keep trying to bind until a voice controller is found.
    void Update()
    {
        // Polls every frame only until a controller is bound.
        if (_voice == null)
            TryBindVoice(logIfMissing: false);
    }

    void OnDestroy()
    {
        if (_voice != null)
        {
            _voice.OnGrantsChanged -= OnGrantsChanged;
            _voice.OnVoiceError -= OnVoiceError;
        }
        if (muteButton != null && _onMuteClicked != null)
            muteButton.onClick.RemoveListener(_onMuteClicked);
    }

    [ContextMenu("Voice/On Present Success")]
    public void OnPresentSuccess() => RequestJoinFromActiveGame();

    [ContextMenu("Voice/On Leave Room")]
    public void OnLeaveRoom() => Leave();

    [ContextMenu("Voice/Toggle Mute")]
    public void ToggleMute()
    {
        if (!TryBindVoice()) return;
        _voice.ToggleMute();
    }

    /// <summary>Bind from a Toggle's OnValueChanged in the Inspector if preferred.</summary>
    public void SetMuted(bool muted)
    {
        if (!TryBindVoice()) return;
        _voice.SetMuted(muted);
    }

    [ContextMenu("Voice/Request Join From Active Game")]
    public void RequestJoinFromActiveGame()
    {
        if (!TryBindVoice()) return;
        _voice.RequestJoinFromActiveGame();
    }

    [ContextMenu("Voice/Leave")]
    public void Leave()
    {
        if (!TryBindVoice()) return;
        _voice.Leave();
    }

    [ContextMenu("Voice/Log State")]
    public void LogState()
    {
        if (!TryBindVoice()) return;
        SelvoroLog.Log($"[MyVoiceBridge] state={_voice.CurrentState} canPublish={_voice.CanPublish} " +
                  $"canSubscribe={_voice.CanSubscribe} phase={_voice.CurrentPhase ?? "<null>"} " +
                  $"identity={_voice.ParticipantIdentity ?? "<null>"} localMuted={_voice.IsUserLocallyMuted}");
    }

    // -------- Event handlers --------

    void OnGrantsChanged(bool canPublish, bool canSubscribe)
    {
        // The mute button follows the publish grant, and the subscribe grant is ignored here.
        if (muteButton != null) muteButton.interactable = canPublish;
    }

    void OnVoiceError(string msg)
    {
        SelvoroLog.Error($"[MyVoiceBridge] Voice: {msg}");
    }

    private bool TryBindVoice(bool logIfMissing = true)
    {
        if (_voice == null)
            _voice = MediaStreamController.Resolve();
        if (_voice == null)
        {
            if (logIfMissing)
                SelvoroLog.Error("[MyVoiceBridge] MediaStreamController not in scene!");
            return false;
        }
        // Each public call binds again, so the handlers are removed before being added to keep
        // exactly one subscription of each.
        _voice.OnGrantsChanged -= OnGrantsChanged;
        _voice.OnVoiceError -= OnVoiceError;
        _voice.OnGrantsChanged += OnGrantsChanged;
        _voice.OnVoiceError += OnVoiceError;
        // Syncs the button with the current grant right away, without waiting for the next grant
        // event.
        if (muteButton != null) muteButton.interactable = _voice.CanPublish;
        return true;
    }
}
