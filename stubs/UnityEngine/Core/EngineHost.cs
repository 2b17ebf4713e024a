// Stand-in for Unity's engine: the host's side of the player (scenes, frames on a virtual clock, input, what is on screen).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>What Unity's player does around the scripts; used by the example and the tests.</summary>
    public static class EngineHost
    {
        static readonly object logGate = new object();

        /// <summary>Everything Debug.Log* prints also goes here.</summary>
        public static event Action<string> Log;

        /// <summary>The host's data folder: PlayerPrefs.json is kept in it, apart from persistentDataPath, as on a device.</summary>
        public static string DataFolder { get; set; } = Path.Combine(Path.GetTempPath(), "BrushTime");
        /// <summary>Application.persistentDataPath: the folder "persistent" in DataFolder (created when read).</summary>
        public static string PersistentDataPath
        {
            get { string path = Path.Combine(DataFolder, "persistent"); Directory.CreateDirectory(path); return path; }
        }
        /// <summary>The folder Resources.Load reads.</summary>
        public static string ResourcesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static int ScreenWidth { get; set; } = 1080;
        public static int ScreenHeight { get; set; } = 1920;
        public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static float Time => (float)Engine.time;

        /// <summary>Drops every object (scene, DontDestroyOnLoad, prefabs) without running hooks; clears scenes, timers,
        /// coroutines, queued actions and input; clock and frame count to 0, targetFrameRate to -1; PlayerPrefs are read again
        /// on next use. Paths and screen size stay.</summary>
        public static void Reset() => Engine.Reset();

        /// <summary>Unloads the current scene (not DontDestroyOnLoad objects), runs build, then Awake+OnEnable of every
        /// built object in creation order.</summary>
        public static void BuildScene(Action build) => Engine.BuildScene(build);

        /// <summary>A GameObject outside the scene: never updated, not found by Find; children parented under it (before
        /// their components are added) are prefab parts too. Instantiate copies it into the scene.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = new GameObject(name);
            go.isPrefabRoot = true;
            return go;
        }

        /// <summary>The builder Application.LoadLevelAsync(index) and LoadScene(index) use.</summary>
        public static void RegisterScene(int index, Action build) => Engine.scenes[index] = build;
        public static void LoadScene(int index)
        {
            if (!Engine.scenes.TryGetValue(index, out Action build)) throw new ArgumentException("No scene registered with index " + index);
            Engine.BuildScene(build);
        }

        /// <summary>One frame; the clock then advances by Time.deltaTime.</summary>
        public static void Step() => Engine.Step();
        /// <summary>Steps until that many seconds of clock have passed.</summary>
        public static void RunSeconds(float seconds)
        {
            double end = Engine.time + seconds - Engine.Eps;
            while (Engine.time < end) Engine.Step();
        }

        /// <summary>Thread-safe: the action runs at the start of the next frame.</summary>
        public static void RunOnMainThread(Action action) => Engine.mainThread.Enqueue(action);

        /// <summary>The key is down (GetKey/GetKeyDown) during the next frame.</summary>
        public static void PressKey(KeyCode key) => Input.PressKey(key);
        public static void SetMouse(Vector3 position, bool held) => Input.SetMouse(position, held);
        public static void SetTouches(params Touch[] touches) => Input.SetTouches(touches);

        /// <summary>Sends OnPointerDown, OnPointerUp, OnPointerClick (left button) to the active object of that name (or the
        /// nearest parent that handles each), with Input.mousePosition at the object's position meanwhile. False if nothing
        /// handled it.</summary>
        public static bool Tap(string objectName)
        {
            GameObject target = GameObject.Find(objectName);
            if (target == null) return false;
            Vector3 oldMouse = Input.mousePosition;
            Input.mousePosition = target.transform.position;
            var data = new PointerEventData(null) { button = PointerEventData.InputButton.Left };
            try
            {
                bool handled = Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
                handled |= Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
                handled |= Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
                return handled;
            }
            finally { Input.mousePosition = oldMouse; }
        }

        static bool Send<T>(GameObject target, Action<T> call)
        {
            for (Transform t = target.transform; (object)t != null; t = t.parent)
            {
                List<T> handlers = t.gameObject.components
                    .Where(c => c is T && !c.m_Destroyed && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();
                if (handlers.Count == 0) continue;
                foreach (T h in handlers)
                    try { call(h); } catch (Exception e) { Debug.LogException(e); }
                return true;
            }
            return false;
        }

        /// <summary>Texts of the active and enabled UnityEngine.UI.Text components of the live scene that are not empty,
        /// in hierarchy order.</summary>
        public static List<string> TextsOnScreen()
        {
            var texts = new List<string>();
            Type textType = typeof(EngineHost).Assembly.GetType("UnityEngine.UI.Text");
            PropertyInfo text = textType?.GetProperty("text");
            if (text == null) return texts;
            foreach (GameObject root in Engine.objects.Where(g => (object)g.transform.parent == null && g.IsLive).ToList())
                foreach (GameObject go in root.Tree(false))
                    foreach (Component c in go.components)
                        if (textType.IsInstanceOfType(c) && ((Behaviour)c).isActiveAndEnabled && text.GetValue(c) is string s && s.Length > 0)
                            texts.Add(s);
            return texts;
        }

        internal static void Write(string line)
        {
            lock (logGate)
            {
                Console.WriteLine(line);
                Log?.Invoke(line);
            }
        }
    }
}
