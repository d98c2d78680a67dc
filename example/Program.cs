// The part of Unity's player that is not here: builds the scene, runs the engine stand-in's frame loop in
// real time, takes typed commands (click, type, toggle) and prints the visible screen after each.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Printed at start and whenever a command names no visible widget, has an unknown verb or
    /// names a widget of the wrong kind.
    /// </summary>
    const string Usage = "Commands: click <name|number>, type <name|number> <text>, toggle <name|number>";

    public static void Main()
    {
        var root = Scene.Build();
        // Set by Application.quitting; the frame loop checks it once per pass and ends when it
        // becomes true.
        bool quit = false;
        Application.quitting += () => quit = true;
        var commands = new BlockingCollection<string>();
        // Console.ReadLine blocks, so input is read on its own thread and handed over through the
        // collection. IsBackground lets the process exit while that thread still waits for a line.
        new Thread(() =>
        {
            for (string line; (line = Console.ReadLine()) != null;) commands.Add(line);
            // Marks the end of input so the loop below can stop once every queued command has been
            // handled.
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();
        Console.WriteLine(Usage);
        var clock = Stopwatch.StartNew();
        // printAt > 0 is the time in seconds at which the next screen is due; 0 means the screen
        // is printed and the loop waits for a command. It starts at 1, so the first screen comes
        // after about a second of frames.
        double last = 0, printAt = 1;
        while (!quit)
        {
            double now = clock.Elapsed.TotalSeconds;
            // The frame's delta time is the real time since the previous pass, roughly 0.02 s plus
            // the time the pass itself took.
            Application.RunFrame((float)(now - last));
            last = now;
            if (printAt > 0 && now >= printAt)
            {
                Console.Write(Print(root));
                printAt = 0;
            }
            else if (printAt == 0 && commands.TryTake(out string command))
            {
                Do(root, command);
                // A command gets 1.5 s of frames before the screen is printed, so request
                // callbacks and fades can move on. For example, a command taken at now = 10.0
                // gives printAt = 11.5, and the screen appears on the first pass with now ≥ 11.5.
                printAt = now + 1.5;
            }
            else if (printAt == 0 && commands.IsCompleted) break;
            Thread.Sleep(20);
        }
    }

    // The active objects, depth first, in the order of the printed screen.
    static IEnumerable<GameObject> Walk(GameObject obj) => obj.activeInHierarchy
        ? new[] { obj }.Concat(obj.transform.Cast<Transform>().SelectMany(t => Walk(t.gameObject)))
        : Enumerable.Empty<GameObject>();

    /// <summary>
    /// A widget's number is its index in this list plus one; Print and Do each rebuild the list, so
    /// numbers change when the visible views change.
    /// </summary>
    static List<GameObject> Widgets(GameObject root) => Walk(root)
        .Where(g => g.GetComponent<Button>() != null || g.GetComponent<InputField>() != null || g.GetComponent<Toggle>() != null).ToList();

    public static string Print(GameObject root)
    {
        var widgets = Widgets(root);
        // The header needs a child named Nav with a Nav component and names its CurrentView.
        var screen = new StringBuilder("== " + root.transform.Find("Nav").GetComponent<Nav>().CurrentView.name + " ==\n");
        foreach (var obj in Walk(root))
        {
            int n = widgets.IndexOf(obj) + 1;
            var text = obj.GetComponent<Text>();
            var field = obj.GetComponent<InputField>();
            var toggle = obj.GetComponent<Toggle>();
            // Buttons are tested first, so a button that also has a Text shows its label beside
            // its name.
            if (obj.GetComponent<Button>() != null) screen.AppendLine($"[{n}] {obj.name}" + (text != null ? ": " + text.text : ""));
            else if (field != null) screen.AppendLine($"[{n}] {obj.name} = \"{field.text}\"");
            else if (toggle != null) screen.AppendLine($"[{n}] {obj.name} [{(toggle.isOn ? "x" : " ")}]");
            else if (text != null && text.text != "")
                screen.AppendLine($"{obj.name}: {text.text}" + (text.color.Equals(Color.black) ? "" : " (error)") + (text.alpha < 1 ? $" (fading, alpha {text.alpha:0.00})" : ""));
        }
        var media = root.transform.Find("MediaManagerLight").GetComponent<MediaManagerLight>();
        // The preview lines go by each object's own active flag, not by whether it is active in
        // the hierarchy.
        if (media.video.activeSelf)
            screen.AppendLine($"preview: video {media.player.VideoPath} at {media.player.GetCurrentTimeMs():0} ms, " + (media.player.IsPlaying() ? "playing" : "paused") + $", side {media.side}, camera {media.cam.transform.rotation}");
        if (media.panoBall.activeSelf)
        {
            var texture = media.panoBall.GetComponent<MeshRenderer>().material.mainTexture;
            screen.AppendLine($"preview: panorama {media.panoBall.GetComponent<PanoLoader>().PanoUrl}, " + (texture == null ? "no image" : texture.bytes.Length + " bytes") + $", camera {media.cam.transform.rotation}");
        }
        return screen.ToString();
    }

    public static void Do(GameObject root, string command)
    {
        // A limit of three pieces keeps the rest of the line whole: "type Ac hello world" gives
        // "type", "Ac" and "hello world".
        string[] words = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var widgets = Widgets(root);
        // A number from 1 to the widget count picks by position; anything else, including "0" or
        // an out-of-range number, is looked up as a name, and the first visible widget with that
        // name wins.
        var target = words.Length < 2 ? null
            : int.TryParse(words[1], out int n) && n >= 1 && n <= widgets.Count ? widgets[n - 1] : widgets.FirstOrDefault(g => g.name == words[1]);
        string verb = words.Length > 0 ? words[0] : "";
        var field = target?.GetComponent<InputField>();
        var toggle = target?.GetComponent<Toggle>();
        if (verb == "click" && target?.GetComponent<Button>() != null) target.GetComponent<Button>().onClick.Invoke();
        else if (verb == "type" && field != null)
        {
            // Select goes first so the field's ISelectHandler components see the selection before
            // the text changes.
            field.Select();
            field.text = words.Length > 2 ? words[2] : "";
            // A missing text empties the field. onEndEdit then gets the new text as if the user
            // had finished editing.
            field.onEndEdit.Invoke(field.text);
        }
        else if (verb == "toggle" && toggle != null) toggle.isOn = !toggle.isOn;
        else Console.WriteLine(target == null && words.Length > 1 ? "Nothing visible is called " + words[1] : Usage);
    }
}
