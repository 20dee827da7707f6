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

        // The panels the game's UiManager shows by PanelType, each with the class that shows it.
        const string PanelTable = "PanelFirstLoading10:PanelFirstLoadingLoadGameData PanelLogin11:PanelFirstPanel "
            + "PanelGetOtpCode12:OtpPanel PanelPrivacyAndSecurity13:PanelPrivacyAndSecurity PanelVerifyOtp14:VerifyOtpCode "
            + "PanelGuest15:PanelGuest PanelMainMenu20:MainMenuPanel PanelGameInfo21:PanelGameInfo PanelContact22:ContactPanel "
            + "PopupRateUs23:RateUsPopup PanelTutorial80:TutorialPanel PanelRoom100:RoomPanel PanelRoomConfig102:RoomConfigPanel "
            + "PanelPresentRoom103:PresentRoomPanel PanelPresentList104:PresentListPanel PanelRunningGame110:RunningGamePanel "
            + "PanelEnterRunningGame111:PanelEnterRunningGame PanelQuickMatch130:PanelQuickMatch PanelUserProfile200:UserProfilePanel "
            + "PanelUserProfileEdit201:UserProfileEditPanel PanelUserProfilePicChoice203:UserProfilePicChoicePanel "
            + "PanelProfileUpdateUsername204:UserProfileUpdateUsernamePanel PanelProfileUpdatePhoneNumber205:UserProfileUpdatePhoneNumberPanel "
            + "PanelProfileUpdateEmail206:UserProfileUpdateEmailPanel PanelProfileFirstUpdate207:UserProfileFirstUpdatePanel "
            + "PanelProfileReferralCode208:UserProfileReferralCodePanel People:PanelPeopel PanelViewProfile:PanelViewProfile "
            + "Help:PanelSupport PanelContact:ContactPanel Panel_Setting:PanelSettingApplication Panel_SoundSetting:PanelSoundSetting "
            + "Panel_LanguageSetting:PanelLanguageSetting Store:PanelStore Achivement:PanelAchivement PanelListTicket:PanelTicketList "
            + "PanelCreateTicket:PanelCreateTicket";

        // The games' scenes, loaded by name (the catalog's game name): each scene's root objects, one per class, as
        // "SceneName:Class,Class"; the classes' references are wired as the first scene's are.
        static readonly string[] SceneTable =
        {
        };

        // What a scene object holds beyond its own class: "Class.field:Class,Class" puts those components on the GameObject
        // in that field of the scene's Class (the object of a prefab field is kept with the prefabs).
        static readonly string[] HeldTable =
        {
            "MainMenuPanel.shopPanel:SimpleShopManager", "SimpleShopManager.shopItemPrefab:ItemManager",
            "MainMenuPanel.coinLabelText:CurrencyTargetUI",
            "MainMenuPanel.dailyRewardPanel:DailyRewardPanel", "DailyRewardPanel.videoAdsPanel:VideoAdsPanel",
        };

        // The game's static fields that hold for one launch only (Class.field).
        const string LaunchGuards = "SelvoroAttributionAutoInstall.attempted PanelFirstLoadingLoadGameData.attributionSyncedUserId";

        // A scene component's inspector values (its lists' entries), as JSON: "Class:{...}".
        static readonly string[] SceneData =
        {
            "SimpleShopManager:{\"categories\":[{\"name\":\"Coins\",\"categoryId\":1},{\"name\":\"Gems\",\"categoryId\":2}]}",
            "VideoAdsPanel:{\"videoAdsElements\":[{},{},{},{},{}]}",
            "ChestChoicePanel:{\"chestImage\":[null]}",
            "CurrencyAnimationManager:{\"currencyItems\":[{\"currencyType\":0},{\"currencyType\":1},{\"currencyType\":2}]}",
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
                Type type = game.GetTypes().Concat(typeof(PelteRex.Domain.Attribution.AttributionConfig).Assembly.GetTypes()).First(t => typeof(ScriptableObject).IsAssignableFrom(t)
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
            // Each start is a launch: the once-a-launch guards start clear, as after Unity's domain reload, and so does the ad SDK.
            foreach (string[] guard in LaunchGuards.Split(' ').Select(g => g.Split('.')))
            {
                FieldInfo f = game.GetTypes().First(t => t.Name == guard[0]).GetField(guard[1], BindingFlags.Static | BindingFlags.NonPublic);
                f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
            }
            AdiveryUnity.Adivery.Reset();
            RunInitializers(false);
            roots.Clear();
            prefabs = new GameObject("[Prefabs]");
            prefabs.SetActive(false);
            Root("Main Camera", typeof(Camera)).tag = "MainCamera";
            Root("EventSystem", typeof(EventSystem));
            foreach (Type t in new[] { typeof(AnalyticsManager), typeof(AdiveryManager), typeof(SelvoroManager), typeof(SoundManager), typeof(PopupSoundManager),
                typeof(PopupManager), typeof(SocketBootstrap), typeof(NetworkConnectionCheck), typeof(InboxRedDotManager), typeof(InboxBannerAutoShower) })
                Root(t.Name, t);
            Root("CurrencyAnimationManager", typeof(RectTransform), typeof(CurrencyIconPool), typeof(CurrencyAnimationManager));
            GameObject canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas), typeof(UiManager));
            var panels = new List<PanelBase>();
            foreach (string[] entry in PanelTable.Split(' ').Select(e => e.Split(':')))
            {
                var go = new GameObject(entry[0], typeof(RectTransform));
                go.SetActive(false);
                go.transform.SetParent(canvas.transform, false);
                var panel = (PanelBase)Add(go, game.GetType(entry[1], true));
                panel.typePanel = Enum.Parse<PanelType>(entry[0]);
                panels.Add(panel);
            }
            UiManager ui = canvas.GetComponent<UiManager>();
            ui.Panels = panels.ToArray();
            ui.FirstShowingPanel = PanelType.PanelFirstLoading10;
            Hold();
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
            return go.GetComponent(type) ?? Given(go.AddComponent(type));
        }

        // Fills the null serialized fields of the project's own types as a scene holds them: an asset from the
        // settings, the scene's component of that type, a prefab (a GameObject holding the component) for a
        // prefab field, else a child object holding the component; [Serializable] classes are wired within.
        static void Wire(object target, Component owner, Queue<Component> queue, int depth)
        {
            for (Type t = target.GetType(); t != null && t.Assembly != engine && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.FieldType.Assembly == engine) continue;
                    object value = f.GetValue(target);
                    Type type = f.FieldType;
                    if (typeof(ScriptableObject).IsAssignableFrom(type))
                    { if (!(value as UObject)) f.SetValue(target, Asset(type)); }
                    else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !(value as UObject))
                        f.SetValue(target, Reference(type, f.Name, owner, queue));
                    else if (value != null && depth < 3 && type.IsClass && type.IsSerializable && !type.IsArray && !type.IsGenericType && type != typeof(string))
                        Wire(value, owner, queue, depth + 1);
                    else if (value is System.Collections.IList list && depth < 3)
                        foreach (object e in list)
                            if (e != null && !(e is UObject) && !(e is string) && e.GetType().IsClass && e.GetType().IsSerializable) Wire(e, owner, queue, depth + 1);
                }
        }

        static void Hold()
        {
            foreach (string[] entry in HeldTable.Select(e => e.Split(':')))
            {
                string[] at = entry[0].Split('.');
                Component owner = roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).FirstOrDefault(c => c.GetType().Name == at[0]);
                object held = owner ? owner.GetType().GetField(at[1], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(owner) : null;
                GameObject go = held as GameObject ?? (held as Component)?.gameObject;
                if (!go) continue;
                if (at[1].ToLowerInvariant().Contains("prefab")) go.transform.SetParent(prefabs.transform, false);
                foreach (string t in entry[1].Split(',')) Add(go, game.GetType(t, true));
            }
        }

        // Gives a component its inspector values from SceneData, then the engine's placeholders within them.
        static Component Given(Component c)
        {
            string json = SceneData.FirstOrDefault(e => e.StartsWith(c.GetType().Name + ":"));
            if (json == null) return c;
            JsonUtility.FromJsonOverwrite(json = json.Substring(c.GetType().Name.Length + 1), c);
            // The engine's JsonUtility takes no asset references: a list of assets gets as many (blank) entries as given.
            foreach (Newtonsoft.Json.Linq.JProperty p in Newtonsoft.Json.Linq.JObject.Parse(json).Properties())
                if (c.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is { FieldType: { IsArray: true } t } f
                    && typeof(UObject).IsAssignableFrom(t.GetElementType()))
                    f.SetValue(c, Array.CreateInstance(t.GetElementType(), ((Newtonsoft.Json.Linq.JArray)p.Value).Count));
            engine.GetType("UnityEngine.Placeholders").GetMethod("FillGiven", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { c });
            return c;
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

        static Component Reference(Type type, string field, Component owner, Queue<Component> queue)
        {
            Component found = roots.SelectMany(r => r.GetComponentsInChildren<Component>(true)).FirstOrDefault(type.IsInstanceOfType);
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
