// A stand-in for the Unity engine, not the engine itself: the player loop that runs the scripts
// headless one frame at a time, and the engine's static services (time, input, screen, application,
// player prefs, resources, log). Engine is the host's side: it registers the scene builder, runs
// frames and feeds input.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float k_FrameTime = 1f / 60;

        internal class Call
        {
            public readonly MonoBehaviour m_Owner;
            public readonly MethodInfo m_Method;
            public readonly float m_Due;

            public Call(MonoBehaviour owner, MethodInfo method, float due) { m_Owner = owner; m_Method = method; m_Due = due; }
        }

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Call> s_Invokes = new List<Call>();
        internal static readonly List<KeyValuePair<MonoBehaviour, IEnumerator>> s_Coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
        internal static readonly List<KeyValuePair<Object, float>> s_ToDestroy = new List<KeyValuePair<Object, float>>();
        internal static float s_Time;
        static Action<int> s_BuildScene;
        static int s_PendingLevel = -1;

        /// <summary>
        /// True once the game called Application.Quit.
        /// </summary>
        public static bool quit { get; internal set; }

        /// <summary>
        /// Registers the builder of the scenes and loads the first one, with a fresh clock and no
        /// pending input; only objects kept with DontDestroyOnLoad stay.
        /// </summary>
        public static void Load(Action<int> buildScene)
        {
            s_BuildScene = buildScene;
            s_Invokes.Clear();
            s_Coroutines.Clear();
            s_ToDestroy.Clear();
            Input.Clear();
            Time.timeScale = 1;
            Time.deltaTime = k_FrameTime;
            quit = false;
            LoadLevel(0);
        }

        /// <summary>
        /// One frame: the fed input, Start and Update, coroutines, due invokes and destroys, a
        /// pending level load, then the clock moves on by one frame of scaled time.
        /// </summary>
        public static void Frame()
        {
            Input.BeginFrame();
            MonoBehaviour[] behaviours = s_Behaviours.ToArray();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.m_Live && !b.m_Started))
            {
                behaviour.m_Started = true;
                Run(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.m_Live && b.m_Started))
                Run(behaviour, "Update");
            foreach (var coroutine in s_Coroutines.ToArray())
            {
                // Every yield resumes on the next frame, whatever the coroutine yields. Unity
                // honours yield instructions such as WaitForSeconds, which here wait only one
                // frame.
                if (coroutine.Key.m_Destroyed || !coroutine.Value.MoveNext()) s_Coroutines.Remove(coroutine);
            }
            foreach (Call call in s_Invokes.Where(c => c.m_Due <= s_Time).ToArray())
            {
                s_Invokes.Remove(call);
                if (!call.m_Owner.m_Destroyed) call.m_Method.Invoke(call.m_Owner, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            foreach (var entry in s_ToDestroy.Where(e => e.Value <= s_Time).ToArray())
            {
                s_ToDestroy.Remove(entry);
                DestroyNow(entry.Key);
            }
            if (s_PendingLevel >= 0) LoadLevel(s_PendingLevel);
            Input.EndFrame();
            // deltaTime is always a fixed 1/60 s times timeScale, whereas Unity measures the real
            // time since the last frame.
            Time.deltaTime = k_FrameTime * Time.timeScale;
            s_Time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !quit; i++) Frame();
        }

        public static void MoveMouse(Vector3 screenPosition) { Input.mousePosition = screenPosition; }
        public static void PressMouse() { Input.s_Fed.Add("down"); }
        public static void ReleaseMouse() { Input.s_Fed.Add("up"); }
        public static void PressKey(KeyCode key) { Input.s_Fed.Add(key.ToString()); }

        internal static void RequestLevel(int index) { s_PendingLevel = index; }

        static void LoadLevel(int index)
        {
            s_PendingLevel = -1;
            foreach (GameObject go in s_Objects.Where(o => !o.m_Kept && o.transform.parent == null).ToArray())
                DestroyNow(go);
            Time.timeSinceLevelLoad = 0;
            Application.loadedLevel = index;
            s_BuildScene(index);
        }

        /// <summary>
        /// Brings a component in line with its object's activity and its own enabled flag: Awake
        /// once the object is active, then OnEnable or OnDisable as it goes live or stops.
        /// </summary>
        internal static void Wake(Component component)
        {
            bool live = !component.m_Destroyed && component.gameObject.activeInHierarchy && (!(component is Behaviour) || ((Behaviour)component).enabled);
            if (!component.m_Awake && !component.m_Destroyed && component.gameObject.activeInHierarchy)
            {
                component.m_Awake = true;
                Run(component, "Awake");
            }
            if (live == component.m_Live || !component.m_Awake) return;
            component.m_Live = live;
            Run(component, live ? "OnEnable" : "OnDisable");
        }

        internal static void ActivityChanged(GameObject go)
        {
            foreach (Component component in go.m_Components.ToArray()) Wake(component);
            foreach (Transform child in go.transform.m_Children.ToArray())
            {
                if (child.gameObject.m_Active) ActivityChanged(child.gameObject);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            var go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component component in go.m_Components.ToArray()) DestroyNow(component);
                go.transform.parent = null;
                go.m_Destroyed = true;
                s_Objects.Remove(go);
                return;
            }
            var destroyed = (Component)obj;
            // A destroyed component gets OnDisable through Wake but no OnDestroy call, which Unity
            // would send.
            destroyed.m_Destroyed = true;
            Wake(destroyed);
            destroyed.gameObject.m_Components.Remove(destroyed);
            if (destroyed is MonoBehaviour) s_Behaviours.Remove((MonoBehaviour)destroyed);
        }

        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_Methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = new KeyValuePair<Type, string>(type, name);
            MethodInfo method;
            if (!s_Methods.TryGetValue(key, out method))
            {
                for (Type t = type; method == null && t != null; t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_Methods[key] = method;
            }
            return method;
        }

        static void Run(Component component, string message)
        {
            if (!(component is MonoBehaviour)) return;
            MethodInfo method = FindMethod(component.GetType(), message);
            if (method != null) method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = Engine.k_FrameTime;
        public static float timeScale { get; set; } = 1;
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public enum KeyCode
    {
        /// <summary>
        /// Only Escape exists here, whereas Unity's KeyCode names every key.
        /// </summary>
        Escape
    }

    public static class Input
    {
        internal static readonly List<string> s_Fed = new List<string>();
        static readonly List<string> s_ThisFrame = new List<string>();

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>
        /// Only the left button, 0, is ever fed. Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_ThisFrame.Contains("down"); }
        public static bool GetMouseButtonUp(int button) { return button == 0 && s_ThisFrame.Contains("up"); }
        public static bool GetKeyDown(KeyCode key) { return s_ThisFrame.Contains(key.ToString()); }

        internal static void BeginFrame()
        {
            s_ThisFrame.AddRange(s_Fed);
            s_Fed.Clear();
        }

        internal static void EndFrame() { s_ThisFrame.Clear(); }

        internal static void Clear()
        {
            s_Fed.Clear();
            s_ThisFrame.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 540;
        public static int height { get; private set; } = 960;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The fullscreen argument is ignored; Unity applies it.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        /// <summary>
        /// This and runInBackground are stored but have no effect, since frames run only when the
        /// host asks. In Unity they govern the player loop.
        /// </summary>
        public static int targetFrameRate { get; set; }
        public static bool runInBackground { get; set; }
        /// <summary>
        /// Always false here, whereas Unity gives true on mobile devices.
        /// </summary>
        public static bool isMobilePlatform { get { return false; } }
        public static int loadedLevel { get; internal set; }

        /// <summary>
        /// Loads the level at the end of the frame.
        /// </summary>
        public static void LoadLevel(int index) { Engine.RequestLevel(index); }

        /// <summary>
        /// Ends the host's run; as in Unity, the player prefs are written on quitting.
        /// </summary>
        public static void Quit()
        {
            PlayerPrefs.Save();
            Engine.quit = true;
        }
    }

    /// <summary>
    /// Integer preferences kept in a file of key=value lines, so they survive a new run.
    /// </summary>
    public static class PlayerPrefs
    {
        static string s_Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity-stand-in", "playerprefs.txt");
        static Dictionary<string, int> s_Values;

        /// <summary>
        /// The file the prefs are kept in; setting it reads them again from there.
        /// </summary>
        public static string path
        {
            get { return s_Path; }
            set { s_Path = value; s_Values = null; }
        }

        static Dictionary<string, int> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, int>();
                    if (File.Exists(s_Path))
                    {
                        foreach (string[] pair in File.ReadAllLines(s_Path).Select(l => l.Split('=')).Where(p => p.Length == 2))
                            s_Values[pair[0]] = int.Parse(pair[1], CultureInfo.InvariantCulture);
                    }
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static int GetInt(string key)
        {
            int value;
            return Values.TryGetValue(key, out value) ? value : 0;
        }

        public static void SetInt(string key, int value) { Values[key] = value; }

        public static void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(s_Path)));
            File.WriteAllLines(s_Path, Values.Select(p => p.Key + "=" + p.Value.ToString(CultureInfo.InvariantCulture)));
        }
    }

    public static class Resources
    {
        /// <summary>
        /// There are no resources here: always null.
        /// </summary>
        public static Object Load(string path) { return null; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
    }
}
