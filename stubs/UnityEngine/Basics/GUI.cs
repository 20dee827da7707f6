// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUIUtility, Event) and the
// text enums FontStyle, TextAnchor and RectOffset. Nothing is drawn: the frame loop's GUI passes (GUI.Pass) keep what
// the labels, buttons, toggles and fields lay out (GUI.Laid); a press or typing the host gives (GUI.Press, GUI.Type)
// reaches its control on the next pass, as an input event does; GUIUtility.systemCopyBuffer is an in-memory clipboard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [System.Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            fontSize = other.fontSize; fontStyle = other.fontStyle; wordWrap = other.wordWrap; richText = other.richText;
            alignment = other.alignment;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle button { get; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
        public GUIStyle window { get; } = new GUIStyle();
        public GUIStyle box { get; } = new GUIStyle();
    }

    public sealed class GUILayoutOption { }

    public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout }

    public sealed class Event
    {
        public EventType type { get; set; } = EventType.Layout;
        public static Event current { get; } = new Event();
    }

    public static class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }

    /// <summary>A control an OnGUI pass laid out: the behaviour whose OnGUI laid it, its kind ("label", "button", "toggle",
    /// "field"), its text (a field's: its value) and a toggle's state.</summary>
    public sealed class GUIControl
    {
        public MonoBehaviour Owner { get; internal set; }
        public string Kind { get; internal set; }
        public string Text { get; internal set; }
        public bool On { get; internal set; }
    }

    public static class GUI
    {
        public static Color contentColor { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        static List<GUIControl> laid = new List<GUIControl>(), laying = new List<GUIControl>();
        static MonoBehaviour owner;
        static GUIControl target;
        static string typed;

        /// <summary>What the last frame's GUI pass laid out, in order.</summary>
        public static IReadOnlyList<GUIControl> Laid => laid;

        /// <summary>A click on a button or toggle of the last pass: the next frame's mouse-up pass reports the button
        /// pressed (true) and the toggle turned over.</summary>
        public static void Press(GUIControl control) { target = control; typed = null; }

        /// <summary>Typing into a field of the last pass: the next frame's key pass gives the field this text.</summary>
        public static void Type(GUIControl control, string text) { target = control; typed = text; }

        // A frame's OnGUI calls, as Unity makes them: the input event the host gave (mouse up or a key) first, then the layout
        // and the repaint events; the repaint's controls are kept.
        internal static void Pass(List<MonoBehaviour> behaviours, Action<MonoBehaviour> onGUI)
        {
            var events = target == null ? new[] { EventType.Layout, EventType.Repaint }
                : new[] { typed == null ? EventType.MouseUp : EventType.KeyDown, EventType.Layout, EventType.Repaint };
            foreach (EventType type in events)
            {
                Event.current.type = type;
                laying = new List<GUIControl>();
                foreach (MonoBehaviour mb in behaviours) { owner = mb; onGUI(mb); }
                if (type != EventType.Layout && type != EventType.Repaint) target = null;
            }
            laid = laying;
        }

        // Lays out a control; true when the input event of this pass is for it (the one at its place in the last pass).
        internal static bool Lay(string kind, string text, bool on = false)
        {
            laying.Add(new GUIControl { Owner = owner, Kind = kind, Text = text, On = on });
            return target != null && Event.current.type != EventType.Layout && Event.current.type != EventType.Repaint
                && laid.IndexOf(target) == laying.Count - 1 && target.Owner == owner && target.Kind == kind;
        }

        internal static string Typed => typed;
    }

    public static class GUILayout
    {
        static readonly GUILayoutOption Option = new GUILayoutOption();
        public static GUILayoutOption Width(float width) => Option;
        public static GUILayoutOption Height(float height) => Option;
        public static GUILayoutOption ExpandWidth(bool expand) => Option;
        public static GUILayoutOption ExpandHeight(bool expand) => Option;

        public static void Label(string text, params GUILayoutOption[] options) => GUI.Lay("label", text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Lay("label", text);
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.Lay("button", text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Lay("button", text);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Lay("toggle", text, value) ? !value : value;
        public static string TextField(string text, params GUILayoutOption[] options) => GUI.Lay("field", text) ? GUI.Typed : text;
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
    }
}
