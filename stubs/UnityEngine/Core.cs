// Stand-in for the Unity engine's objects and player loop (Unity is not rebuilt): the loaded scene,
// the object tree, the lifecycle messages called by reflection, and the frame that the host runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine {
    public class Object {
        public string name;
        internal bool destroyed;

        public static T Instantiate<T>(T original) where T : Object {
            // Only a GameObject can be copied here, so a component throws InvalidCastException.
            // Unity clones a component's whole GameObject and returns the copy's component.
            GameObject copy = ((GameObject)(Object)original).Clone();
            copy.name += "(Clone)";
            if (copy.activeInHierarchy) Engine.Activate(copy, true);
            return (T)(Object)copy;
        }

        /// <summary>
        /// Queued objects are destroyed at the end of Frame, after camera messages and OnGUI. Unity
        /// destroys them after the Update loop, before rendering.
        /// </summary>
        public static void Destroy(Object obj) { Engine.pending.Add(obj); }

        public static void DestroyImmediate(Object obj) {
            if (obj.destroyed) return;
            obj.destroyed = true;
            if (obj is GameObject g) {
                foreach (Transform child in g.transform.children.ToArray()) DestroyImmediate(child.gameObject);
                foreach (Component c in g.components.ToArray()) DestroyImmediate(c);
                if (g.transform.parent != null && !g.transform.parent.gameObject.destroyed) g.transform.SetParent(null, false);
                Engine.scene.Remove(g);
            } else if (obj is Component c) {
                if (c.gameObject.activeInHierarchy) Engine.Call(c, "OnDisable");
                if (c.awoken) Engine.Call(c, "OnDestroy");
                c.gameObject.components.Remove(c);
            }
        }
    }

    public class Component : Object {
        public GameObject gameObject;
        internal bool awoken, started;

        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component Copy() {
            Component copy = (Component)MemberwiseClone();
            copy.awoken = copy.started = false;
            return copy;
        }
    }

    public class Behaviour : Component {
        /// <summary>
        /// This is a plain field, so setting it calls no OnEnable or OnDisable, and Wake and
        /// Activate call those even for a disabled behaviour. Unity calls them only for enabled
        /// ones.
        /// </summary>
        public bool enabled = true;

        public override string ToString() => GetType().Name + (enabled ? "" : " (disabled)");
    }

    public class MonoBehaviour : Behaviour {
        public static void print(object message) { Application.Log(message == null ? "Null" : message.ToString(), "", LogType.Log); }
    }

    public class GameObject : Object {
        public Transform transform;
        public List<Component> components = new List<Component>();
        public bool activeSelf { get; private set; } = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.scene.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// This matches the exact name only, whereas Unity also treats a name containing '/' as a
        /// path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new() {
            T component = new T { gameObject = this };
            components.Add(component);
            if (!Engine.loading && activeInHierarchy) Engine.Wake(component);
            return component;
        }

        public void SetActive(bool value) {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy && !Engine.loading) Engine.Activate(this, value);
        }

        internal GameObject Clone() {
            GameObject copy = new GameObject(name) { activeSelf = activeSelf };
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components) {
                Component k = c.Copy();
                k.gameObject = copy;
                copy.components.Add(k);
            }
            foreach (Transform child in transform.children) child.gameObject.Clone().transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Transform : Component {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }
        public List<Transform> children = new List<Transform>();

        public Matrix4x4 localToWorldMatrix => new Matrix4x4(N.Matrix4x4.CreateScale(localScale) * N.Matrix4x4.CreateFromQuaternion(localRotation)
            * N.Matrix4x4.CreateTranslation(localPosition) * (parent == null ? N.Matrix4x4.Identity : parent.localToWorldMatrix.m));

        public Vector3 position {
            get { return localToWorldMatrix.MultiplyPoint(Vector3.zero); }
            set {
                N.Matrix4x4.Invert(parent == null ? N.Matrix4x4.Identity : parent.localToWorldMatrix.m, out N.Matrix4x4 worldToParent);
                localPosition = N.Vector3.Transform(value, worldToParent);
            }
        }

        public Quaternion rotation {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : (Quaternion)N.Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 localEulerAngles {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 up => rotation * Vector3.up;

        /// <summary>
        /// A null relativeTo throws here, whereas Unity then moves the object in world space.
        /// </summary>
        public void Translate(Vector3 translation, Transform relativeTo) { position = position + relativeTo.rotation * translation; }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays) {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public override string ToString() => "at " + position + " rotation " + rotation.eulerAngles + " scale " + localScale;
    }

    public static class Resources {
        public static Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static Object Load(string path) => assets.TryGetValue(path, out Object asset) ? asset : null;
    }

    // The player loop: what Unity does when it loads a scene and for each frame.
    public static class Engine {
        public static List<GameObject> scene = new List<GameObject>();
        public static bool quit;
        internal static List<Object> pending = new List<Object>();
        internal static bool loading;

        // Unloads the scene, builds the new one, then wakes its active objects.
        public static void Load(Action build, Action beforeAwake) {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            foreach (GameObject g in scene.ToArray()) if (g.transform.parent == null) Object.DestroyImmediate(g);
            pending.Clear();
            quit = false;
            Time.time = 0;
            loading = true;
            build();
            beforeAwake?.Invoke();
            loading = false;
            foreach (GameObject g in scene.ToArray()) if (g.activeInHierarchy) foreach (Component c in g.components.ToArray()) Wake(c);
        }

        public static void Frame() {
            Time.time += Time.deltaTime;
            GUI.drawn.Clear();
            GL.drawn.Clear();
            foreach (MonoBehaviour b in Behaviours()) if (!b.started && !b.destroyed) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in Behaviours()) if (b.started && !b.destroyed) Call(b, "Update");
            foreach (Camera camera in scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Camera>()).Where(c => c.enabled).OrderBy(c => c.depth).ToList()) {
                Send(camera.gameObject, "OnPreCull");
                Send(camera.gameObject, "OnPreRender");
                camera.invertedCulling = GL.invertCulling;
                Send(camera.gameObject, "OnPostRender");
            }
            // OnGUI runs once per frame here, whereas Unity may call it several times a frame,
            // once per GUI event.
            foreach (MonoBehaviour b in Behaviours()) if (!b.destroyed) Call(b, "OnGUI");
            foreach (Object o in pending.ToArray()) Object.DestroyImmediate(o);
            pending.Clear();
            Input.lastKeys = new HashSet<string>(Input.keys);
            GUI.click = null;
        }

        static List<MonoBehaviour> Behaviours() => scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        static void Send(GameObject g, string method) {
            foreach (Component c in g.components.ToArray()) Call(c, method);
        }

        internal static void Wake(Component c) {
            if (!c.awoken) {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (!c.destroyed) Call(c, "OnEnable");
        }

        internal static void Activate(GameObject g, bool on) {
            foreach (Component c in g.components.ToArray()) {
                if (on) Wake(c);
                else if (c.awoken) Call(c, "OnDisable");
            }
            foreach (Transform child in g.transform.children.ToArray()) if (child.gameObject.activeSelf) Activate(child.gameObject, on);
        }

        // A script's exception is logged and the frame goes on, as in Unity.
        internal static void Call(Component c, string method) {
            try {
                // A Start that returns an IEnumerator is invoked here, but its body never runs.
                // Unity runs such a Start as a coroutine.
                c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(c, null);
            } catch (TargetInvocationException e) {
                Application.Log(e.InnerException.GetType().Name + ": " + e.InnerException.Message, e.InnerException.StackTrace, LogType.Exception);
            }
        }
    }
}
