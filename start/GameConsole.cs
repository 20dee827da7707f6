// The start's console: the player's screen and touch. Each line read is one step a tap, a key, a drag or typing takes,
// and `screen` prints what is on screen with the paths the lines take (see Press).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UObject = UnityEngine.Object;

namespace ProgramStart
{
    public static partial class GameStart
    {
        public static int Main(string[] args)
        {
            Configure(args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Program"));
            BuildFirstScene();
            bool quit = false;
            Application.quitting += () => quit = true;
            var lines = new ConcurrentQueue<string>();
            new System.Threading.Thread(() => { for (string line; (line = Console.ReadLine()) != null;) lines.Enqueue(line); }) { IsBackground = true }.Start();
            string shown = "", popups = "";
            EngineHost.RunUntil(() =>
            {
                // A line runs between two frames, so that a press held over frames (a drag) runs the frames it takes.
                while (!quit && lines.TryDequeue(out string line))
                    try { Press(line); } catch (Exception e) { Debug.LogException(e); }
                string now = UiManager.Instance ? string.Join(", ", UiManager.Instance.Panels.Where(p => p.gameObject.activeSelf).Select(p => p.typePanel)) : "";
                if (now != shown) Debug.Log("[Start] panels shown: " + (shown = now));
                if ((now = Popups()) != popups) Debug.Log("[Start] popups shown: " + (popups = now));
                return quit;
            }, int.MaxValue);
            return 0;
        }

        // The player's input from the console: a verb, then the object's path (as `screen` prints it), then after " = " the
        // verb's own argument: "click <path>", "type <path> = <text>", "pick <path> = <option label or index>",
        // "drag <path> = <dx>,<dy>" or "drag <path> = <path dropped on>", "key <KeyCode>", "focus out", "focus in", "screen",
        // "quit" (e.g. click Canvas/PanelProfileFirstUpdate207/setButton).
        static void Press(string line)
        {
            line = line.Trim();
            int space = line.IndexOf(' '), eq = line.IndexOf(" =");
            string verb = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1);
            string path = (eq < 0 ? rest : line.Substring(space + 1, eq - space - 1)).Trim(), arg = eq < 0 ? "" : line.Substring(eq + 2).Trim();
            GameObject go = Find(path);
            if (verb == "quit") Application.Quit();
            else if (DevCommand(verb, line)) { }
            else if (verb == "screen") Debug.Log("[Start] on screen:\n" + Screen());
            else if (verb == "key" && Enum.TryParse(rest, true, out KeyCode key)) Input.PressKey(key);
            // A control of the GUI an OnGUI pass laid out (see Screen): a click presses it, typing fills its field.
            else if (!go && verb == "click" && GuiControl(path) is { } pressed) GUI.Press(pressed);
            else if (!go && verb == "type" && GuiControl(path) is { Kind: "field" } typedInto) GUI.Type(typedInto, arg);
            else if (verb == "focus" && (rest == "out" || rest == "in")) EngineHost.Focus(rest == "in");
            else if (!go) Debug.LogWarning("[Start] no active object " + (path == "" ? "(give a path)" : path) + " for " + verb);
            else if (verb == "click") Tap(go);
            else if (verb == "type" && go.GetComponent<InputField>() is { interactable: true } field)
            {
                // Typed, then the touch keyboard's Done: the submit, then the edit's end.
                field.ActivateInputField();
                field.text = arg;
                field.onSubmit.Invoke(field.text);
                field.DeactivateInputField();
            }
            else if (verb == "type" && go.GetComponent<TMPro.TMP_InputField>() is { interactable: true } tmp) tmp.text = arg;
            else if (verb == "pick" && go.GetComponent<Dropdown>() is { interactable: true } list)
                list.value = list.options.FindIndex(o => o.text == arg) is int i && i >= 0 ? i : int.TryParse(arg, out i) ? i : list.value;
            else if (verb == "drag" && Regex.Match(arg, @"^(-?[\d.]+),\s*(-?[\d.]+)$") is { Success: true } by)
                Drag(go, new Vector2(float.Parse(by.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(by.Groups[2].Value, CultureInfo.InvariantCulture)));
            else if (verb == "drag" && Find(arg) is { } onto) Drag(go, ScreenPoint(onto) - ScreenPoint(go));
            else Debug.LogWarning("[Start] can't " + line);
        }

        /// <summary>The active object at the path: names from a root object down, "/" between them; of same-named siblings,
        /// "name[i]" is the i-th (from 0, active or not) and "name" the first.</summary>
        public static GameObject Find(string path)
        {
            Transform at = null;
            foreach (string name in path.Split('/'))
            {
                IEnumerable<Transform> among = at ? at.Cast<Transform>() : Roots();
                Match indexed = Regex.Match(name, @"^(.*)\[(\d+)\]$");
                at = among.FirstOrDefault(t => t.name == name)
                    ?? (indexed.Success ? among.Where(t => t.name == indexed.Groups[1].Value).ElementAtOrDefault(int.Parse(indexed.Groups[2].Value)) : null);
                if (!at) return null;
            }
            return at && at.gameObject.activeInHierarchy ? at.gameObject : null;
        }

        /// <summary>The path Find takes to the object.</summary>
        public static string PathOf(Transform t) => string.Join("/", t.GetComponentsInParent<Transform>(true).Reverse().Select(p =>
        {
            var same = (p.parent ? p.parent.Cast<Transform>() : Roots()).Where(s => s.name == p.name).ToList();
            return same.Count > 1 ? p.name + "[" + same.IndexOf(p) + "]" : p.name;
        }));

        static IEnumerable<Transform> Roots() => UObject.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => !t.parent);

        /// <summary>What is on screen: each shown part (a panel or overlay of the canvas, a scene's root object, the tutorial's
        /// dialog while one runs) with its texts, then one line a thing a player can act on: its kind (button, toggle, input,
        /// dropdown, tap, drag) and its path.</summary>
        public static string Screen()
        {
            var lines = new List<string>();
            foreach (Transform part in Roots().SelectMany(r => r.GetComponent<Canvas>() ? r.Cast<Transform>() : new[] { r }).Where(p => p.gameObject.activeInHierarchy && !(p.GetComponent<TutorialManager>() is { IsTutorialActive: false })))
            {
                List<Transform> shown = Shown(part).ToList();
                // The GUI the part's behaviours laid out (OnGUI): its labels among the texts, its other controls to act on.
                List<GUIControl> gui = GUI.Laid.Where(c => c.Owner && shown.Contains(c.Owner.transform)).ToList();
                string texts = string.Join(" | ", shown.Where(t => !t.GetComponentInParent<Selectable>()).Select(Text)
                    .Concat(gui.Where(c => c.Kind == "label").Select(c => c.Text.Replace('\n', ' ').Trim())).Where(s => s != ""));
                List<string> acts = shown.Select(t => (t, kind: Kind(t.gameObject))).Where(a => a.kind != null).Select(a => "  " + a.kind + " " + PathOf(a.t))
                    .Concat(gui.Where(c => c.Kind != "label").Select(c => "  " + (c.Kind == "field" ? "input \"" + c.Text + "\"" : c.Kind == "toggle" ? "toggle " + (c.On ? "on" : "off") : "button") + " " + GuiPath(c))).ToList();
                if (texts != "" || acts.Count > 0) lines.Add(PathOf(part) + ": " + texts);
                lines.AddRange(acts);
            }
            return string.Join("\n", lines);
        }

        /// <summary>The button, toggle or field at the path of the GUI an OnGUI pass laid out: its behaviour's path, then its
        /// text (a field: "TextField").</summary>
        public static GUIControl GuiControl(string path) => GUI.Laid.FirstOrDefault(c => c.Owner && c.Kind != "label" && GuiPath(c) == path);

        static string GuiPath(GUIControl c) => PathOf(c.Owner.transform) + "/" + (c.Kind == "field" ? "TextField" : c.Text);

        // The part's active objects, a hidden popup's left out.
        static IEnumerable<Transform> Shown(Transform t) => !t.gameObject.activeInHierarchy || t.GetComponent<PopupBase>() is { IsVisible: false }
            ? Enumerable.Empty<Transform>() : new[] { t }.Concat(t.Cast<Transform>().SelectMany(Shown));

        static string Text(Transform t) => (t.GetComponent<TMPro.TMP_Text>() is { isActiveAndEnabled: true } tmp ? tmp.text
            : t.GetComponent<UnityEngine.UI.Text>() is { isActiveAndEnabled: true } text ? text.text : "").Replace('\n', ' ').Trim();

        static string Kind(GameObject go)
        {
            string label = string.Join(" ", go.GetComponentsInChildren<Transform>().Select(Text).Where(s => s != ""));
            label = label == "" ? "" : " \"" + label + "\"";
            return go.GetComponent<Button>() is { } b ? "button" + (b.interactable ? "" : "(disabled)") + label
                : go.GetComponent<Toggle>() is { } t ? "toggle " + (t.isOn ? "on" : "off") + label
                : go.GetComponent<InputField>() is { } f ? "input \"" + f.text + "\""
                : go.GetComponent<TMPro.TMP_InputField>() is { } tf ? "input \"" + tf.text + "\""
                : go.GetComponent<Dropdown>() is { } d ? "dropdown " + string.Join(" ", d.options.Select((o, i) => (i == d.value ? "*" : "") + i + ":" + o.text))
                : go.GetComponent<IDragHandler>() != null ? "drag"
                : go.GetComponent<IPointerDownHandler>() != null || go.GetComponent<IPointerUpHandler>() != null || go.GetComponent<IPointerClickHandler>() != null ? "tap" + label
                : null;
        }

        /// <summary>A tap on the object, as Unity's input module sends it: pointer down to the first object upward that takes
        /// it, up to that one (or to the one taking clicks where none does), then the click when the one taking clicks is the
        /// one pressed (a Button clicks, a Toggle turns over).</summary>
        public static void Tap(GameObject go)
        {
            PointerEventData data = Pointer(go, ScreenPoint(go));
            GameObject down = Handler<IPointerDownHandler>(go), click = Handler<IPointerClickHandler>(go), pressed = down ? down : click;
            Send<IPointerDownHandler>(down, h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (click && click == pressed) Send<IPointerClickHandler>(click, h => h.OnPointerClick(data));
        }

        /// <summary>A drag of the object by a screen distance: the pointer goes down on it and is held 0.3 s of frames (a
        /// press-and-hold card takes itself up), the drag begins, the pointer moves and is let go there: up, then the drag's end,
        /// as Unity's input module sends them.</summary>
        public static void Drag(GameObject go, Vector2 by)
        {
            PointerEventData data = Pointer(go, ScreenPoint(go));
            GameObject down = Handler<IPointerDownHandler>(go), dragged = Handler<IDragHandler>(go);
            Send<IPointerDownHandler>(down, h => h.OnPointerDown(data));
            float until = Time.unscaledTime + 0.3f;
            EngineHost.RunUntil(() => Time.unscaledTime >= until, 1000);
            Send<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
            data = Pointer(go, data.position + by);
            Send<IDragHandler>(dragged, h => h.OnDrag(data));
            Send<IPointerUpHandler>(down, h => h.OnPointerUp(data));
            Send<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
        }

        static Vector2 ScreenPoint(GameObject go)
        {
            Canvas canvas = go.GetComponentInParent<Canvas>();
            return RectTransformUtility.WorldToScreenPoint(canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null, go.transform.position);
        }

        // The pointer at a screen point, where the engine's Input reports it too.
        static PointerEventData Pointer(GameObject go, Vector2 at)
        {
            Input.mousePosition = at;
            return new PointerEventData(EventSystem.current) { position = at };
        }

        // The first object from this one upward with an active component taking the event.
        static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go.transform; t; t = t.parent)
                if (t.GetComponents<T>().Any(h => Live(h))) return t.gameObject;
            return null;
        }

        static void Send<T>(GameObject go, Action<T> send)
        {
            if (go) foreach (T h in go.GetComponents<T>()) if (Live(h)) send(h);
        }

        // A handler that takes events: an active, enabled component (or one that is no Behaviour).
        static bool Live(object handler) => !(handler is Behaviour b) || b.isActiveAndEnabled;

        /// <summary>The popups on screen (and a running tutorial's dialog): each one's texts, then its buttons as "[label] path"
        /// (the path `click` takes).</summary>
        public static string Popups() => string.Join(" | ", UObject.FindObjectsByType<PopupBase>(FindObjectsSortMode.None).Where(p => p.IsVisible).Select(p => p.transform)
            .Concat(TutorialManager.Instance && TutorialManager.Instance.IsTutorialActive ? new[] { TutorialManager.Instance.transform } : new Transform[0])
            .Select(p => string.Join(" ", p.GetComponentsInChildren<TMPro.TMP_Text>().Where(t => t.text != "" && !t.GetComponentInParent<Button>()).Select(t => t.text)
                .Concat(p.GetComponentsInChildren<Button>().Select(b => "[" + (b.GetComponentInChildren<TMPro.TMP_Text>()?.text ?? b.name) + "] " + PathOf(b.transform))))));
    }
}
