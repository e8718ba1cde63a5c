// Stand-in for the Unity engine's input, time, screen, application and IMGUI (Unity is not rebuilt):
// the host sets the input of each frame, and IMGUI keeps what was drawn in the last frame.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum KeyCode { A, C, D, E, M, Q, S, V, W, X, Z, Space, BackQuote, Escape }

    public enum CursorLockMode { None, Locked }

    public enum LogType { Log, Exception }

    public static class Input {
        // Key names held this frame and the last: KeyCode names, Mouse0/Mouse1 and controller buttons.
        public static HashSet<string> keys = new HashSet<string>(), lastKeys = new HashSet<string>();
        public static Dictionary<string, Vector2> axes = new Dictionary<string, Vector2>();

        // Holds these keys from the next frame on, each pressed anew.
        public static void Hold(IEnumerable<string> names) {
            keys = new HashSet<string>(names);
            lastKeys.ExceptWith(keys);
        }

        public static bool Down(string key) => keys.Contains(key) && !lastKeys.Contains(key);
        public static Vector2 Axis(string name) => axes.TryGetValue(name, out Vector2 value) ? value : default;
        public static bool GetKey(KeyCode key) => keys.Contains(key.ToString());
        public static bool GetKeyDown(KeyCode key) => Down(key.ToString());
        public static bool GetMouseButton(int button) => keys.Contains("Mouse" + button);
        public static bool GetMouseButtonDown(int button) => Down("Mouse" + button);
        public static bool GetMouseButtonUp(int button) => lastKeys.Contains("Mouse" + button) && !keys.Contains("Mouse" + button);
        public static float GetAxis(string name) => name == "Mouse X" ? Axis("mouse").x : Axis("mouse").y;
    }

    public static class Cursor {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class Time {
        public static float deltaTime = 1 / 60f;
        public static float time;
    }

    public static class Screen {
        public static int width = 1920, height = 1080;
    }

    public static class Application {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        public static void Quit() { Engine.quit = true; }

        internal static void Log(string message, string stackTrace, LogType type) {
            Console.WriteLine("log: " + message);
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }

    public static class GUI {
        public static List<string> drawn = new List<string>();
        // The label of the button that the host clicks in this frame.
        public static string click;

        public static string TextArea(Rect position, string text) {
            drawn.Add("text area " + position + ":\n" + text);
            return text;
        }

        public static bool Button(Rect position, string text) {
            drawn.Add("button [" + text + "] " + position);
            return text == click;
        }
    }
}
