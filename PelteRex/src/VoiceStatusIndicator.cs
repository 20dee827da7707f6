/*
 * Colors a UI Image from the voice controller's state. It binds to MediaStreamController when
 * enabled and refreshes on each state-change event. While unbound, it retries every frame and
 * repaints once binding succeeds. Disabling the component unsubscribes and forgets the controller,
 * so the next enable binds afresh.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Optional tiny status dot: green = connected, gray = disconnected, yellow = reconnecting.
/// Drop on any UI Image.
/// </summary>
public class VoiceStatusIndicator : MonoBehaviour
{
    [Tooltip("UI Image whose color reflects CurrentState.")]
    [SerializeField] private Image statusDot;
    [SerializeField] private Color connectedColor = Color.green;
    [SerializeField] private Color disconnectedColor = Color.gray;
    [SerializeField] private Color reconnectingColor = Color.yellow;

    private MediaStreamController _boundVoice;

    void OnEnable()
    {
        BindVoice();
        UpdateDot();
    }

    void OnDisable() => UnbindVoice();

    void Update()
    {
        // Binding is attempted only while unbound, and the dot is repainted once on success.
        if (_boundVoice == null && BindVoice())
            UpdateDot();
    }

    private bool BindVoice()
    {
        // An existing binding is kept, so the handler is never added twice.
        if (_boundVoice != null) return true;
        _boundVoice = MediaStreamController.Resolve();
        if (_boundVoice == null) return false;
        _boundVoice.OnVoiceStateChanged += OnVoiceStateChanged;
        return true;
    }

    private void UnbindVoice()
    {
        if (_boundVoice == null) return;
        _boundVoice.OnVoiceStateChanged -= OnVoiceStateChanged;
        // Clearing the reference makes the next OnEnable or Update resolve and subscribe again.
        _boundVoice = null;
    }

    void OnVoiceStateChanged(MediaStreamController.VoiceState state) => UpdateDot();

    void UpdateDot()
    {
        // Falls back to a fresh lookup when unbound, so OnEnable can still paint if the controller
        // appears between calls.
        var voice = _boundVoice != null ? _boundVoice : MediaStreamController.Resolve();
        if (voice == null || statusDot == null) return;
        // Any state other than Connected or Reconnecting shows the disconnected color.
        statusDot.color = voice.CurrentState switch
        {
            MediaStreamController.VoiceState.Connected => connectedColor,
            MediaStreamController.VoiceState.Reconnecting => reconnectingColor,
            _ => disconnectedColor,
        };
    }
}
