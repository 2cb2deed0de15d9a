// Stand-in for Unity's player loop: frames, coroutines, Invoke, Destroy, scene loading, Time, Input, Screen, Application, PlayerPrefs and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class YieldInstruction { }
    /// <summary>
    /// A coroutine that yields this resumes on the next frame's coroutine pass here, just as a
    /// plain yield does; in Unity it resumes after the next FixedUpdate.
    /// </summary>
    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForFixedUpdate : YieldInstruction { }
    /// <summary>
    /// isDone is always true in this stub, so a wait on a load never holds; in Unity it stays false
    /// until the load completes.
    /// </summary>
    public class AsyncOperation : YieldInstruction { public bool isDone { get { return true; } } }

    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitFor;
        internal float resumeTime;
        internal int yieldFrame;
        internal bool done;
    }

    /// <summary>
    /// Runs the game's behaviours the way Unity's player loop would, one 1/60 s frame per Step, with no wall clock.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static string pendingScene;
        internal static Action TweenStep;
        internal static Action ResetHooks;

        /// <summary>Builds the objects of the named scene; the host points it at its scene builders.</summary>
        public static Action<string> SceneBuilder;

        /// <summary>Scene names in build order, the index that Application.LoadLevel(int) uses.</summary>
        public static string[] SceneOrder = new string[0];

        /// <summary>Where PlayerPrefs are kept; playerprefs.json in the working directory by default.</summary>
        public static string PrefsPath = "playerprefs.json";

        /// <summary>What the device answers for getPackageName.</summary>
        public static string PackageName = "";

        class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeat;
        }

        internal static void Register(GameObject go) { objects.Add(go); }
        internal static List<GameObject> Live() { return objects.Where(g => !g._destroyed).ToList(); }

        static bool Runs(MonoBehaviour b) { return !b._destroyed && b.enabled && b.gameObject.activeInHierarchy; }

        /// <summary>FixedUpdate, Update and LateUpdate reach a behaviour only after its Start.</summary>
        static void Send(List<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour b in behaviours) if (Runs(b) && b._started) b.Message(message, null);
        }

        /// <summary>One frame: Start, FixedUpdate, triggers, Update, coroutines, animations, tweens, LateUpdate, end of frame, Destroy and scene load.</summary>
        public static void Step()
        {
            Time.Advance();
            var behaviours = Live().Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in behaviours)
                if (Runs(b) && b._awoken && !b._started) { b._started = true; b.Message("Start", null); }
            // FixedUpdate is sent exactly once per Step, whatever fixedDeltaTime holds; Unity runs
            // it zero or more times per frame to keep pace with fixedDeltaTime.
            Send(behaviours, "FixedUpdate");
            Physics.Step(Live());
            Send(behaviours, "Update");
            GUI.shown.Clear();
            // OnGUI is sent once per frame here; Unity calls it several times per frame, once for
            // layout and once for each event.
            Send(behaviours, "OnGUI");
            GUI.pressed = null;
            RunInvokes();
            RunCoroutines(false);
            foreach (Animation a in Live().Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<Animation>()).ToList())
                if (a.enabled && !a._destroyed) a.Advance(Time.deltaTime);
            if (TweenStep != null) TweenStep();
            Send(behaviours, "LateUpdate");
            Renderer.CheckVisibility(Live());
            RunCoroutines(true);
            RunDestroys();
            if (pendingScene != null) LoadScene();
            Input.EndFrame();
            Time.frameCount++;
        }

        public static void Run(float seconds)
        {
            for (int i = 0, n = Mathf.CeilToInt(seconds * 60f - 0.001f); i < n; i++) Step();
        }

        /// <summary>Clears every object, coroutine, tween, asset and the PlayerPrefs in memory (their file stays).</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects) { go._destroyed = true; foreach (Component c in go._components) c._destroyed = true; }
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            pendingScene = null;
            Resources.cache.Clear();
            PlayerPrefs.values = null;
            Time.Reset();
            Input.EndFrame();
            Physics.ignored.Clear();
            Application.loadedLevelName = null;
            Random.seed = 0;
            if (ResetHooks != null) ResetHooks();
        }

        internal static void LoadLevel(string name) { pendingScene = name; }

        static void LoadScene()
        {
            string name = pendingScene;
            pendingScene = null;
            // Objects kept by DontDestroyOnLoad or flagged DontSave outlive the load.
            foreach (GameObject go in Live().Where(g => ReferenceEquals(g.transform.parent, null) && !g._keep
                && g.hideFlags != HideFlags.DontSave && g.hideFlags != HideFlags.HideAndDontSave)) DestroyNow(go);
            Application.loadedLevelName = name;
            if (SceneBuilder != null) SceneBuilder(name);
        }

        internal static void ScheduleDestroy(Object obj, float t) { destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }

        static void RunDestroys()
        {
            var due = destroys.Where(d => d.Value <= Time.time + 1e-4f).ToList();
            destroys.RemoveAll(d => due.Contains(d));
            foreach (var d in due) DestroyNow(d.Key);
        }

        /// <summary>From the top down: a child that its parent's OnDestroy moves elsewhere outlives the parent.</summary>
        static void DestroyTree(GameObject go, bool template)
        {
            foreach (Component c in go._components.ToArray()) if (!template) c.OnDestroyed();
            foreach (Component c in go._components) c._destroyed = true;
            go._destroyed = true;
            objects.Remove(go);
            foreach (Transform child in go.transform._children.ToArray()) DestroyTree(child.gameObject, template);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                DestroyTree(go, go._template);
                go.transform.SetParent(null);
            }
            else if (comp != null)
            {
                if (!comp.gameObject._template) comp.OnDestroyed();
                comp._destroyed = true;
                comp.gameObject._components.Remove(comp);
            }
            else obj._destroyed = true;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            methods[key] = m;
            return m;
        }

        /// <summary>Calls a game method; an exception is logged, as Unity does, and the frame goes on.</summary>
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
                return null;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var co = new Coroutine { owner = owner, methodName = methodName };
            if (routine == null) { co.done = true; return co; }
            co.stack.Push(routine);
            coroutines.Add(co);
            Resume(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == owner && (methodName == null || c.methodName == methodName)).ToList())
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        static void Resume(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    moved = false;
                    co.stack.Clear();
                }
                if (!moved)
                {
                    if (co.stack.Count > 0) co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; coroutines.Remove(co); }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) { co.stack.Push((IEnumerator)y); continue; }
                co.waitFor = y;
                co.yieldFrame = Time.frameCount;
                if (y is WaitForSeconds) co.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
                return;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done) continue;
                if (co.owner._destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
                object w = co.waitFor;
                bool ready;
                if (w is WaitForEndOfFrame) ready = endOfFrame;
                else if (endOfFrame) ready = false;
                else if (w is WaitForSeconds) ready = Time.time >= co.resumeTime - 1e-5f;
                else if (w is Coroutine) ready = ((Coroutine)w).done;
                else ready = co.yieldFrame < Time.frameCount;
                if (ready) Resume(co);
            }
        }

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToList())
            {
                if (i.owner._destroyed) { invokes.Remove(i); continue; }
                if (Time.time < i.time - 1e-5f || !Runs(i.owner)) continue;
                if (i.repeat > 0) i.time += i.repeat;
                else invokes.Remove(i);
                i.owner.Message(i.method, null);
            }
        }

        /// <summary>A touch for the next frame (also the mouse button and position).</summary>
        public static void Touch(Vector2 position, TouchPhase phase) { Input.SetTouch(position, phase); }

        /// <summary>The texts the immediate GUI drew in the last frame.</summary>
        public static IList<string> GuiText { get { return GUI.shown.AsReadOnly(); } }

        /// <summary>Runs a frame in which GUI buttons with this text answer true; false when none was drawn.</summary>
        public static bool PressGui(string text)
        {
            GUI.pressed = text;
            GUI.pressedHit = false;
            Step();
            return GUI.pressedHit;
        }

        /// <summary>The app goes to the background (true) or comes back: OnApplicationPause to every active object.</summary>
        public static void ApplicationPause(bool paused)
        {
            foreach (GameObject go in Live().Where(g => g.activeInHierarchy)) go.SendMessage("OnApplicationPause", paused, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>A key held for the next frame.</summary>
        public static void Key(KeyCode key) { Input.keys.Add(key); }
    }

    public static class Time
    {
        public const float frame = 1f / 60f;
        static float _timeScale = 1f;

        /// <summary>
        /// deltaTime is always a fixed 1/60 s times timeScale in this stub, with no wall clock; in
        /// Unity it is the measured duration of the last frame.
        /// </summary>
        public static float deltaTime { get { return frame * _timeScale; } }
        /// <summary>
        /// This equals deltaTime here, while Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float unscaledDeltaTime { get { return frame; } }
        public static float fixedDeltaTime { get; set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get { return _timeScale; } set { _timeScale = Math.Max(0f, value); } }

        static Time() { Reset(); }

        internal static void Advance()
        {
            time += deltaTime;
            // This also advances by a fixed 1/60 s per Step, not by real elapsed time as in Unity,
            // and it ignores timeScale.
            realtimeSinceStartup += frame;
        }

        internal static void Reset()
        {
            time = 0;
            realtimeSinceStartup = 0;
            frameCount = 0;
            _timeScale = 1f;
            // Reset sets this to 1/60 s, whereas Unity defaults to 0.02 s.
            fixedDeltaTime = frame;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum KeyCode { None, A, K }

    public struct Touch
    {
        public int fingerId { get; internal set; }
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    public static class Input
    {
        static Touch[] _touches = new Touch[0];
        static Vector2 _last;
        static bool _down;
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();

        public static Touch[] touches { get { return _touches; } }
        public static int touchCount { get { return _touches.Length; } }
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 ever answers, and only in a frame whose touch began.
        /// </summary>
        public static bool GetMouseButtonDown(int b) { return b == 0 && _down; }
        public static bool GetKey(KeyCode k) { return keys.Contains(k); }
        /// <summary>
        /// GetKeyDown and GetKeyUp answer true in every frame the key is held, exactly as GetKey
        /// does; in Unity they are true only in the frame the key is pressed or released.
        /// </summary>
        public static bool GetKeyDown(KeyCode k) { return keys.Contains(k); }
        public static bool GetKeyUp(KeyCode k) { return keys.Contains(k); }

        internal static void SetTouch(Vector2 position, TouchPhase phase)
        {
            if (phase == TouchPhase.Began) _last = position;
            _touches = new[] { new Touch { fingerId = 0, position = position, deltaPosition = position - _last, phase = phase } };
            _last = position;
            mousePosition = position;
            _down = phase == TouchPhase.Began;
        }

        internal static void EndFrame()
        {
            _touches = new Touch[0];
            _down = false;
            keys.Clear();
        }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

    public static class Screen
    {
        /// <summary>
        /// Width and height start at 960 by 640 and can be set here; in Unity they are read-only
        /// and report the real display.
        /// </summary>
        static Screen() { width = 960; height = 640; }

        public static int width { get; set; }
        public static int height { get; set; }
        /// <summary>
        /// The DPI is fixed at 160 rather than read from the device.
        /// </summary>
        public static float dpi { get { return 160f; } }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static ScreenOrientation orientation { get; set; }
    }

    public static class Application
    {
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static int targetFrameRate { get; set; }
        public static string loadedLevelName { get; internal set; }
        public static int loadedLevel { get { return Array.IndexOf(EngineLoop.SceneOrder, loadedLevelName); } }

        public static void LoadLevel(string name) { EngineLoop.LoadLevel(name); }
        public static void LoadLevel(int index) { EngineLoop.LoadLevel(EngineLoop.SceneOrder[index]); }
        /// <summary>
        /// This prints the URL to the console instead of opening it.
        /// </summary>
        public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }
        /// <summary>The renderer's stand-in: a blank PNG of the screen's size.</summary>
        public static void CaptureScreenshot(string filename) { System.IO.File.WriteAllBytes(filename, Png.Blank(Screen.width, Screen.height)); }
    }

    /// <summary>Key-value store kept in EngineLoop.PrefsPath; Save writes the file.</summary>
    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live in a JSON file at EngineLoop.PrefsPath, not in Unity's per-platform store,
        /// and they are loaded on first access.
        /// </summary>
        internal static Dictionary<string, JsonElement> values;

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(EngineLoop.PrefsPath)
                        ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(EngineLoop.PrefsPath))
                        : new Dictionary<string, JsonElement>();
                return values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void SetInt(string key, int value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetFloat(string key, float value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetString(string key, string value) { Values[key] = JsonSerializer.SerializeToElement(value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            JsonElement e;
            return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static void Save()
        {
            var options = new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            File.WriteAllText(EngineLoop.PrefsPath, JsonSerializer.Serialize(Values, options));
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        /// <summary>
        /// Does nothing in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
    }
}
