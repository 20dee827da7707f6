/*
 * Draws a full-screen IMGUI overlay that lists the log history held by SelvoroLogSystem. Update
 * shows or hides it from a desktop hotkey or a multi-finger touch. Start copies the inspector's
 * startup options into runtime flags. While shown, each OnGUI pass builds the styles once, rereads
 * the whole history, filters it by a case-insensitive substring, can fold consecutive duplicates
 * into a count line, and colors each entry by its log type. Footer buttons clear the history,
 * switch collapse and auto-scroll, and copy the log file path or all log text to the system
 * clipboard.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Simple attachable in-game console overlay that displays log messages using <see cref="SelvoroLogSystem"/>.
///
/// Add this component **to any GameObject** in your scene – the console reads the log history kept by
/// <see cref="SelvoroLogSystem"/> and draws a toggle-able overlay.
/// </summary>
[DisallowMultipleComponent]
public class SelvoroInGameConsole : MonoBehaviour
{
    [Header("Toggle")]
    [Tooltip("Hotkey to open/close the console on desktop.")]
    public KeyCode toggleKey = KeyCode.BackQuote; // The "Tilde" key.

    /// <summary>
    /// The gesture only fires when Input.touchCount equals this value exactly, so four fingers do
    /// not trigger a three-finger setting.
    /// </summary>
    [Tooltip("Number of simultaneous touches to open the console on mobile.")]
    [Range(2, 5)]
    public int mobileTouchCount = 3;

    [Header("Behavior")]
    [Tooltip("Show the console immediately on startup (handy in dev builds).")]
    public bool showOnStartup = false;

    [Tooltip("Combine consecutive identical messages into a single line + repeat count.")]
    public bool collapseOnStart = true;

    [Tooltip("Auto-scroll the log view to the newest entry.")]
    public bool autoScrollOnStart = true;

    /// <summary>
    /// Read only on the first EnsureStyles call, so changing it later has no effect. With 0 and a
    /// 1920-pixel-wide screen, the size is 1920 / 50 = 38. With a 500-pixel screen, 500 / 50 = 10,
    /// which is raised to the minimum of 12.
    /// </summary>
    [Header("Style")]
    [Tooltip("Pixel font size for log lines (0 = auto-scale with screen width).")]
    public int fontSize;

    //  -------------------------------------------------------------------------
    //  Fields (runtime state)
    //  -------------------------------------------------------------------------

    private bool _show;
    /// <summary>
    /// Runtime copies of the startup options; the footer toggles change these, not the inspector
    /// fields.
    /// </summary>
    private bool _collapse;
    private bool _autoScroll;

    /// <summary>
    /// Kept between OnGUI calls because BeginScrollView returns the updated position, which must be
    /// passed back in on the next call.
    /// </summary>
    private Vector2 _scrollPosition;
    /// <summary>
    /// Holds the raw typed text; it is trimmed and lowercased only when the list is drawn.
    /// </summary>
    private string _searchFilter = string.Empty;

    //  -------------------------------------------------------------------------
    //  Style cache (built lazily inside OnGUI)
    //  -------------------------------------------------------------------------

    private static readonly Dictionary<LogType, Color> LogTypeColors = new Dictionary<LogType, Color>
    {
        { LogType.Assert, new Color(0.0f, 1.0f, 1.0f) },       // Cyan
        { LogType.Error, new Color(1.0f, 0.3f, 0.3f) },        // Red
        { LogType.Exception, new Color(1.0f, 0.3f, 0.3f) },    // Red
        { LogType.Log, Color.white },                          // White
        { LogType.Warning, new Color(1.0f, 0.85f, 0.2f) }       // Amber
    };

    /// <summary>
    /// Built from GUI.skin, which may only be used from within OnGUI, so EnsureStyles creates them
    /// there rather than in Start.
    /// </summary>
    private GUIStyle _labelStyle;
    private GUIStyle _buttonStyle;
    private GUIStyle _titleStyle;
    private GUIStyle _centeredStyle;
    /// <summary>
    /// Never reset, so the styles keep the font size from their first build even if the screen size
    /// changes later.
    /// </summary>
    private bool _stylesReady;

    //  -------------------------------------------------------------------------
    //  Lifecycle
    //  -------------------------------------------------------------------------

    private void Start()
    {
        _show = showOnStartup;
        _collapse = collapseOnStart;
        _autoScroll = autoScrollOnStart;
    }

    private void EnsureStyles()
    {
        if (_stylesReady) { return; }

        int resolvedFontSize = fontSize > 0 ? fontSize : Mathf.Max(12, Screen.width / 50);

        _labelStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = resolvedFontSize,
            wordWrap = true,
            richText = true,
            padding = new RectOffset(5, 5, 2, 2),
        };
        // Buttons stay at least 14 pixels high in font size, even when the label size is smaller.
        _buttonStyle = new GUIStyle(GUI.skin.button)
        {
            fontSize = Mathf.Max(14, resolvedFontSize),
            fontStyle = FontStyle.Bold,
        };
        _titleStyle = new GUIStyle(GUI.skin.label)
        {
            fontSize = resolvedFontSize + 4,
            fontStyle = FontStyle.Bold,
            richText = true,
        };
        // Copies _labelStyle, so it must be created after that style.
        _centeredStyle = new GUIStyle(_labelStyle)
        {
            alignment = TextAnchor.MiddleCenter,
        };

        _stylesReady = true;
    }

    //  -------------------------------------------------------------------------
    //  Input
    //  -------------------------------------------------------------------------

    private void Update()
    {
        if (Input.GetKeyDown(toggleKey))
        {
            _show = !_show;
        }

        // Mobile gesture: require exactly N fingers all in the "began" phase.
        if (Input.touchCount == mobileTouchCount)
        {
            // TouchPhase.Began lasts only for the frame in which a finger lands. All fingers must
            // begin in the same frame, so one gesture toggles only once. GetTouch(i) stays in
            // range because touchCount equals mobileTouchCount here.
            bool isAllBegan = true;
            for (int i = 0; i < mobileTouchCount; i++)
            {
                if (Input.GetTouch(i).phase != TouchPhase.Began)
                {
                    isAllBegan = false;
                    break;
                }
            }

            if (isAllBegan)
            {
                _show = !_show;
            }
        }
    }

    private void CopyAllLogsToClipboard()
    {
        if (SelvoroLogSystem.Instance == null) { return; }

        List<SelvoroLogSystem.LogEntry> entries = SelvoroLogSystem.Instance.GetLogHistory();
        if (entries == null || entries.Count == 0)
        {
            GUIUtility.systemCopyBuffer = "No logs available.";
            return;
        }

        // The capacity is only an initial guess of 128 characters per entry; the builder grows as
        // needed.
        var sb = new StringBuilder(entries.Count * 128);
        foreach (SelvoroLogSystem.LogEntry entry in entries)
        {
            if (entry == null) { continue; }
            // Prefers the formatted text and falls back to the raw message. Null entries are
            // skipped.
            sb.AppendLine(entry.formattedMessage ?? entry.message ?? string.Empty);
        }
        GUIUtility.systemCopyBuffer = sb.ToString();
        SelvoroLog.Info($"Copied {entries.Count} log(s) to clipboard.");
    }

    private void OnGUI()
    {
        // While hidden, nothing is drawn and the styles are not built until the first time the
        // console is shown.
        if (!_show) { return; }

        EnsureStyles();

        // The area is inset 10 pixels on every side.
        GUILayout.BeginArea(new Rect(10, 10, Screen.width - 20, Screen.height - 20), GUI.skin.window);

        //  Header bar
        GUILayout.BeginHorizontal();
        GUILayout.Label("<b>Selvoro Log Console</b>", _titleStyle);
        GUILayout.FlexibleSpace();

        if (SelvoroLogSystem.Instance != null)
        {
            GUILayout.Label($"<color=cyan>Session: {SelvoroLogSystem.Instance.GetSessionId()}</color>", _labelStyle);
        }

        GUILayout.EndHorizontal();

        GUILayout.Space(5);

        //  Search filter row
        GUILayout.BeginHorizontal();
        GUILayout.Label("Filter:", _labelStyle, GUILayout.Width(70));
        string newFilter = GUILayout.TextField(_searchFilter, GUILayout.ExpandWidth(true));
        if (newFilter != _searchFilter) { _searchFilter = newFilter; }
        // The clear button appears only while a filter is set. The && order means the button is
        // not drawn at all when the filter is empty.
        if (!string.IsNullOrEmpty(_searchFilter) && GUILayout.Button("X", _buttonStyle, GUILayout.Width(35)))
        {
            _searchFilter = string.Empty;
        }
        GUILayout.EndHorizontal();

        GUILayout.Space(5);

        //  Scrollable log list
        _scrollPosition = GUILayout.BeginScrollView(
            _scrollPosition,
            GUILayout.ExpandHeight(true),
            GUILayout.ExpandWidth(true));

        if (SelvoroLogSystem.Instance != null)
        {
            List<SelvoroLogSystem.LogEntry> logs = SelvoroLogSystem.Instance.GetLogHistory();

            // The filter and each message are both lowercased with invariant culture and then
            // compared ordinally, which gives a case-insensitive substring match. For example, "
            // Err " becomes "err" and matches "Network ERROR". The filter checks message, but the
            // label shows formattedMessage.
            string filterLower = _searchFilter?.Trim().ToLowerInvariant() ?? string.Empty;
            bool applyFilter = !string.IsNullOrEmpty(filterLower);

            if (logs.Count == 0)
            {
                GUILayout.Label("<i>No logs yet...</i>", _centeredStyle);
            }
            else
            {
                // lastMessage and repeatCount track a run of equal messages among the entries that
                // passed the filter. Because hidden entries are skipped first, duplicates
                // separated only by filtered-out lines still merge. For example, A, A, A, B draws
                // A, then "(repeated 2 time(s))", then B.
                string lastMessage = null;
                int repeatCount = 0;

                for (int i = 0; i < logs.Count; i++)
                {
                    SelvoroLogSystem.LogEntry entry = logs[i];
                    if (entry == null) { continue; }

                    // Filter
                    if (applyFilter &&
                        (entry.message == null ||
                         entry.message.ToLowerInvariant().IndexOf(filterLower,
                             System.StringComparison.Ordinal) < 0))
                    {
                        continue;
                    }

                    // Collapse repeated identical messages into one line + count
                    if (_collapse)
                    {
                        // Only message text is compared, so equal messages of different log types
                        // fold together. Entries with a null message never collapse.
                        if (lastMessage != null && entry.message == lastMessage)
                        {
                            repeatCount++;
                            continue;
                        }

                        // The pending count is flushed before the next distinct entry, so the
                        // count line sits under the entry it refers to.
                        if (repeatCount > 0)
                        {
                            Color prevColor = GUI.contentColor;
                            GUI.contentColor = Color.gray;
                            GUILayout.Label($"    (repeated {repeatCount} time(s))", _labelStyle);
                            GUI.contentColor = prevColor;
                            repeatCount = 0;
                        }

                        lastMessage = entry.message;
                    }

                    Color oldColor = GUI.contentColor;
                    // Log types missing from the table fall back to white.
                    GUI.contentColor = LogTypeColors.TryGetValue(entry.type, out Color color) ? color : Color.white;

                    // Errors / exceptions render inside a box so they are easy to spot.
                    bool isError = entry.type == LogType.Error || entry.type == LogType.Exception;

                    // isError is computed once, so BeginVertical and EndVertical stay paired; an
                    // unmatched call would break the IMGUI layout.
                    if (isError)
                    {
                        GUILayout.BeginVertical(GUI.skin.box);
                    }

                    GUILayout.Label(entry.formattedMessage ?? string.Empty, _labelStyle);

                    if (isError)
                    {
                        GUILayout.EndVertical();
                    }

                    // Restores the color so that later labels and the footer are not tinted.
                    GUI.contentColor = oldColor;
                }

                // Flushes a run that continued to the last entry, because no following distinct
                // entry triggered the flush inside the loop.
                if (_collapse && repeatCount > 0)
                {
                    Color prev = GUI.contentColor;
                    GUI.contentColor = Color.gray;
                    GUILayout.Label($"    (repeated {repeatCount} time(s))", _labelStyle);
                    GUI.contentColor = prev;
                }
            }
        }
        else
        {
            GUILayout.Label("<color=red>SelvoroLogSystem not initialized!</color>", _labelStyle);
        }

        GUILayout.EndScrollView();

        // Arm auto-scroll AFTER the scrollview has been laid out so Unity uses its computed content
        // size; setting `y` to max lets the GUI clamp it to the geometric bottom.
        if (_autoScroll && Event.current.type == EventType.Repaint)
        {
            _scrollPosition.y = float.MaxValue;
        }

        GUILayout.Space(5);

        //  Footer buttons
        GUILayout.BeginHorizontal();

        // Shows the configured gesture finger count as a reminder on touch devices.
        GUILayout.Label("Tap-to-show:", _labelStyle, GUILayout.Width(90));
        GUILayout.Label($"{mobileTouchCount}-finger", _labelStyle, GUILayout.Width(80));

        // Button is evaluated before the null check, so the button is always drawn; the null check
        // only guards the action.
        if (GUILayout.Button("Clear", _buttonStyle, GUILayout.Height(45)) && SelvoroLogSystem.Instance != null)
        {
            SelvoroLogSystem.Instance.ClearHistory();
        }

        // The new values take effect from the next OnGUI pass that reads them.
        _collapse = GUILayout.Toggle(_collapse, "Collapse", _buttonStyle, GUILayout.Height(45));
        _autoScroll = GUILayout.Toggle(_autoScroll, "Auto-Scroll", _buttonStyle, GUILayout.Height(45));

        if (GUILayout.Button("Copy Path", _buttonStyle, GUILayout.Height(45)) && SelvoroLogSystem.Instance != null)
        {
            // An empty path logs a warning instead of overwriting the clipboard.
            string logFilePath = SelvoroLogSystem.Instance.GetLogFilePath();
            if (!string.IsNullOrEmpty(logFilePath))
            {
                GUIUtility.systemCopyBuffer = logFilePath;
                SelvoroLog.Info($"Log file path copied to clipboard: {logFilePath}");
            }
            else
            {
                SelvoroLog.Warning("Log file path is empty (SaveToFile disabled?).");
            }
        }

        // No instance check is needed here, because CopyAllLogsToClipboard returns early when
        // there is no log system.
        if (GUILayout.Button("Copy Logs", _buttonStyle, GUILayout.Height(45)))
        {
            CopyAllLogsToClipboard();
        }

        if (GUILayout.Button("Close", _buttonStyle, GUILayout.Height(45)))
        {
            // After closing, only the hotkey or the touch gesture can reopen the console.
            _show = false;
        }

        GUILayout.EndHorizontal();

        // Pairs with the BeginArea call at the top of OnGUI.
        GUILayout.EndArea();
    }
}
