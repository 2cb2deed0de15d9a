// Stand-in for Unity's immediate-mode GUI, Gizmos, Handheld, WWW, CrashReport, Social and the Android bridge: nothing drawn or sent; the GUI keeps
// the texts drawn in a frame for the host's show, and its buttons answer the host's taps and presses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public class GUIElement : Behaviour { }
    public class GUIText : GUIElement { public string text; }
    public class GUIStyle { }
    public class GUILayoutOption { }
    public class GUISkin : Object { public GUIStyle box { get; set; } }

    public class GUI
    {
        public delegate void WindowFunction(int id);

        internal static readonly List<string> shown = new List<string>();
        internal static string pressed;
        internal static bool pressedHit;

        public static Color color { get; set; }
        public static Color contentColor { get; set; }
        public static Matrix4x4 matrix { get; set; }
        public static GUISkin skin { get; set; } = new GUISkin { box = new GUIStyle() };

        /// <summary>The frame's text, kept for show; a button's or window's text shows in brackets.</summary>
        internal static void Show(string text) { shown.Add(text); }

        /// <summary>A button named by the host's press this frame.</summary>
        internal static bool Pressed(string text)
        {
            if (text != pressed) return false;
            pressedHit = true;
            return true;
        }

        /// <summary>
        /// Returns the scroll position it was given, so no drag or wheel ever scrolls the view;
        /// Unity returns the position the user scrolled to.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void Box(Rect position, string text) { Show(text); }

        /// <summary>True in the frame when a tap ends inside it (GUI coordinates run from the top left), or when the host presses its text.</summary>
        public static bool Button(Rect position, string text)
        {
            Show("[" + text + "]");
            foreach (Touch t in Input.touches)
                if (t.phase == TouchPhase.Ended && position.Contains(new Vector2(t.position.x, Screen.height - t.position.y))) return true;
            return Pressed(text);
        }

        public static void DragWindow(Rect position) { }
        public static void DrawTexture(Rect position, Texture image) { }
        /// <summary>
        /// Returns value unchanged, so the slider never moves here; Unity returns the value the
        /// user dragged the thumb to.
        /// </summary>
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) { return value; }
        public static void Label(Rect position, string text) { Show(text); }
        /// <summary>
        /// Gives back value as passed, so the toggle never flips; Unity returns the new state after
        /// a click on it.
        /// </summary>
        public static bool Toggle(Rect position, bool value, string text) { return value; }

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Show("[" + text + "]");
            func(id);
            return clientRect;
        }
    }

    public class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>
        /// Like their GUI counterparts, this scroll view and the slider and toggle below return
        /// their inputs unchanged, where Unity applies the user's input to them.
        /// </summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static bool Button(string text, params GUILayoutOption[] options) { GUI.Show("[" + text + "]"); return GUI.Pressed(text); }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Show(text); }
        public static void Label(string text, params GUILayoutOption[] options) { GUI.Show(text); }
        public static void Space(float pixels) { }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
    }

    /// <summary>PNG encoding for the renderer's stand-in: a blank (black) RGB image.</summary>
    static class Png
    {
        internal static byte[] Blank(int width, int height)
        {
            var pixels = new MemoryStream();
            using (var zlib = new System.IO.Compression.ZLibStream(pixels, System.IO.Compression.CompressionLevel.Optimal, true))
                zlib.Write(new byte[(width * 3 + 1) * height], 0, (width * 3 + 1) * height);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] BigEndian(int value) { return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }; }

        static void Chunk(Stream png, string type, byte[] data)
        {
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(BigEndian(data.Length), 0, 4);
            png.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            png.Write(BigEndian((int)~crc), 0, 4);
        }
    }

    public class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
        public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
    }

    public static class Handheld
    {
        /// <summary>
        /// Does nothing; Unity vibrates the device on handheld platforms.
        /// </summary>
        public static void Vibrate() { }
    }

    /// <summary>There is no network here: every request ends at once with an error.</summary>
    public class WWW
    {
        public WWW(string url) { this.url = url; }

        public string url { get; private set; }
        public bool isDone { get { return true; } }
        public string error { get { return "No network: " + url; } }
        public string text { get { return string.Empty; } }
        public Texture2D textureNonReadable { get { return null; } }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
    }

    public class WWWForm
    {
        internal readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        public void AddField(string fieldName, string value) { fields[fieldName] = value; }
        public void AddBinaryData(string fieldName, byte[] contents) { fields[fieldName] = contents; }
    }

    public class CrashReport
    {
        static CrashReport last;
        public readonly string text;
        public readonly DateTime time;

        CrashReport(string text, DateTime time) { this.text = text; this.time = time; }

        public static CrashReport lastReport { get { return last; } }
        public static void RemoveAll() { last = null; }

        /// <summary>For a test's own call: the report the engine keeps of a crash in an earlier run.</summary>
        public static void Crashed(string text) { last = new CrashReport(text, DateTime.Now); }
    }

    public static class Social
    {
        class LocalUser : ILocalUser { public string id { get { return "local"; } } }

        static readonly ILocalUser user = new LocalUser();
        public static ILocalUser localUser { get { return user; } }
        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback) { callback(new IAchievementDescription[0]); }
    }

    /// <summary>The device: the activity answers its package name from EngineLoop.PackageName.</summary>
    public class AndroidJavaObject
    {
        /// <summary>
        /// Ignores fieldName and gives a new, empty object; Unity reads that static field through
        /// the Java bridge.
        /// </summary>
        public T GetStatic<T>(string fieldName) { return (T)(object)new AndroidJavaObject(); }
        /// <summary>
        /// Any method other than getPackageName runs nothing and gives default(T); Unity invokes
        /// the Java method of that name.
        /// </summary>
        public T Call<T>(string methodName, params object[] args) { return methodName == "getPackageName" ? (T)(object)EngineLoop.PackageName : default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile { string id { get; } }
    public interface ILocalUser : IUserProfile { }

    public interface IAchievementDescription
    {
        string title { get; }
        string achievedDescription { get; }
        bool hidden { get; }
        Texture2D image { get; }
    }

    public interface IScore
    {
        string leaderboardID { get; set; }
        long value { get; set; }
        DateTime date { get; }
        string formattedValue { get; }
        string userID { get; }
        int rank { get; }
        void ReportScore(Action<bool> callback);
    }
}
