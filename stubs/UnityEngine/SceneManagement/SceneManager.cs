// Stand-in for UnityEngine.SceneManagement: keeps the loaded scenes and raises the scene events. There are no
// scene files: when a scene loads, the host's SceneBuilder creates its root objects (the start does this).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal int id;
        public int handle => id;
        public string name => SceneManager.Info(id)?.Name;
        /// <summary>
        /// The path is built from the name alone; Unity gives the real path of the scene asset.
        /// </summary>
        public string path => name == null ? null : "Assets/Scenes/" + name + ".unity";
        public int buildIndex => SceneManager.Info(id)?.BuildIndex ?? -1;
        public bool isLoaded => SceneManager.Info(id)?.Loaded ?? false;
        public int rootCount => GetRootGameObjects().Length;
        public bool IsValid() => SceneManager.Info(id) != null;
        public GameObject[] GetRootGameObjects()
        {
            int h = id;
            return GameObject.All.Where(g => g.transform.parent == null && g.sceneHandle == h).ToArray();
        }
        public bool Equals(Scene other) => id == other.id;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => id;
        public static bool operator ==(Scene a, Scene b) => a.id == b.id;
        public static bool operator !=(Scene a, Scene b) => a.id != b.id;
    }

    public static class SceneManager
    {
        internal sealed class SceneInfo { public int Handle; public string Name; public int BuildIndex; public bool Loaded; }
        static readonly List<SceneInfo> scenes = new List<SceneInfo>();
        static readonly List<string> buildScenes = new List<string>();
        static int nextHandle = 1, activeHandle;
        internal static int DontDestroyHandle = -1;

        /// <summary>The host's part: creates the root objects of a scene as it loads (its name is given).</summary>
        public static Action<string> SceneBuilder { get; set; }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static int sceneCount => scenes.Count(s => s.Loaded);
        public static int loadedSceneCount => sceneCount;
        public static int sceneCountInBuildSettings => buildScenes.Count;

        /// <summary>The host's part: the scenes of the build, in build-index order.</summary>
        public static void SetBuildScenes(params string[] names) { buildScenes.Clear(); buildScenes.AddRange(names); }

        internal static SceneInfo Info(int handle) => scenes.FirstOrDefault(s => s.Handle == handle);
        /// <summary>The host's part: names the first scene, the one the program starts in.</summary>
        public static void NameFirstScene(string name) { GetActiveScene(); scenes.First(s => s.Loaded).Name = name; }
        internal static Scene GetSceneByHandle(int handle) => new Scene { id = handle };

        public static Scene GetActiveScene()
        {
            if (activeHandle == 0) activeHandle = Create("Main").Handle;
            return new Scene { id = activeHandle };
        }
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            Scene old = GetActiveScene();
            activeHandle = scene.handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) throw new ArgumentException("Only root GameObjects can be moved to a scene.");
            go.sceneHandle = scene.handle;
        }
        public static Scene GetSceneAt(int index) => new Scene { id = scenes.Where(s => s.Loaded).ElementAt(index).Handle };
        public static Scene GetSceneByName(string name) => new Scene { id = scenes.FirstOrDefault(s => s.Loaded && s.Name == name)?.Handle ?? 0 };
        public static Scene GetSceneByBuildIndex(int index) => new Scene { id = scenes.FirstOrDefault(s => s.Loaded && s.BuildIndex == index)?.Handle ?? 0 };

        static SceneInfo Create(string name)
        {
            var info = new SceneInfo { Handle = nextHandle++, Name = name, BuildIndex = buildScenes.IndexOf(name), Loaded = true };
            scenes.Add(info);
            return info;
        }

        static string NameOf(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= buildScenes.Count) throw new ArgumentException("Scene with build index " + buildIndex + " is not in the build");
            return buildScenes[buildIndex];
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        // As in Unity, the load happens at the start of the next frame.
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        /// <summary>
        /// Any name loads, through SceneBuilder; Unity refuses a scene that is not in the build
        /// settings.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new SceneOperation();
            void TryLoad()
            {
                if (!op.allowSceneActivation) { op.Progress(0.9f); EngineHost.Post(TryLoad); return; }
                Load(sceneName, mode);
                op.Finish();
            }
            EngineHost.Post(TryLoad);
            return op;
        }

        sealed class SceneOperation : AsyncOperation
        {
            public void Progress(float p) => progress = p;
            public void Finish() => Complete();
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneInfo s in scenes.Where(s => s.Loaded).ToArray()) Unload(s);
            SceneInfo info = Create(sceneName);
            int previous = activeHandle;
            // Even in Additive mode the new scene is active while SceneBuilder runs, so
            // GetActiveScene returns it in whatever that triggers; Unity leaves the active scene
            // unchanged on an additive load.
            activeHandle = info.Handle;
            Time.levelLoadTime = Time.time;
            SceneBuilder?.Invoke(sceneName);
            Scene scene = new Scene { id = info.Handle };
            if (mode == LoadSceneMode.Additive && previous != 0) activeHandle = previous;
            else activeSceneChanged?.Invoke(new Scene { id = previous }, scene);
            sceneLoaded?.Invoke(scene, mode);
        }

        static void Unload(SceneInfo s)
        {
            foreach (GameObject root in new Scene { id = s.Handle }.GetRootGameObjects()) EngineHost.DestroyNow(root);
            s.Loaded = false;
            sceneUnloaded?.Invoke(new Scene { id = s.Handle });
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        // The scene leaves the loaded scenes at the call (sceneCount, GetSceneAt, isLoaded), so what the caller does next sees
        // the scenes that stay; its objects are destroyed, and sceneUnloaded raised, at the next frame.
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var op = new SceneOperation();
            SceneInfo s = Info(scene.handle);
            bool unload = s != null && s.Loaded;
            // The last loaded scene and the active scene unload too, and activeHandle keeps naming
            // the unloaded scene; Unity refuses to unload the last scene and makes another loaded
            // scene active.
            if (unload) s.Loaded = false;
            EngineHost.Post(() => { if (unload) Unload(s); op.Finish(); });
            return op;
        }
    }
}
