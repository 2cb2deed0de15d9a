// Stand-in for Unity's immediate-mode GUI, Gizmos, Handheld, WWW, CrashReport, Social and the Android bridge: kept state, nothing drawn or sent.
using System;
using System.Collections.Generic;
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
        public static Color color { get; set; }
        public static Color contentColor { get; set; }
        public static Matrix4x4 matrix { get; set; }
        public static GUISkin skin { get; set; }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) { return scrollPosition; }
        public static void EndScrollView() { }
        public static void Box(Rect position, string text) { }
        public static bool Button(Rect position, string text) { return false; }
        public static void DragWindow(Rect position) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) { return value; }
        public static void Label(Rect position, string text) { }
        public static bool Toggle(Rect position, bool value, string text) { return value; }
    }

    public class GUILayout
    {
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
        public static void EndScrollView() { }
        public static bool Button(string text, params GUILayoutOption[] options) { return false; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Space(float pixels) { }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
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
        public readonly string text;
        public readonly DateTime time;
        public static CrashReport lastReport { get { return null; } }
        public static void RemoveAll() { }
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
        public T GetStatic<T>(string fieldName) { return (T)(object)new AndroidJavaObject(); }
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
