// The host's part of the Unity player: builds the first scene and turns command lines into frames, touches and UI events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using CyroNor.MessageServer;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One instance drives one session: Start builds the scene and returns it, then Execute runs the
/// commands one line at a time. Program's reading loop stops once Quit turns true.
/// </summary>
public class HostCommands
{
    // The first scene's objects, in the order the scene holds them (the menu before the manager, so its Start runs first).
    static readonly string[] firstScene = { "Main Camera", "EventSystem", "Swap Canvas", "MainMenu", "GameManager" };

    /// <summary>
    /// Only the "quit" command sets it, whether typed or run because the scene asked to quit.
    /// </summary>
    public bool Quit { get; private set; }

    /// <summary>
    /// The folders are set before any prefab is instantiated, so the scene's scripts see them from
    /// their first call. The manager's private startScript is set only after all five objects
    /// exist, and then one second of engine time lets them start.
    /// </summary>
    public static HostCommands Start(string saveFolder, string serverFolder)
    {
        EngineHost.Reset();
        Directory.CreateDirectory(saveFolder);
        Application.persistentDataPath = Path.GetFullPath(saveFolder);
        Application.dataPath = FindAssets();
        MessageServer.DataFolder = serverFolder == "-" ? null : Path.GetFullPath(serverFolder);   // "-": no server, offline
        var roots = new Dictionary<string, GameObject>();
        foreach (string name in firstScene)
        {
            // Renaming drops the "(Clone)" suffix Instantiate adds, so GameObject.Find and command
            // paths can use the scene's own names.
            GameObject root = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/" + name));
            root.name = name;
            roots[name] = root;
        }
        // The scene's reference from the manager to the menu.
        typeof(GameManager).GetField("startScript", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(roots["GameManager"].GetComponent<GameManager>(), roots["MainMenu"].GetComponent<MainMenuScript>());
        EngineHost.Run(1f);
        return new HostCommands();
    }

    static string FindAssets()
    {
        // Climbs from the program's folder through each parent. Path.GetDirectoryName returns null
        // above the root, which ends the loop.
        for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
            if (Directory.Exists(Path.Combine(dir, "src", "Assets", "Resources")))
                return Path.Combine(dir, "src", "Assets");
        throw new DirectoryNotFoundException("src/Assets/Resources not found above " + AppContext.BaseDirectory);
    }

    /// <summary>
    /// Runs one command line: words separated by spaces, "quoted" where a path holds spaces.
    /// </summary>
    public void Execute(string line)
    {
        var args = new List<string>();
        // A token is either a quoted run (group 1, quotes dropped) or a run of non-spaces. For
        // example, type "Name Field" John Smith gives type, Name Field, John, Smith.
        foreach (Match m in Regex.Matches(line, "\"([^\"]*)\"|(\\S+)"))
            args.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
        // A blank line returns here, before Run(0.1f), so it does not advance the engine.
        if (args.Count == 0)
            return;
        switch (args[0])
        {
            case "type":
                // The remaining words are joined with single spaces, so runs of spaces collapse. A
                // missing path throws, and Program prints the error.
                Check(EngineHost.Type(Find(args[1]), string.Join(" ", args.GetRange(2, args.Count - 2))), args[1]);
                break;
            case "click":
                Check(EngineHost.Click(Find(args[1])), args[1]);
                break;
            case "tap":
            case "hold":
                // With three numbers, the point is in world space and is projected through the
                // main camera; a fourth number is the duration. Otherwise the first argument is an
                // object path, with optional seconds. Tap and hold are handled the same way.
                if (args.Count >= 4)
                {
                    var point = new Vector3(Number(args[1]), Number(args[2]), Number(args[3]));
                    EngineHost.Tap(Camera.main.WorldToScreenPoint(point), args.Count > 4 ? Number(args[4]) : 0f);
                }
                else
                {
                    Check(EngineHost.Hold(Find(args[1]), args.Count > 2 ? Number(args[2]) : 0f), args[1]);
                }
                break;
            case "drag":
                // Six numbers give a swipe between two world points. Otherwise the command drags
                // one object onto another, and any failure is reported under the first path.
                if (args.Count >= 7)
                    Swipe(Camera.main.WorldToScreenPoint(new Vector3(Number(args[1]), Number(args[2]), Number(args[3]))),
                          Camera.main.WorldToScreenPoint(new Vector3(Number(args[4]), Number(args[5]), Number(args[6]))));
                else
                    Check(EngineHost.Drag(Find(args[1]), Find(args[2])), args[1]);
                break;
            case "pinch":
                Pinch(Number(args[1]));
                break;
            case "wait":
                EngineHost.Run(Number(args[1]));
                break;
            case "show":
                Show(Find(args[1]).transform, "");
                break;
            case "pause":
            case "resume":
                // As on the phone: the app loses focus and pauses, and comes back the other way round.
                if (args[0] == "pause")
                    EngineHost.SendToAll("OnApplicationFocus", false);
                EngineHost.SendToAll("OnApplicationPause", args[0] == "pause");
                if (args[0] == "resume")
                    EngineHost.SendToAll("OnApplicationFocus", true);
                break;
            case "quit":
                EngineHost.SendToAll("OnApplicationQuit");
                Quit = true;
                // Returning here skips Run(0.1f), so no frame follows OnApplicationQuit.
                return;
            default:
                throw new ArgumentException("unknown command " + args[0]);
        }
        // Every other command gets 0.1 of engine time so its effects settle before the next line
        // is read.
        EngineHost.Run(0.1f);
        if (EngineHost.QuitRequested)
            Execute("quit");
    }

    // A finger swipe over the screen from one point to another in 10 frames (Began, Moved…, Ended).
    static void Swipe(Vector2 from, Vector2 to)
    {
        // The swipe takes one Began frame, then 10 Moved frames that each advance a tenth of the
        // way, then an Ended frame. For example, from (0,0) to (100,50) the step is (10,5), and
        // the last Moved frame is already at the end point.
        EngineHost.SetTouches(new Touch { position = from, phase = TouchPhase.Began });
        EngineHost.Frame();
        for (int i = 1; i <= 10; i++)
        {
            Vector2 step = (to - from) / 10f;
            EngineHost.SetTouches(new Touch { position = new Vector2(from.x + step.x * i, from.y + step.y * i), deltaPosition = step, phase = TouchPhase.Moved });
            EngineHost.Frame();
        }
        EngineHost.SetTouches(new Touch { position = to, phase = TouchPhase.Ended });
        EngineHost.Frame();
        EngineHost.ClearTouches();
    }

    // Two fingers about the screen's centre touch down one after the other (Began, as Swipe starts), then move apart by
    // that many pixels (together when negative).
    static void Pinch(float spread)
    {
        // Each finger moves half the spread over 10 frames, hence spread/20 per frame. A negative
        // spread widens the start so closing ends 100 px from the centre: with -300, start is 250,
        // the step is -15, and the gap goes from 500 to 200.
        float x = Screen.width / 2f, y = Screen.height / 2f, step = spread / 20f, start = 100 + Mathf.Max(0, -spread / 2);
        EngineHost.SetTouches(new Touch { fingerId = 0, position = new Vector2(x - start, y), phase = TouchPhase.Began });
        EngineHost.Frame();
        // The second finger touches down a frame later, while the first is held stationary.
        EngineHost.SetTouches(new Touch { fingerId = 0, position = new Vector2(x - start, y), phase = TouchPhase.Stationary },
                              new Touch { fingerId = 1, position = new Vector2(x + start, y), phase = TouchPhase.Began });
        EngineHost.Frame();
        for (int i = 1; i <= 10; i++)
        {
            float offset = start + step * i;
            EngineHost.SetTouches(new Touch { fingerId = 0, position = new Vector2(x - offset, y), deltaPosition = new Vector2(-step, 0), phase = TouchPhase.Moved },
                                  new Touch { fingerId = 1, position = new Vector2(x + offset, y), deltaPosition = new Vector2(step, 0), phase = TouchPhase.Moved });
            EngineHost.Frame();
        }
        EngineHost.ClearTouches();
    }

    static float Number(string text)
    {
        // The invariant culture makes "0.5" parse whatever the machine's locale is. Bad text
        // throws FormatException, which Program prints.
        return float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
    }

    // A path's "name#n" is the n-th active object of that name under one parent (from 1), e.g. ScrollButton(Clone)#2.
    static GameObject Find(string path, Transform under = null)
    {
        // The path splits into a head, a 1-based index and an optional rest after a slash. A path
        // with no # is passed whole to Find, which accepts slash paths itself.
        Match nth = Regex.Match(path, "^([^#]*)#(\\d+)/?(.*)$");
        string head = nth.Success ? nth.Groups[1].Value : path;
        Transform found = under == null ? GameObject.Find(head)?.transform : under.Find(head);
        if (found != null && nth.Success)
        {
            string name = found.name;
            // The siblings are the parent's children, or all parentless transforms when the object
            // sits at the root.
            IEnumerable<Transform> siblings = found.parent != null ? found.parent.Cast<Transform>() : UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.parent == null);
            // Only siblings with activeSelf set are counted, and ElementAtOrDefault gives null
            // when there are fewer than n. For example, Slot#2/Icon takes the second active Slot
            // and then looks up Icon beneath it.
            found = siblings.Where(t => t.name == name && t.gameObject.activeSelf).ElementAtOrDefault(int.Parse(nth.Groups[2].Value) - 1);
            if (found != null && nth.Groups[3].Value != "")
                return Find(nth.Groups[3].Value, found);
        }
        // Transform.Find can return inactive objects, so this also rejects a match that is
        // inactive anywhere up its hierarchy.
        if (found == null || !found.gameObject.activeInHierarchy)
            throw new ArgumentException("no active object " + path);
        return found.gameObject;
    }

    /// <summary>
    /// Turns EngineHost's false result into an error that names the path.
    /// </summary>
    static void Check(bool done, string path)
    {
        if (!done)
            throw new ArgumentException(path + " takes no such event");
    }

    // A UI object's text, a filled Image's or a Slider's value, a world object's (collider or renderer) position as tap takes it.
    static void Show(Transform item, string indent)
    {
        Text text = item.GetComponent<Text>();
        Image image = item.GetComponent<Image>();
        Slider slider = item.GetComponent<Slider>();
        // Text is shown only when it is not empty. Numbers are printed in invariant format with up
        // to two decimals, and the position is world space. Inactive children are skipped along
        // with their subtrees.
        string shown = text != null && !string.IsNullOrEmpty(text.text) ? ": " + text.text : "";
        if (image != null && image.type == Image.Type.Filled)
            shown += FormattableString.Invariant($" fill {image.fillAmount:0.##}");
        if (slider != null)
            shown += FormattableString.Invariant($" value {slider.value:0.##} of {slider.minValue:0.##}..{slider.maxValue:0.##}");
        if (item.GetComponent<Collider>() != null || item.GetComponent<Renderer>() != null)
            shown += FormattableString.Invariant($" at {item.position.x:0.##} {item.position.y:0.##} {item.position.z:0.##}");
        Console.WriteLine(indent + item.name + shown);
        foreach (Transform child in item)
            if (child.gameObject.activeSelf)
                Show(child, indent + "  ");
    }
}
