// Stand-in of the Unity engine: the player loop that Unity runs (Engine), and the static services
// the game reads: Time, Input, Debug, Application, Screen, PlayerPrefs, Resources, settings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>
    /// Unity's part: wakes objects, runs the frames (Start, FixedUpdate, Update, LateUpdate,
    /// coroutines, invokes, destruction, scene loads) and hands input to the scene. The start
    /// program and the tests drive it.
    /// </summary>
    public static class Engine
    {
        internal class Invocation
        {
            public MonoBehaviour owner;
            public string methodName;
            public float time;
        }

        internal static List<GameObject> gameObjects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static List<Invocation> invokes = new List<Invocation>();
        internal static float time, unscaledTime, timeScale = 1;
        internal static bool inFixedStep;
        internal static HashSet<string> keys = new HashSet<string>();
        internal static HashSet<string> keysDown = new HashSet<string>();
        internal static HashSet<string> keysUp = new HashSet<string>();
        static float fixedAccumulator;
        static string pendingScene;
        static GameObject prefabHolder;
        static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

        public const float fixedDeltaTime = 0.02f;
        /// <summary>Real seconds one frame takes.</summary>
        public static float frameTime = 1f / 60f;
        public static int screenWidth = 1080;
        public static Vector3 mousePosition;
        public static SystemLanguage systemLanguage = SystemLanguage.English;
        public static bool logToConsole = true;
        /// <summary>Errors and exceptions logged since the last Reset.</summary>
        public static List<string> errors = new List<string>();
        /// <summary>Builds the named scene; set by the start program.</summary>
        public static Action<string> sceneLoader;
        /// <summary>Makes the asset at a Resources path (a prefab or art), or null; set by the start program.</summary>
        public static Func<string, Object> assetProvider;

        /// <summary>An empty prefab object: kept out of the scene, copied by Instantiate.</summary>
        public static GameObject NewPrefab(string name)
        {
            if (!prefabHolder)
            {
                prefabHolder = new GameObject("Prefabs");
                prefabHolder.SetActive(false);
            }
            GameObject go = new GameObject(name);
            go.transform.SetParent(prefabHolder.transform);
            return go;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void RunSeconds(float seconds)
        {
            RunFrames(Mathf.CeilToInt(seconds / frameTime));
        }

        public static void Frame()
        {
            float delta = frameTime * timeScale;
            time += delta;
            unscaledTime += frameTime;
            RunStarts();
            fixedAccumulator += delta;
            // Runs as many fixed steps as the scaled time has built up, with no cap like Unity's
            // Time.maximumDeltaTime, so a large timeScale gives many FixedUpdate calls in one
            // frame.
            while (fixedAccumulator >= fixedDeltaTime - 1e-6f)
            {
                fixedAccumulator -= fixedDeltaTime;
                inFixedStep = true;
                CallAll("FixedUpdate");
                Resume(typeof(WaitForFixedUpdate));
                inFixedStep = false;
            }
            RunStarts();
            CallAll("Update");
            Resume(null);
            foreach (Invocation i in invokes.Where(i => i.time <= time).ToList())
            {
                invokes.Remove(i);
                if (i.owner) Call(i.owner, i.methodName, null);
            }
            CallAll("LateUpdate");
            Resume(typeof(WaitForEndOfFrame));
            keysDown.Clear();
            keysUp.Clear();
            foreach (Object o in destroyQueue.ToList()) DestroyNow(o);
            destroyQueue.Clear();
            if (pendingScene != null)
            {
                string scene = pendingScene;
                pendingScene = null;
                foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null && g != prefabHolder).ToList()) DestroyNow(go);
                sceneLoader(scene);
            }
        }

        /// <summary>Destroys everything and starts a new app session (tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null).ToList()) DestroyNow(go);
            gameObjects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            invokes.Clear();
            keys.Clear();
            keysDown.Clear();
            keysUp.Clear();
            errors.Clear();
            Resources.Clear();
            prefabHolder = null;
            pendingScene = null;
            time = unscaledTime = fixedAccumulator = 0;
            timeScale = 1;
            mousePosition = Vector3.zero;
            Audio.AudioMixerSnapshot.current = null;
            QualitySettings.level = 0;
            RenderSettings.fog = true;
            Facebook.Unity.FB.events.Clear();
            TapticPlugin.TapticManager.impacts.Clear();
            YumiMediationSDK.Api.YumiRewardVideoAd.Instance = new YumiMediationSDK.Api.YumiRewardVideoAd();
            YumiMediationSDK.Api.YumiInterstitialAd.shown = 0;
            YumiMediationSDK.Api.YumiBannerView.last = null;
            Device.NotificationCenter.CancelAll();
            Purchasing.UnityPurchasing.payNext = false;
        }

        /// <summary>Closes the app: OnApplicationQuit on every object, PlayerPrefs saved.</summary>
        public static void Quit()
        {
            foreach (MonoBehaviour mb in behaviours.ToList()) Call(mb, "OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        public static void SetKey(string key, bool pressed)
        {
            if (pressed && keys.Add(key)) keysDown.Add(key);
            if (!pressed && keys.Remove(key)) keysUp.Add(key);
        }

        public static void PointerDown(GameObject target)
        {
            // Handlers run only on the target object's own components and never bubble to its
            // parents, unlike Unity's input module, which walks up the hierarchy to the first
            // object with a pointer-down handler.
            foreach (IPointerDownHandler h in target.components.OfType<IPointerDownHandler>()) h.OnPointerDown(new PointerEventData());
        }

        public static void PointerUp(GameObject target)
        {
            foreach (IPointerUpHandler h in target.components.OfType<IPointerUpHandler>()) h.OnPointerUp(new PointerEventData());
        }

        /// <summary>Calls a message (OnTriggerEnter, OnApplicationFocus ...) on each script of the object.</summary>
        public static void SendMessage(GameObject target, string message, object value = null)
        {
            // Sends even to an inactive object and says nothing when no script has the method,
            // whereas Unity's GameObject.SendMessage skips inactive objects and by default logs an
            // error when no receiver is found.
            foreach (MonoBehaviour mb in target.components.OfType<MonoBehaviour>().ToList()) Call(mb, message, value);
        }

        internal static void LoadScene(string name) { pendingScene = name; }

        internal static void Register(MonoBehaviour mb) { behaviours.Add(mb); }

        internal static void Activate(MonoBehaviour mb)
        {
            if (!mb.awake)
            {
                mb.awake = true;
                Deserialize(mb);
                Call(mb, "Awake", null);
            }
            if (mb.enabled && mb.alive && mb.gameObject.activeInHierarchy) Call(mb, "OnEnable", null);
        }

        internal static void HierarchyActivationChanged(Transform root, bool active)
        {
            foreach (Component c in root.gameObject.components.ToList())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || !mb.alive) continue;
                if (active)
                {
                    Activate(mb);
                }
                else if (mb.awake)
                {
                    mb.StopAllCoroutines();
                    if (mb.enabled) Call(mb, "OnDisable", null);
                }
            }
            foreach (Transform child in root.children.ToList())
            {
                if (child.gameObject.activeSelf) HierarchyActivationChanged(child, active);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            GameObject go = o as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
                if (go.transform.parentValue != null) go.transform.parentValue.children.Remove(go.transform);
                gameObjects.Remove(go);
                go.destroyed = true;
                return;
            }
            MonoBehaviour mb = o as MonoBehaviour;
            if (mb != null)
            {
                if (mb.awake && mb.enabled && mb.gameObject.activeInHierarchy) Call(mb, "OnDisable", null);
                if (mb.awake) Call(mb, "OnDestroy", null);
                mb.StopAllCoroutines();
                invokes.RemoveAll(i => i.owner == mb);
                behaviours.Remove(mb);
            }
            Component comp = o as Component;
            if (comp != null && !(comp is Transform)) comp.gameObject.components.Remove(comp);
            o.destroyed = true;
        }

        /// <summary>
        /// As Unity's loader does, serialized fields (public or [SerializeField]) left null read as an
        /// empty string, list or array.
        /// </summary>
        static void Deserialize(MonoBehaviour mb)
        {
            foreach (FieldInfo f in Cloner.AllFields(mb.GetType()))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly || f.IsInitOnly || f.GetValue(mb) != null) continue;
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(mb, "");
                else if (t.IsArray) f.SetValue(mb, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(mb, Activator.CreateInstance(t));
            }
        }

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (!mb.started && Runs(mb))
                {
                    mb.started = true;
                    Call(mb, "Start", null);
                }
            }
        }

        static bool Runs(MonoBehaviour mb)
        {
            return mb.alive && !mb.pendingDestroy && !mb.gameObject.pendingDestroy && mb.awake && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (mb.started && Runs(mb)) Call(mb, message, null);
            }
        }

        internal static void Send(MonoBehaviour mb, string message) { Call(mb, message, null); }

        static void Call(MonoBehaviour mb, string message, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), message);
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new object[] { value });
                if (result is IEnumerator) mb.StartCoroutine((IEnumerator)result);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + "." + name;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            }
            methods[key] = m;
            return m;
        }

        internal static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    Stop(c);
                    return;
                }
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator)
                {
                    c.stack.Push((IEnumerator)y);
                    continue;
                }
                c.waitingFor = y;
                if (y is WaitForSeconds) c.resumeTime = time + ((WaitForSeconds)y).seconds;
                return;
            }
        }

        internal static void Stop(Coroutine c)
        {
            c.done = true;
            c.owner.coroutines.Remove(c);
        }

        static void Resume(Type phase)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                foreach (Coroutine c in mb.coroutines.ToList())
                {
                    if (!c.done && Ready(c, phase)) Advance(c);
                }
            }
        }

        static bool Ready(Coroutine c, Type phase)
        {
            object w = c.waitingFor;
            if (phase != null) return w != null && w.GetType() == phase;
            if (w == null) return true;
            if (w is WaitForSeconds) return time >= c.resumeTime;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is Coroutine) return ((Coroutine)w).done;
            return !(w is WaitForEndOfFrame) && !(w is WaitForFixedUpdate);
        }
    }

    public static class Time
    {
        public static float time { get { return Engine.time; } }
        public static float deltaTime { get { return Engine.inFixedStep ? Engine.fixedDeltaTime : Engine.frameTime * Engine.timeScale; } }
        public static float unscaledDeltaTime { get { return Engine.frameTime; } }
        public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
    }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; }
        public static Vector3 mousePosition { get { return Engine.mousePosition; } }
        public static bool GetKey(string name) { return Engine.keys.Contains(name); }
        public static bool GetKeyDown(string name) { return Engine.keysDown.Contains(name); }
        public static bool GetKeyUp(string name) { return Engine.keysUp.Contains(name); }
    }

    public static class Debug
    {
        /// <summary>
        /// Always false in this stub, while in Unity it is true in the editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { Write(message); }
        public static void Log(object message, Object context) { Write(message); }
        public static void LogWarning(object message) { Write("Warning: " + message); }
        public static void LogWarning(object message, Object context) { Write("Warning: " + message); }
        public static void LogError(object message) { Error("Error: " + message); }
        public static void LogError(object message, Object context) { Error("Error: " + message); }
        public static void LogException(Exception e) { Error("Exception: " + e); }
        public static void LogException(Exception e, Object context) { Error("Exception: " + e); }

        static void Write(object message)
        {
            if (Engine.logToConsole) Console.WriteLine(message);
        }

        static void Error(string message)
        {
            Engine.errors.Add(message);
            Write(message);
        }
    }

    public static class Application
    {
        public static bool isEditor { get { return false; } }
        /// <summary>
        /// The platform, product name and version are fixed values here, where Unity reports the
        /// running platform and the project's player settings.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string productName { get { return "Game"; } }
        public static string version { get { return "1.0"; } }
        /// <summary>
        /// Both properties only store what is set: frame pacing comes from Engine.frameTime, not
        /// from targetFrameRate.
        /// </summary>
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; }
        public static SystemLanguage systemLanguage { get { return Engine.systemLanguage; } }
        /// <summary>
        /// An Assets folder under the working directory, as in the editor, where a built Unity
        /// player points at its data folder.
        /// </summary>
        public static string dataPath { get { return Path.Combine(Directory.GetCurrentDirectory(), "Assets"); } }

        /// <summary>The folder named by GAME_DATA_PATH, else the user's local application data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }

    public enum RuntimePlatform { LinuxPlayer, IPhonePlayer, OSXPlayer }

    public enum SystemLanguage { Chinese, English, French, German, Italian, Japanese, Korean, Portuguese, Russian, Spanish, Swedish }

    public static class Screen
    {
        public static int width { get { return Engine.screenWidth; } }
    }

    /// <summary>
    /// Kept in PlayerPrefs.json under Application.persistentDataPath, written on every change.
    /// </summary>
    public static class PlayerPrefs
    {
        class Store
        {
            /// <summary>
            /// Ints, floats and strings sit in separate maps, so one key can hold a value of each
            /// type at once, while Unity keeps one value per key and a Set of another type replaces
            /// it.
            /// </summary>
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string loadedPath;

        static Store Prefs
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (path != loadedPath)
                {
                    loadedPath = path;
                    store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
                }
                return store;
            }
        }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { int v; return Prefs.ints.TryGetValue(key, out v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { float v; return Prefs.floats.TryGetValue(key, out v) ? v : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { string v; return Prefs.strings.TryGetValue(key, out v) ? v : defaultValue; }

        public static void SetInt(string key, int value) { Prefs.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { Prefs.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { Prefs.strings[key] = value; Save(); }

        public static void DeleteAll()
        {
            store = new Store();
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), JsonSerializer.Serialize(Prefs));
        }
    }

    /// <summary>
    /// Assets by path: what Engine.assetProvider makes (kept once made), and a blank placeholder
    /// for art (Sprite, AudioClip, Font) that has none.
    /// </summary>
    public static class Resources
    {
        static Dictionary<string, Object> assets = new Dictionary<string, Object>();

        internal static void Clear() { assets.Clear(); }

        public static Object Load(string path)
        {
            Object asset;
            if (!assets.TryGetValue(path, out asset) && Engine.assetProvider != null)
            {
                asset = Engine.assetProvider(path);
                if (asset) assets[path] = asset;
            }
            return asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            Object asset = Load(path);
            if (asset is T) return (T)asset;
            // For any other type with no asset, a named blank object of that type is made and kept
            // per type and path, where Unity's Resources.Load returns null for a missing path.
            if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object)) return null;
            string key = typeof(T).Name + ":" + path;
            if (!assets.TryGetValue(key, out asset))
            {
                asset = (T)Activator.CreateInstance(typeof(T));
                asset.name = Path.GetFileName(path);
                assets[key] = asset;
            }
            return (T)asset;
        }

        public static Object GetBuiltinResource(Type type, string path)
        {
            // Always makes a new object named after the path, without checking that such a
            // built-in exists, while Unity returns its shared built-in asset.
            Object asset = (Object)Activator.CreateInstance(type);
            asset.name = path;
            return asset;
        }
    }

    public static class QualitySettings
    {
        public static int level;

        /// <summary>
        /// Only the index is stored; no quality settings change in this stub.
        /// </summary>
        public static void SetQualityLevel(int index) { level = index; }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity = 1;
        public static bool fog = true;
        public static Color fogColor = Color.white;
    }

    public static class LayerMask
    {
        static List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string name)
        {
            // An unknown name is added as a new layer and its index returned, where Unity returns
            // -1 for a layer that is not defined.
            if (!names.Contains(name)) names.Add(name);
            return names.IndexOf(name);
        }
    }
}
