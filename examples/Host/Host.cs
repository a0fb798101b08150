/*
 * Drives the engine from text commands. RegisterScenes finds the scene builder classes by
 * reflection, Start loads Menu, and Run passes each input line to Execute until a quit is
 * requested or the input ends. A background thread copies input lines into a blocking collection.
 * The main loop can then either wait for the next command or, in real-time mode, step frames while
 * no line is waiting. Execute turns a command into held keys, simulated UI events or frame runs,
 * and ScreenText prints the active hierarchy with the texts its widgets show. Every report goes to
 * the shared Output writer.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;

// The start: registers the scene builders, loads Menu and runs frames between typed commands.
public static class Host
{
    /// <summary>
    /// Command errors, misses and screen dumps all go to this writer; because it is a public static
    /// field, it can be swapped before Run to capture them.
    /// </summary>
    public static TextWriter Output = Console.Out;

    // Every static class named <Scene>Scene with a static Build() is the builder of scene <Scene>.
    public static void RegisterScenes()
    {
        foreach (Type t in typeof(Host).Assembly.GetTypes())
        {
            // Passing Type.EmptyTypes matches only a parameterless Build, so a type whose Build
            // takes arguments gets null here and is skipped.
            MethodInfo build = t.GetMethod("Build", BindingFlags.Public | BindingFlags.Static, Type.EmptyTypes);
            // The Length check keeps a class named just "Scene" from registering an empty scene
            // name; "MenuScene" registers as "Menu".
            if (t.Name.EndsWith("Scene") && t.Name.Length > 5 && build != null)
                EngineLoop.RegisterScene(t.Name.Substring(0, t.Name.Length - 5), (Action)build.CreateDelegate(typeof(Action)));
        }
        // Start always loads Menu, so Menu is registered with an empty builder when no MenuScene
        // class exists.
        if (!EngineLoop.HasScene("Menu"))
            EngineLoop.RegisterScene("Menu", () => { });
    }

    public static void Start()
    {
        EngineLoop.LoadScene("Menu");
        // One frame runs right after the load, before any command is read.
        EngineLoop.Step();
    }

    public static void Run(TextReader input)
    {
        var lines = new BlockingCollection<string>();
        // The thread is a background thread, so the process can exit while it is still blocked in
        // ReadLine.
        var reader = new Thread(() =>
        {
            string line;
            while ((line = input.ReadLine()) != null)
                lines.Add(line);
            // Marking the collection complete at end of input is what lets the main loop see
            // IsCompleted and leave.
            lines.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();
        while (!EngineLoop.QuitRequested)
        {
            string line;
            // With an infinite timeout, TryTake returns false only once adding is complete and the
            // queue is empty, so that path breaks. The Step branch is therefore reached only in
            // real-time mode, where a zero timeout makes each empty poll advance one frame.
            if (lines.TryTake(out line, EngineLoop.RealTime ? 0 : Timeout.Infinite))
                Execute(line);
            else if (lines.IsCompleted)
                break;
            else
                EngineLoop.Step();
        }
        // Preferences are saved once, whether the loop ended by a quit request or by the end of
        // input.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Rounds seconds over the frame time, with at least one frame; for example, with a frame time
    /// of 0.02, "0.5" gives 25 frames and "0" gives 1. Parsing uses the invariant culture, so the
    /// decimal point is always '.'.
    /// </summary>
    private static int FramesFor(string seconds) =>
        Math.Max(1, (int)Math.Round(float.Parse(seconds, CultureInfo.InvariantCulture) / EngineLoop.FrameTime));

    public static void Execute(string commandLine)
    {
        // A null separator splits on any whitespace, and RemoveEmptyEntries drops the empty pieces
        // that runs of spaces would leave.
        string[] a = commandLine.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with '#' are skipped without running a frame.
        if (a.Length == 0 || a[0].StartsWith("#"))
            return;
        // A missing argument raises IndexOutOfRangeException, a bad number FormatException and an
        // unknown key ArgumentException; these are reported and the loop goes on, while any other
        // exception propagates out of Run.
        try
        {
            switch (a[0].ToLowerInvariant())
            {
                case "wait":
                    EngineLoop.RunFrames(FramesFor(a[1]));
                    break;
                case "screen":
                    Output.Write(ScreenText());
                    break;
                case "quit":
                    Application.Quit();
                    break;
                case "key":
                    Input.Hold(Key(a[1]), 1);
                    // The key is held for one frame and two frames are run, one more than the
                    // hold, as hold and mouse also do below.
                    EngineLoop.RunFrames(2);
                    break;
                case "hold":
                    Input.Hold(Key(a[1]), FramesFor(a[2]));
                    EngineLoop.RunFrames(FramesFor(a[2]) + 1);
                    break;
                case "mouse":
                    Input.HoldMouse(MouseButton(a[1]), FramesFor(a[2]));
                    EngineLoop.RunFrames(FramesFor(a[2]) + 1);
                    break;
                case "click":
                    // Click joins all remaining words, so names with spaces such as "UI Root"
                    // work; type and select take a one-word name and treat the rest as text.
                    string name = string.Join(" ", a.Skip(1));
                    Report(UICamera.SimulateClick(Find(name)), name);
                    break;
                case "type":
                    Report(UICamera.SimulateType(Find(a[1]), string.Join(" ", a.Skip(2))), a[1]);
                    break;
                case "select":
                    Report(UICamera.SimulateSelect(Find(a[1]), string.Join(" ", a.Skip(2))), a[1]);
                    break;
                case "look":
                    // Moves the mouse by x and y, then runs one frame.
                    Input.MoveMouse(float.Parse(a[1], CultureInfo.InvariantCulture), float.Parse(a[2], CultureInfo.InvariantCulture));
                    EngineLoop.RunFrames(1);
                    break;
                default:
                    Output.WriteLine("Unknown command: " + a[0]);
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            Output.WriteLine("Bad command '" + commandLine.Trim() + "': " + e.Message);
        }
    }

    // The UI commands run two frames after the event; a miss is reported.
    private static void Report(bool done, string name)
    {
        // A false result from the simulated event is reported, but the two frames still run.
        if (!done)
            Output.WriteLine("No active object '" + name + "' takes that");
        EngineLoop.RunFrames(2);
    }

    // The active object of that name (or path end "Parent/Child"); the newest when there are several.
    private static GameObject Find(string path)
    {
        // Path parts are matched from the last one upward through parents, so "B/C" matches any
        // object C whose parent is B, at any depth; a miss returns null.
        string[] names = path.Split('/');
        return UnityEngine.Object.FindObjectsOfType<GameObject>().LastOrDefault(g =>
        {
            Transform t = g.transform;
            for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != names[i])
                    return false;
            return true;
        });
    }

    private static KeyCode Key(string name)
    {
        // A single digit maps to the top-row key, so "7" gives Alpha7 and not the KeyCode whose
        // numeric value is 7.
        if (name.Length == 1 && char.IsDigit(name[0]))
            return KeyCode.Alpha0 + (name[0] - '0');
        // Numeric text is refused because Enum.TryParse would accept any number; names ignore
        // case, so "space" gives Space.
        if (!int.TryParse(name, out _) && Enum.TryParse(name, true, out KeyCode key))
            return key;
        throw new ArgumentException("unknown key " + name);
    }

    private static int MouseButton(string name)
    {
        // "left", "right" and "middle" map to 0, 1 and 2; any other text must be a number, or a
        // FormatException is raised.
        int i = Array.IndexOf(new[] { "left", "right", "middle" }, name.ToLowerInvariant());
        return i >= 0 ? i : int.Parse(name, CultureInfo.InvariantCulture);
    }

    // The active objects of the scene, each shown with the texts of its UILabel and UIInput components.
    public static string ScreenText()
    {
        var sb = new StringBuilder();
        sb.AppendLine("[" + EngineLoop.CurrentScene + "]");
        // Only parentless objects start a walk; their children are reached through Print.
        foreach (GameObject root in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().Where(g => g.transform.parent == null))
            Print(root.transform, 0, sb);
        return sb.ToString();
    }

    /// <summary>
    /// Children are printed into their own buffer first. A node is written only if it has text or
    /// some descendant was written, and it is written before that buffer, indented two spaces per
    /// depth.
    /// </summary>
    private static bool Print(Transform t, int depth, StringBuilder sb)
    {
        if (!t.gameObject.activeInHierarchy)
            return false;
        string texts = string.Join(" ", t.GetComponents<Component>().Select(Text).Where(s => s != null));
        var children = new StringBuilder();
        bool shown = false;
        foreach (Transform child in t)
            shown |= Print(child, depth + 1, children);
        if (texts.Length == 0 && !shown)
            return false;
        sb.Append(' ', depth * 2).Append(t.name).AppendLine(texts.Length > 0 ? ": " + texts : "").Append(children);
        return true;
    }

    private static string Text(Component c)
    {
        // A disabled behaviour shows nothing, even if it is a label.
        if (c is Behaviour b && !b.enabled)
            return null;
        if (c is UIInput input)
            return "[input] \"" + (input.inputType == UIInput.InputType.Password ? new string('*', input.value.Length) : input.value) + "\"";
        if (c is UIToggle toggle)
            return toggle.value ? "[x]" : "[ ]";
        if (c is UIPopupList popup)
            return "[" + popup.value + "]";
        if (c is PlayerIcon icon)
            return "[" + icon.Sprite.spriteName + "]";
        if (c is ToolBtn slot && slot.ItemStack != null)
            return "[" + slot.ItemStack.DisplayItemName + "]";
        if (c is StatsUIBase stats)
            return "[" + string.Join(", ", stats.GetComponentsInChildren<UISprite>().GroupBy(s => s.spriteName).Select(g => g.Count() + " " + g.Key)) + "]";
        if (c is UISlider slider)
            return "[" + slider.value.ToString("0.##", CultureInfo.InvariantCulture) + "]";
        return c is UILabel label ? "\"" + label.text + "\"" : null;
    }
}
