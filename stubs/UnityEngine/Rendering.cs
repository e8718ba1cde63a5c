// Stand-in for the Unity engine's rendering types (Unity is not rebuilt; nothing is drawn): each
// keeps its visible state and says it in ToString().
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine {
    public class Camera : Behaviour {
        public float depth, fieldOfView = 60, nearClipPlane = 0.3f;
        public Matrix4x4 projectionMatrix;
        internal bool invertedCulling;

        /// <summary>
        /// Does nothing here. In Unity it makes the view matrix follow the camera's transform
        /// again.
        /// </summary>
        public void ResetWorldToCameraMatrix() { }

        public void ResetProjectionMatrix() {
            // Uses a fixed far plane of 1000 and the screen's aspect, while Unity rebuilds from
            // the camera's own aspect and farClipPlane.
            projectionMatrix = new Matrix4x4(N.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView * Mathf.Deg2Rad, (float)Screen.width / Screen.height, nearClipPlane, 1000));
        }

        public override string ToString() => base.ToString() + " depth " + depth + " fov " + fieldOfView + " near " + nearClipPlane
            + " projection x " + projectionMatrix.m00.ToString("f2") + (invertedCulling ? " culling inverted" : "");
    }

    public class Canvas : Behaviour { }

    public class Renderer : Component {
        public bool enabled = true;
        public Material material;

        public override string ToString() => GetType().Name + (enabled ? "" : " (disabled)") + (material == null ? "" : " " + material);
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer {
        public Color startColor = Color.white, endColor = Color.white;

        public override string ToString() => base.ToString() + " colours " + startColor + " to " + endColor;
    }

    public class MeshFilter : Component {
        public Mesh sharedMesh;

        public override string ToString() => "MeshFilter " + (sharedMesh == null ? "no mesh" : sharedMesh.ToString());
    }

    public class Mesh : Object {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];

        public override string ToString() => triangles.Length / 3 + " triangles, bounds "
            + vertices.Aggregate((a, b) => N.Vector3.Min(a, b)) + " to " + vertices.Aggregate((a, b) => N.Vector3.Max(a, b));
    }

    public class Shader : Object {
        /// <summary>
        /// Always makes a new shader, while Unity returns null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object {
        Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader) { name = shader.name; }

        public Color color {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value) { values[name] = value; }
        public Color GetColor(string name) => values.TryGetValue(name, out object value) ? (Color)value : default;
        public void SetVector(string name, Vector3 value) { values[name] = value; }
        public Vector3 GetVector(string name) => values.TryGetValue(name, out object value) ? (Vector3)value : default;
        public void SetPass(int pass) { }
        public override string ToString() => name + " {" + string.Join(", ", values.Select(v => v.Key + "=" + v.Value)) + "}";
    }

    // Keeps what was drawn in the last frame.
    public static class GL {
        public const int QUADS = 7;
        public static bool invertCulling;
        public static List<string> drawn = new List<string>();
        static Color color;
        static int vertices;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Color(Color c) { color = c; }
        public static void Begin(int mode) { vertices = 0; }
        public static void Vertex3(float x, float y, float z) { vertices++; }
        public static void End() { drawn.Add("quads, " + vertices + " vertices, colour " + color); }
    }
}
