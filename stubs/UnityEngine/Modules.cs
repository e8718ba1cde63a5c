// Stand-in for the Unity engine's UI text, VR and analytics modules (Unity and its analytics service
// are not rebuilt).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI {
    public class Text : Behaviour {
        string value;
        public Color color = Color.white;

        // Prints each text as it appears on a canvas.
        public string text {
            get { return value; }
            set {
                this.value = value;
                for (Transform t = transform; t != null; t = t.parent) {
                    if (t.GetComponent<Canvas>() != null) {
                        Console.WriteLine(t.gameObject.name + ": " + value);
                        break;
                    }
                }
            }
        }

        public override string ToString() => "Text \"" + text + "\" " + color;
    }
}

namespace UnityEngine.VR {
    public static class VRDevice {
        public static bool isPresent => OVRManager.isHmdPresent;
    }

    public static class VRSettings {
        public static bool showDeviceView = true;
    }
}

namespace UnityEngine.Analytics {
    public static class Analytics {
        public static List<string> sent = new List<string>();

        /// <summary>
        /// Records and prints the event and returns nothing. Unity sends it to the analytics
        /// service and returns an AnalyticsResult.
        /// </summary>
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) {
            string text = customEventName + " {" + string.Join(", ", eventData.Select(e => e.Key + "=" + e.Value)) + "}";
            sent.Add(text);
            Console.WriteLine("analytics: " + text);
        }
    }
}
