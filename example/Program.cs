// The console host, playing Unity's part: it loads the scene stand-in, runs a frame for each typed
// line (N frames when the line ends in a number N) holding the keys and events that the line names,
// and prints what the screen would show.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

static class Program {
    static void Main(string[] args) {
        // A missing "--scene", or one with nothing after it, leaves null here, so the main scene
        // is loaded.
        string scene = args.SkipWhile(a => a != "--scene").Skip(1).FirstOrDefault() ?? "Main";
        Scenes.Load(scene, () => {
            // This runs after the objects exist but before any Awake, so each Awake and OnEnable
            // already sees these switches.
            if (args.Contains("--nohmd")) TrackerSpoofer.noHMD = true;
            if (args.Contains("--spoof")) TrackerSpoofer.enabled = true;
            if (args.Contains("--always-tracked")) TrackerSpoofer.alwaysTracked = true;
            if (args.Contains("--cv1-fov")) TrackerSpoofer.cv1Fov = true;
        });
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null) {
            if (line.Trim() == "show") {
                Show();
                continue;
            }
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A trailing integer is the frame count, so "w 10" holds w for ten frames. "mouse=1,2"
            // and "a 0" both give 0 and run one frame, and in "a 0" the "0" stays as a key name.
            int frames = words.Length > 0 && int.TryParse(words[^1], out int n) ? n : 0;
            if (frames > 0) words = words[..^1];
            Input.Hold(words.Where(w => !w.Contains('=')));
            // Axes are cleared on each line, so a stick or mouse value lasts only for the frames
            // of the line that sets it.
            Input.axes.Clear();
            foreach (string word in words.Where(w => w.Contains('='))) Apply(word);
            for (int i = 0; i < Math.Max(frames, 1) && !Engine.quit; i++) Engine.Frame();
        }
    }

    // name=value for the mouse, a thumbstick, a button click or a device event.
    static void Apply(string word) {
        string[] parts = word.Split('=');
        string[] values = parts[1].Split(',');
        // Values that fail to parse count as 0, so "head=1,x,2" gives (1, 0, 2).
        float[] n = values.Select(v => float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0).ToArray();
        // A sensor word with two values sets presence, as in "sensor=2,on". A longer one sets a
        // pose as id, x, y, z and Euler angles, as in "sensor=1,0,1.5,1,0,90,0". Any name not
        // listed is a thumbstick axis.
        if (parts[0] == "click") GUI.click = parts[1];
        else if (parts[0] == "mouse") Input.axes["mouse"] = new Vector2(n[0], n[1]);
        else if (parts[0] == "tracking") OVRManager.tracker.positionTracked = parts[1] == "on";
        else if (parts[0] == "head") OVRManager.display.headPosition = new Vector3(n[0], n[1], n[2]);
        else if (parts[0] == "sensor" && values.Length == 2) OVRManager.tracker.present[(int)n[0]] = values[1] == "on";
        else if (parts[0] == "sensor") OVRManager.tracker.poses[(int)n[0]] = new OVRPose { position = new Vector3(n[1], n[2], n[3]), orientation = Quaternion.Euler(n[4], n[5], n[6]) };
        else Input.axes[parts[0]] = new Vector2(n[0], n[1]);
    }

    static void Show() {
        foreach (string s in GUI.drawn) Console.WriteLine("gui: " + s);
        foreach (string s in GL.drawn) Console.WriteLine("gl: " + s);
        foreach (GameObject g in Engine.scene.Where(g => g.transform.parent == null)) Print(g, "");
    }

    static void Print(GameObject g, string indent) {
        // An inactive object is skipped along with its whole subtree.
        if (!g.activeSelf) return;
        Console.WriteLine(indent + g.name + " " + g.transform);
        foreach (Component c in g.components) Console.WriteLine(indent + "  - " + c);
        foreach (Transform child in g.transform.children) Print(child.gameObject, indent + "  ");
    }
}
