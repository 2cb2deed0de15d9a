// The start: plays Unity's part. Sets the screen, points the engine at the scene builders, loads the first
// scene, then reads commands from standard input, one a line, running frames between them.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main(string[] args)
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null && Execute(line, Console.Out))
        {
        }
        Quit();
    }

    /// <summary>Sets the screen and loads the first scene.</summary>
    public static void Start()
    {
        Screen.width = 960;
        Screen.height = 640;
        EngineLoop.SceneBuilder = Scenes.Build;
        EngineLoop.SceneOrder = Scenes.Order;
        EngineLoop.PackageName = AppInfo.BundleIdentifier;
        // The Play Games console's achievements for this app: each one's id, with steps when it counts up.
        foreach (AchievementsSettings.Achievement achievement in ((AchievementsSettings)Resources.Load("AchievementsSettings")).achievements)
            PlayGameServices.AddAchievement(achievement.identify, achievement.totalProgress > 1 ? (int)achievement.totalProgress : 0);
        Application.LoadLevel(0);
        // The load happens at the end of a frame; the scene then runs its first frame.
        EngineLoop.Step();
        EngineLoop.Step();
    }

    /// <summary>Destroys every object, as Unity does when the player quits.</summary>
    public static void Quit()
    {
        foreach (GameObject go in Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().Where(g => g.transform.parent == null))
            Object.Destroy(go);
        EngineLoop.Step();
    }

    /// <summary>Runs one typed command; false on quit.</summary>
    public static bool Execute(string line, TextWriter output)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        float[] n = words.Skip(1).Select(w => { float f; return float.TryParse(w, out f) ? f : 0f; }).ToArray();
        switch (words[0])
        {
            case "wait":
                EngineLoop.Run(n[0]);
                break;
            case "tap":
                Touch(new Vector2(n[0], n[1]), TouchPhase.Began);
                Touch(new Vector2(n[0], n[1]), TouchPhase.Ended);
                break;
            case "swipe":
                Touch(new Vector2(n[0], n[1]), TouchPhase.Began);
                for (int i = 1; i <= 12; i++)
                    Touch(new Vector2(n[0] + (n[2] - n[0]) * i / 12f, n[1] + (n[3] - n[1]) * i / 12f), i == 12 ? TouchPhase.Ended : TouchPhase.Moved);
                break;
            case "press":
                Press(string.Join(" ", words.Skip(1)), output);
                break;
            case "key":
                EngineLoop.Key((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                EngineLoop.Step();
                break;
            case "show":
                Show(output);
                break;
            case "background":
            case "foreground":
                EngineLoop.ApplicationPause(words[0] == "background");
                EngineLoop.Step();
                break;
            case "load":
                Application.LoadLevel(string.Join(" ", words.Skip(1)));
                EngineLoop.Step();
                break;
            case "quit":
                return false;
            default:
                output.WriteLine("unknown command: " + words[0]);
                break;
        }
        return true;
    }

    static void Touch(Vector2 position, TouchPhase phase)
    {
        EngineLoop.Touch(position, phase);
        EngineLoop.Step();
    }

    /// <summary>
    /// What NGUI's UICamera sends for a touch on a collider: press, release, then click. "NAME#N" picks the
    /// Nth of several active objects of that name, such as copies of one prefab.
    /// </summary>
    static void Press(string name, TextWriter output)
    {
        GameObject go = GameObject.Find(name);
        int hash = name.LastIndexOf('#'), n;
        if (go == null && hash > 0 && int.TryParse(name.Substring(hash + 1), out n))
            go = Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>()
                .Where(g => g.activeInHierarchy && (g.name == name.Substring(0, hash) || Path(g.transform).EndsWith(name.Substring(0, hash))))
                .ElementAtOrDefault(n - 1);
        if (go == null || go.collider == null || !go.collider.enabled)
        {
            // Else a button of the immediate GUI with that text.
            if (go != null || !EngineLoop.PressGui(name)) output.WriteLine("nothing to press: " + name);
            return;
        }
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        EngineLoop.Step();
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
        EngineLoop.Step();
    }

    /// <summary>The screen's stand-in: the scene's name, then every active label's path and text.</summary>
    static void Show(TextWriter output)
    {
        output.WriteLine("[" + Application.loadedLevelName + "]");
        foreach (UILabel label in Object.FindObjectsOfType(typeof(UILabel)).Cast<UILabel>().Where(l => l.enabled))
            output.WriteLine(Path(label.transform) + ": " + label.text);
        foreach (string text in EngineLoop.GuiText)
            output.WriteLine("GUI: " + text);
    }

    static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }
}
