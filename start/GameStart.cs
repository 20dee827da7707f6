// The program's start: the host's part for the first scene on the engine stand-in. It sets the engine's
// paths, loads the settings assets (plain JSON in Settings/), runs the [RuntimeInitializeOnLoadMethod]
// methods in Unity's order, creates the first scene's objects, wires the references a scene would hold
// and runs the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UObject = UnityEngine.Object;

namespace ProgramStart
{
    public static class GameStart
    {
        static readonly Assembly game = typeof(SelvoroManager).Assembly, engine = typeof(UObject).Assembly;
        static readonly Dictionary<Type, ScriptableObject> assets = new Dictionary<Type, ScriptableObject>();
        static readonly List<GameObject> roots = new List<GameObject>();
        static GameObject prefabs;

        // The panels the game's UiManager shows by PanelType, each with the class that shows it (then the classes of the
        // parts it holds, each on a child object: "Type:Class,Part").
        const string PanelTable = "PanelFirstLoading10:PanelFirstLoadingLoadGameData PanelLogin11:PanelFirstPanel "
            + "PanelGetOtpCode12:OtpPanel PanelPrivacyAndSecurity13:PanelPrivacyAndSecurity PanelVerifyOtp14:VerifyOtpCode "
            + "PanelGuest15:PanelGuest PanelMainMenu20:MainMenuPanel PanelGameInfo21:PanelGameInfo PanelContact22:ContactPanel "
            + "PopupRateUs23:RateUsPopup PanelTutorial80:TutorialPanel PanelRoom100:RoomPanel PanelRoomConfig102:RoomConfigPanel "
            + "PanelPresentRoom103:PresentRoomPanel PanelPresentList104:PresentListPanel PanelRunningGame110:RunningGamePanel "
            + "PanelEnterRunningGame111:PanelEnterRunningGame PanelQuickMatch130:PanelQuickMatch PanelUserProfile200:UserProfilePanel "
            + "PanelUserProfileEdit201:UserProfileEditPanel PanelUserProfilePicChoice203:UserProfilePicChoicePanel,ProfilePicturesListView "
            + "PanelProfileUpdateUsername204:UserProfileUpdateUsernamePanel PanelProfileUpdatePhoneNumber205:UserProfileUpdatePhoneNumberPanel "
            + "PanelProfileUpdateEmail206:UserProfileUpdateEmailPanel PanelProfileFirstUpdate207:UserProfileFirstUpdatePanel "
            + "PanelProfileReferralCode208:UserProfileReferralCodePanel People:PanelPeopel PanelViewProfile:PanelViewProfile "
            + "Help:PanelSupport PanelContact:ContactPanel Panel_Setting:PanelSettingApplication Panel_SoundSetting:PanelSoundSetting "
            + "Panel_LanguageSetting:PanelLanguageSetting Store:PanelStore Achivement:PanelAchivement PanelListTicket:PanelTicketList "
            + "PanelCreateTicket:PanelCreateTicket ChatRoom:SocialUIManager";

        // Fields of an engine type on whose object (or, for a prefab, its copies) the code asks for a component: "Class.field:Component"
        // (a list: "Class.field:Component,Component", or "Component*count"). A panel's object is inactive until the code shows it.
        const string HeldTable = "ChatPageController.myMessagePrefab:UIKit.Samples.ChatCell ChatPageController.otherMessagePrefab:UIKit.Samples.ChatCell "
            + "ChatPageController.profileImage:ProfileImage ChatPageController.scrollToBottomButton:UnityEngine.UI.Button ConversationUIItem.avatarImage:ProfileImage "
            + "IncomingRequestsPageManager.requestRowPrefab:FriendListItemView PanelPeopel.ChildPanels:FriendPageManager,IncomingRequestsPageManager,FriendPageManager "
            + "MainMenuPanel.inboxPanel:InboxViewController InboxViewController.inboxItemPrefab:InboxItemUI MainMenuPanel.dailyRewardPanel:DailyRewardPanel "
            + "DailyRewardPanel.dailyCalenderPanel:DailyCalendarPanelController DailyRewardPanel.miningCoinPanel:CoinMiningView DailyRewardPanel.inviteFriendPanel:ReferralController "
            + "DailyCalendarPanelController.blocks:DailyCalendarDayBlockView*14";

        // The games' scenes, loaded by name (the catalog's game name): each scene's root objects, one per class, as
        // "SceneName:Class,Class"; the classes' references are wired as the first scene's are.
        static readonly string[] SceneTable =
        {
        };

        /// <summary>The engine's paths (the player's data under dataFolder), the Resources root and the settings assets.</summary>
        public static void Configure(string dataFolder)
        {
            string shipped = AppContext.BaseDirectory;
            Application.SetPaths(Path.Combine(dataFolder, "persistent"), Path.Combine(shipped, "StreamingAssets"), shipped);
            Resources.Root = Path.Combine(shipped, "Resources");
            assets.Clear();
            foreach (string file in Directory.GetFiles(Path.Combine(shipped, "Settings"), "*.json"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                Type type = game.GetTypes().First(t => typeof(ScriptableObject).IsAssignableFrom(t)
                    && (t.Name == name || t.GetCustomAttribute<CreateAssetMenuAttribute>()?.fileName == name));
                ScriptableObject asset = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
                asset.name = name;
                assets[type] = asset;
            }
        }

        public static T Asset<T>() where T : ScriptableObject => (T)assets.GetValueOrDefault(typeof(T));

        /// <summary>Runs the initializers and creates, wires and wakes the first scene's objects.</summary>
        public static void BuildFirstScene(Action<NetworkConfigAsset> adjustNetwork = null)
        {
            EngineHost.Install();
            adjustNetwork?.Invoke(Asset<NetworkConfigAsset>());
            // The support chat's service (Goftino) answers from the game server's stand-in: its host is pointed there.
            UnityEngine.Networking.UnityWebRequest.HostRedirects["api.goftino.com"] = Asset<NetworkConfigAsset>().FullWebApiUrl;
            RunInitializers(false);
            roots.Clear();
            prefabs = new GameObject("[Prefabs]");
            prefabs.SetActive(false);
            Root("Main Camera", typeof(Camera)).tag = "MainCamera";
            Root("EventSystem", typeof(EventSystem));
            foreach (Type t in new[] { typeof(AnalyticsManager), typeof(SelvoroManager), typeof(SoundManager), typeof(PopupSoundManager),
                typeof(PopupManager), typeof(SocketBootstrap), typeof(NetworkConnectionCheck), typeof(InboxRedDotManager), typeof(InboxBannerAutoShower), typeof(FriendController), typeof(GoftinoNetwork) })
                Root(t.Name, t);
            GameObject canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas), typeof(UiManager));
            var panels = new List<PanelBase>();
            foreach (string[] entry in PanelTable.Split(' ').Select(e => e.Split(':')))
            {
                var go = new GameObject(entry[0], typeof(RectTransform));
                go.SetActive(false);
                go.transform.SetParent(canvas.transform, false);
                string[] classes = entry[1].Split(',');
                var panel = (PanelBase)Add(go, game.GetType(classes[0], true));
                foreach (string part in classes.Skip(1)) Add(Child(go.transform, part), game.GetType(part, true));
                panel.typePanel = Enum.Parse<PanelType>(entry[0]);
                panels.Add(panel);
            }
            UiManager ui = canvas.GetComponent<UiManager>();
            ui.Panels = panels.ToArray();
            ui.FirstShowingPanel = PanelType.PanelFirstLoading10;
            // The direct-message socket events' handler, a scene object beside the chat panel it hands them to.
            Root(nameof(SocketChatManager), typeof(SocketChatManager));
            var queue = new Queue<Component>(roots.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)));
            while (queue.Count > 0) { Component c = queue.Dequeue(); Wire(c, c, queue, 0); }
            ShapeMainMenu(ui.Panels.OfType<MainMenuPanel>().First());
            foreach (GameObject root in roots) root.SetActive(true);
            RunInitializers(true);
            UnityEngine.SceneManagement.SceneManager.SceneBuilder = BuildScene;
        }

        /// <summary>Creates, wires and wakes a game scene's root objects as it loads (none for a scene the table lacks).</summary>
        public static void BuildScene(string name)
        {
            string[] entry = SceneTable.Select(e => e.Split(':')).FirstOrDefault(e => e[0] == name);
            if (entry == null) { Debug.LogWarning("[Start] no scene " + name); return; }
            roots.RemoveAll(r => !r);
            var made = entry[1].Split(',').Select(t => Root(t, game.GetType(t, true))).ToList();
            var queue = new Queue<Component>(made.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>(true)));
            while (queue.Count > 0) { Component c = queue.Dequeue(); Wire(c, c, queue, 0); }
            foreach (GameObject root in made) root.SetActive(true);
        }

        /// <summary>Destroys every object (the scene's and those the code made), then runs frames for two seconds so that
        /// the awaits still pending from that scene (e.g. the inbox banners' 1.5 s delay) end before the next start.</summary>
        public static void Unload()
        {
            foreach (Transform t in UObject.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (t && t.parent == null) UObject.DestroyImmediate(t.gameObject);
            float until = Time.realtimeSinceStartup + 2f;
            EngineHost.RunUntil(() => Time.realtimeSinceStartup > until);
        }

        public static int Main(string[] args)
        {
            Configure(args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Program"));
            BuildFirstScene();
            bool quit = false;
            Application.quitting += () => quit = true;
            new System.Threading.Thread(() => { for (string line; (line = Console.ReadLine()) != null;) { string l = line; EngineHost.Post(() => Press(l)); } }) { IsBackground = true }.Start();
            string shown = "";
            EngineHost.RunUntil(() =>
            {
                string now = UiManager.Instance ? string.Join(", ", UiManager.Instance.Panels.Where(p => p.gameObject.activeSelf).Select(p => p.typePanel)) : "";
                if (now != shown) Debug.Log("[Start] panels shown: " + (shown = now));
                return quit;
            }, int.MaxValue);
            return 0;
        }

        // The player's input from the console: "click <object path>" presses a button or turns a toggle on,
        // "type <object path> <text>" fills an input field, "quit" quits (e.g. click Canvas/PanelProfileFirstUpdate207/setButton).
        static void Press(string line)
        {
            string[] part = line.Trim().Split(' ', 3);
            GameObject go = part.Length > 1 ? GameObject.Find(part[1]) : null;
            if (part[0] == "quit") Application.Quit();
            else if (!go) Debug.LogWarning("[Start] no active object " + (part.Length > 1 ? part[1] : "(give a path)"));
            else if (part[0] == "click" && go.GetComponent<UnityEngine.UI.Button>() is { } button) button.onClick.Invoke();
            else if (part[0] == "click" && go.GetComponent<UnityEngine.UI.Toggle>() is { } toggle) toggle.isOn = true;
            else if (part[0] == "type" && go.GetComponent<UnityEngine.UI.InputField>() is { } field) field.text = part.Length > 2 ? part[2] : "";
        }

        static void RunInitializers(bool afterSceneLoad)
        {
            var methods = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null && (x.a.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == afterSceneLoad).OrderBy(x => x.a.loadType);
            foreach ((MethodInfo m, _) in methods) m.Invoke(null, null);
        }

        // A root object, inactive until the scene is wired.
        static GameObject Root(string name, params Type[] types)
        {
            var go = new GameObject(name, types.Where(typeof(Transform).IsAssignableFrom).ToArray());
            go.SetActive(false);
            foreach (Type t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) Add(go, t);
            roots.Add(go);
            return go;
        }

        static Component Add(GameObject go, Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
                if (!go.GetComponent(r.m_Type0)) go.AddComponent(r.m_Type0);
            return go.GetComponent(type) ?? go.AddComponent(type);
        }

        // Fills the null serialized fields of the project's own types as a scene holds them: an asset from the
        // settings, the scene's component of that type, a prefab (a GameObject holding the component) for a
        // prefab field, else a child object holding the component; [Serializable] classes are wired within.
        static void Wire(object target, Component owner, Queue<Component> queue, int depth)
        {
            for (Type t = target.GetType(); t != null && t.Assembly != engine && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    string held = HeldTable.Split(' ').FirstOrDefault(e => e.StartsWith(t.Name + "." + f.Name + ":"));
                    if (held != null)
                    {
                        Component[] made = held.Split(':')[1].Split(',').SelectMany(n => Enumerable.Repeat(n.Split('*')[0], n.Contains('*') ? int.Parse(n.Split('*')[1]) : 1))
                            .Select(n => Reference(game.GetType(n) ?? engine.GetType(n, true), f.Name, owner, queue, true)).ToArray();
                        if (f.Name.EndsWith("Panel") || f.Name.EndsWith("Panels")) foreach (Component c in made) c.gameObject.SetActive(false);
                        object set = f.FieldType == typeof(GameObject) ? made[0].gameObject : made[0];
                        if (typeof(System.Collections.IList).IsAssignableFrom(f.FieldType))
                        {
                            var list = (System.Collections.IList)Activator.CreateInstance(f.FieldType);
                            foreach (Component c in made) list.Add(f.FieldType.GetGenericArguments()[0] == typeof(GameObject) ? c.gameObject : c);
                            set = list;
                        }
                        f.SetValue(target, set);
                        continue;
                    }
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.FieldType.Assembly == engine) continue;
                    object value = f.GetValue(target);
                    Type type = f.FieldType;
                    if (typeof(ScriptableObject).IsAssignableFrom(type))
                    { if (!(value as UObject)) f.SetValue(target, Asset(type)); }
                    else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !(value as UObject))
                        f.SetValue(target, Reference(type, f.Name, owner, queue));
                    else if (value != null && depth < 3 && type.IsClass && type.IsSerializable && !type.IsArray && !type.IsGenericType && type != typeof(string))
                        Wire(value, owner, queue, depth + 1);
                }
        }

        // What the main menu's scene objects hold without art: each tab toggle its three graphics (the icon is the
        // third) and each tab panel its content with the CanvasGroup that is faded.
        static void ShapeMainMenu(MainMenuPanel menu)
        {
            foreach (FieldInfo f in typeof(MainMenuPanel).GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (f.GetValue(menu) is UnityEngine.UI.Toggle toggle)
                    while (toggle.transform.childCount < 3) Child(toggle.transform, "Graphic" + toggle.transform.childCount);
                else if (f.GetValue(menu) is GameObject tab && f.Name.EndsWith("Panel") && tab.transform.childCount == 0)
                    Child(tab.transform, "Content").AddComponent<CanvasGroup>();
        }

        static GameObject Child(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        static ScriptableObject Asset(Type type) => assets.GetValueOrDefault(type);

        static Component Reference(Type type, string field, Component owner, Queue<Component> queue, bool own = false)
        {
            Component found = own ? null : roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).FirstOrDefault(type.IsInstanceOfType);
            if (found) return found;
            bool prefab = field.ToLowerInvariant().Contains("prefab");
            var go = new GameObject(prefab ? type.Name : field, typeof(RectTransform));
            go.SetActive(false);
            go.transform.SetParent(prefab ? prefabs.transform : owner.transform, false);
            Component made = Add(go, type);
            // Part of a panel or a prefab it is active; one that a manager shows is inactive until the code shows it.
            go.SetActive(prefab || owner.GetComponentInParent<PanelBase>(true) || owner.transform.root == prefabs.transform);
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) queue.Enqueue(mb);
            return made;
        }
    }
}
