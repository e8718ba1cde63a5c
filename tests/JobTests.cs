using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.VR;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the scene stand-in and drives frames as the example host does.
public static class Game {
    /// <summary>
    /// The callback given to Scenes.Load sets the four TrackerSpoofer flags from the arguments,
    /// which are all false by default.
    /// </summary>
    public static void Load(bool noHmd = false, bool spoof = false, bool alwaysTracked = false, bool cv1Fov = false) {
        Scenes.Load("Main", () => {
            TrackerSpoofer.noHMD = noHmd;
            TrackerSpoofer.enabled = spoof;
            TrackerSpoofer.alwaysTracked = alwaysTracked;
            TrackerSpoofer.cv1Fov = cv1Fov;
        });
        // Sets TrackerManager's private static cameraIndex and lastCameraIndex to -1 through
        // reflection, so values left by an earlier test in the same process do not carry into this
        // one.
        foreach (string name in new[] { "cameraIndex", "lastCameraIndex" }) typeof(TrackerManager).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
        // Also static, and the Mirror test changes it. Each test starts with it true, and Mirror
        // expects that as a negative projection x scale.
        CameraManager.flip = true;
        Analytics.sent.Clear();
        Input.axes.Clear();
    }

    // Runs frames holding the keys, pressed anew.
    public static void Run(int frames, params string[] keys) {
        // Hold drops these names from the previous frame's set, so each one reads as newly pressed
        // even if the last call held it too.
        Input.Hold(keys);
        for (int i = 0; i < frames; i++) Engine.Frame();
    }

    // Presses each key in a frame of its own, then runs one more frame, in which messages show.
    public static void Press(params string[] keys) {
        // Press("Z", "Z", "Z") runs four frames: Z, Z, Z, then one with nothing held. That makes
        // three separate presses, not one long hold.
        foreach (string key in keys) Run(1, key);
        Run(1);
    }

    public static GameObject Obj(string name) => Engine.scene.First(g => g.name == name);
    /// <summary>
    /// Indexes trackers by the same id that the device's present, poses and frustums arrays use in
    /// these tests.
    /// </summary>
    public static Tracker Sensor(int id) => TrackerManager.Instance.trackers[id];
    public static OVRTracker Device => OVRManager.tracker;
    // TrackerSpoofer binds the Spoof objects of the first scene loaded in the process.
    public static Transform[] Spoofs => (Transform[])typeof(TrackerSpoofer).GetField("spoofs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    // Whether the message shows on both canvases.
    public static bool Shown(string text) => new[] { "CanvasHMD", "CanvasScreen" }.All(c => Obj(c).transform.children.Any(m => m.GetComponent<Text>().text == text));
}

public class JobTests {
    static Transform Eye => Game.Obj("CenterEyeAnchor").transform;

    /// <summary>
    /// With the head at height 1.6, the eye anchor still reads local zero, the rig sits at (0, 0,
    /// -0.5), and the first frame sends one startGame event naming a 100 by 70 FOV and two sensors.
    /// </summary>
    [Fact]
    public void StartWithHeadset() {
        Game.Load();
        OVRManager.display.headPosition = new Vector3(0, 1.6f, 0);
        Game.Run(1);
        Assert.Equal(Vector3.zero, Eye.localPosition);
        Assert.Equal(0.001f, Eye.GetComponent<Camera>().nearClipPlane);
        Assert.False(Game.Obj("chair").activeSelf || Game.Obj("ThirdCamera").activeSelf);
        Assert.Equal(new Vector3(0, 0, -0.5f), Game.Obj("OVRCameraRig").transform.position);
        Assert.Equal("startGame {Device=Headset stand-in, FOV=100x70, Sensor Count=2}", Analytics.sent.Single());
    }

    [Fact]
    public void StartWithoutHeadset() {
        // Without a headset, every sensor camera is on at depth 1, with no tint and no Tracker
        // component, and no analytics event is sent.
        Game.Load(noHmd: true);
        Game.Run(1);
        Assert.False(Game.Obj("rift_cv1").activeSelf);
        Assert.Contains(GUI.drawn, d => d.Contains("No HMD attached!"));
        Assert.All(TrackerManager.Instance.trackers, t => Assert.True(t.sensorCamera.enabled && t.sensorCamera.depth == 1 && !t.cameraTint.activeSelf && t.GetComponent<Tracker>() == null));
        Assert.Null(TrackerManager.Instance.GetComponent<TrackerManager>());
        Assert.Empty(Analytics.sent);
    }

    /// <summary>
    /// Skip(1) drops the launch event. Space recenters from the keyboard and RawButton.Back from
    /// the controller, and each sends its own event.
    /// </summary>
    [Fact]
    public void Recenter() {
        Game.Load();
        Game.Run(1);
        OVRManager.display.headPosition = new Vector3(0.3f, 1.6f, 0.2f);
        Game.Press("Space");
        Assert.Equal(Vector3.zero, Eye.localPosition);
        Game.Run(1, "RawButton.Back");
        Assert.Equal(new[] { "startGame {Recenter=Keyboard}", "startGame {Recenter=Controller}" }, Analytics.sent.Skip(1));
    }

    [Fact]
    public void TrackingOrigin() {
        // X switches to eye level, which raises the rig to y 1.25. RawButton.Y switches back to
        // floor level, and z stays -0.5 throughout.
        Game.Load();
        Transform rig = Game.Obj("OVRCameraRig").transform;
        Game.Press("X");
        Assert.True(Game.Shown("Tracking: Eye Level"));
        Assert.Equal(new Vector3(0, 1.25f, -0.5f), rig.position);
        Game.Press("RawButton.Y");
        Assert.True(Game.Shown("Tracking: Floor Level"));
        Assert.Equal(new Vector3(0, 0, -0.5f), rig.position);
        Assert.Equal(new[] { "trackingMode {Mode=Eye Level, Input=Keyboard}", "trackingMode {Mode=Floor Level, Input=Controller}" }, Analytics.sent.Skip(1));
    }

    [Fact]
    public void CameraViews() {
        // C, RawButton.DpadRight, RawButton.X and then C step through sensor 1, sensor 2, third
        // person and the headset view. Sensor views enable the screen canvas and turn the device
        // view off, and the headset view undoes both.
        Game.Load();
        Tracker first = Game.Sensor(0);
        Game.Press("C");
        Assert.True(Game.Shown("Camera: Sensor 1 View (Mirrored)"));
        Assert.True(first.sensorCamera.enabled && first.cameraBorder.enabled && first.cameraTint.activeSelf);
        Assert.True(GUIManager.canvasScreen.enabled);
        Assert.False(VRSettings.showDeviceView);
        Game.Press("RawButton.DpadRight");
        Assert.True(Game.Shown("Camera: Sensor 2 View (Mirrored)"));
        Assert.False(first.sensorCamera.enabled);
        Game.Press("RawButton.X");
        Assert.True(Game.Shown("Camera: Third Person View"));
        Assert.True(Game.Obj("ThirdCamera").activeSelf);
        Game.Press("C");
        Assert.True(Game.Shown("Camera: HMD View"));
        Assert.False(GUIManager.canvasScreen.enabled || Game.Obj("ThirdCamera").activeSelf);
        Assert.True(VRSettings.showDeviceView);
    }

    [Fact]
    public void Mirror() {
        // A negative m00 means the sensor projection flips x. The inverted culling is held on the
        // camera, and GL.invertCulling is false after the frame.
        Game.Load();
        Camera camera = Game.Sensor(0).sensorCamera;
        Game.Run(1, "C");
        Assert.True(camera.projectionMatrix.m00 < 0);
        Assert.Contains("culling inverted", camera.ToString());
        Assert.False(GL.invertCulling);
        Game.Press("M");
        Assert.True(Game.Shown("Mirrored View Disabled"));
        Assert.True(camera.projectionMatrix.m00 > 0);
        Assert.DoesNotContain("culling inverted", camera.ToString());
        Game.Press("RawButton.DpadLeft");
        Assert.True(Game.Shown("Mirrored View"));
    }

    [Fact]
    public void Chair() {
        // Each toggle sends chairToggle with the new state and the input source.
        Game.Load();
        Game.Press("V");
        Assert.True(Game.Shown("Chair: On") && Game.Obj("chair").activeSelf);
        Game.Press("RawButton.B");
        Assert.True(Game.Shown("Chair: Off") && !Game.Obj("chair").activeSelf);
        Assert.Equal(new[] { "chairToggle {State=True, Input=Keyboard}", "chairToggle {State=False, Input=Controller}" }, Analytics.sent.Skip(1));
    }

    [Fact]
    public void Bounds() {
        // From the start, Z shows Classic bounds: frustum and front lines, no grid. Button.One
        // turns the grid on in gridColor, Intersection fades it to gridColorFaded, and Off hides
        // everything. Take(2) checks only the first two mode events.
        Game.Load();
        Tracker t = Game.Sensor(1);
        Renderer grid = t.frustum.GetComponent<MeshRenderer>();
        Game.Run(1, "Z");
        Assert.True(t.frustum.GetComponent<LineRenderer>().enabled && t.frontLine.GetComponent<LineRenderer>().enabled && !grid.enabled);
        Game.Run(1, "Button.One");
        Assert.True(grid.enabled);
        Assert.Equal(TrackerManager.Instance.gridColor, grid.material.GetColor("_GridColor"));
        Game.Press("Z");
        Assert.True(Game.Shown("Bounds: Intersection") && IntersectionManager.renderer.enabled);
        Assert.Equal(TrackerManager.Instance.gridColorFaded, grid.material.GetColor("_GridColor"));
        Game.Press("Z");
        Assert.True(Game.Shown("Bounds: Off"));
        Assert.False(grid.enabled || t.frustum.GetComponent<LineRenderer>().enabled || t.frontLine.GetComponent<LineRenderer>().enabled || IntersectionManager.renderer.enabled);
        Assert.Equal(new[] { "boundMode {Mode=Classic, Input=Keyboard}", "boundMode {Mode=Fancy, Input=Controller}" }, Analytics.sent.Skip(1).Take(2));
    }

    [Fact]
    public void SensorsFollowTheDevice() {
        // Swaps device sensor 1 for sensor 2 at (1, 2, -1) with an 80 by 60.5 FOV.
        Game.Load();
        Game.Device.present[1] = false;
        Game.Device.present[2] = true;
        Game.Device.poses[2].position = new Vector3(1, 2, -1);
        Game.Device.frustums[2].fov = new Vector2(80, 60.5f);
        Game.Run(10);
        Assert.False(Game.Sensor(1).gameObject.activeSelf);
        Tracker t = Game.Sensor(2);
        Assert.True(t.gameObject.activeSelf);
        Assert.Equal(1, t.transform.localPosition.x, 2);
        Assert.Equal(2, t.transform.localPosition.y, 3);
        Assert.Equal(66, t.sensorCamera.fieldOfView);
        Vector3 scale = t.frustum.transform.localScale;
        // The expected values are 2.5·tan(80°/2) = 2.5·0.8391 ≈ 2.098 and 2.5·tan(60.5°/2) =
        // 2.5·0.5832 ≈ 1.458.
        Assert.Equal(2.098f, scale.x, 3);
        Assert.Equal(1.458f, scale.y, 3);
        Assert.Equal(2.5f, scale.z);
    }

    [Fact]
    public void TrackingLost() {
        // With Classic bounds shown, losing tracking gives the bad bound colour, a red front line
        // end, the tint, the not-tracked overlap colour, and one GL quad of four vertices in
        // half-transparent red. Restoring tracking reverses all of it and draws no quad.
        Game.Load();
        Game.Run(1, "Z");
        Tracker t = Game.Sensor(0);
        Material overlap = IntersectionManager.renderer.material;
        Game.Device.positionTracked = false;
        Game.Run(1);
        Assert.Equal(TrackerManager.Instance.boundColorBad, t.frustum.GetComponent<Renderer>().material.GetColor("_BoundColor"));
        Assert.Equal(Color.red, t.frontLine.GetComponent<LineRenderer>().endColor);
        Assert.True(t.cameraTintRenderer.enabled);
        Assert.Equal(IntersectionManager.Instance.colorNotTracked, overlap.GetColor("_Color"));
        Assert.Equal("quads, 4 vertices, colour RGBA(1.000, 0.000, 0.000, 0.500)", GL.drawn.Single());
        Game.Device.positionTracked = true;
        Game.Run(1);
        Assert.Equal(TrackerManager.Instance.boundColorGood, t.frustum.GetComponent<Renderer>().material.GetColor("_BoundColor"));
        Assert.Equal(TrackerManager.Instance.lineColor, t.frustum.GetComponent<LineRenderer>().startColor);
        Assert.False(t.cameraTintRenderer.enabled);
        Assert.Equal(IntersectionManager.Instance.colorTracked, overlap.GetColor("_Color"));
        Assert.Empty(GL.drawn);
    }

    // Whether every vertex lies within the sensor's closed cone.
    static bool InsideCone(Mesh mesh, int sensor) {
        // Inverting the closed frustum's local-to-world matrix brings each vertex into the cone's
        // own space. There the check treats the cone as a square pyramid from the origin along +Z
        // to depth 1, with |x| and |y| no larger than z, plus 1e-3 of slack.
        System.Numerics.Matrix4x4.Invert(Game.Sensor(sensor).frustumClosed.transform.localToWorldMatrix.m, out System.Numerics.Matrix4x4 toCone);
        return mesh.vertices.Select(v => System.Numerics.Vector3.Transform(v, toCone))
            .All(p => p.Z > -1e-3f && p.Z < 1.001f && System.Math.Abs(p.X) < p.Z + 1e-3f && System.Math.Abs(p.Y) < p.Z + 1e-3f);
    }

    static float Width(Mesh mesh) => mesh.vertices.Max(v => v.x) - mesh.vertices.Min(v => v.x);

    [Fact]
    public void OverlapVolume() {
        Game.Load();
        // Three presses of Z step through Classic, Fancy and Intersection bounds.
        Game.Press("Z", "Z", "Z");
        Game.Run(10);
        MeshFilter overlap = IntersectionManager.Instance.intersection.GetComponent<MeshFilter>();
        Mesh pair = overlap.sharedMesh;
        Assert.True(InsideCone(pair, 0) && InsideCone(pair, 1));
        OVRManager.display.headPosition = new Vector3(0.2f, 1, 0);
        Game.Run(2);
        Assert.Equal(Eye.position, IntersectionManager.renderer.material.GetVector("_CameraPos"));
        Game.Device.present[2] = true;
        Game.Run(10);
        Mesh three = overlap.sharedMesh;
        // Adding sensor 2 must widen the mesh by over 0.1 and destroy the old mesh, which is
        // checked through Object's private destroyed field.
        Assert.True(Width(three) > Width(pair) + 0.1f);
        Assert.True((bool)typeof(Object).GetField("destroyed", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pair));
        // Nothing is rebuilt while the overlap is hidden; showing it again rebuilds it.
        Game.Press("Z");
        Game.Device.present[2] = false;
        Game.Device.poses[1].position = new Vector3(10, 1.5f, 10);
        Game.Run(10);
        Assert.Same(three, overlap.sharedMesh);
        // From Off, these presses reach Intersection again. With sensor 2 gone and sensor 1 moved
        // to (10, 1.5, 10), the rebuild leaves no mesh.
        Game.Press("Z", "Z", "Z");
        Assert.Null(overlap.sharedMesh);
    }

    [Fact]
    public void UpsideDownSensor() {
        Game.Load();
        Transform camera = Game.Sensor(0).sensorCamera.transform;
        // Euler(0, 135, 180) turns the sensor upside down, and the camera must answer with a local
        // roll of 180. Once the sensor is level again, the stub's exact equality requires
        // identity.
        Game.Device.poses[0].orientation = Quaternion.Euler(0, 135, 180);
        Game.Run(10);
        Assert.Equal(180, camera.localEulerAngles.z, 3);
        Game.Device.poses[0].orientation = Quaternion.Euler(0, 135, 0);
        Game.Run(10);
        Assert.True(camera.localRotation == Quaternion.identity);
    }

    [Fact]
    public void DebugPanel() {
        Game.Load();
        Game.Device.poses[1].orientation = Quaternion.Euler(10, 20, 30);
        Game.Run(10);
        string panel = GUI.drawn.Single(d => d.Contains("trackerCount"));
        // The rect at x 1640 and 280 wide ends at Screen.width 1920. The rotation set by Euler(10,
        // 20, 30) must read back as those angles.
        Assert.StartsWith("text area (x:1640, y:40, width:280, height:340):\ntrackerCount: 2\n", panel);
        Assert.Contains("id: 1 | present: True | poseValid: True\nid: 1 | fov: (100.0, 70.0)\nid: 1 | position: (", panel);
        Assert.Contains("1.5000, 1.0000)\nid: 1 | rotation: (10.0000, 20.0000, 30.0000)", panel);
        Assert.Contains("id: 3 | present: False | poseValid: False", panel);
    }

    [Fact]
    public void LogPanel() {
        Game.Load();
        MonoBehaviour.print("first line");
        Game.Run(1);
        Assert.Contains(GUI.drawn, d => d.Contains("\nfirst line"));
        // GUI.click stays set for both frames, but once the button reads Show it no longer matches
        // Hide, so the log hides only once.
        GUI.click = "Hide";
        Game.Run(2);
        Assert.DoesNotContain(GUI.drawn, d => d.Contains("first line"));
        Assert.Contains(GUI.drawn, d => d.StartsWith("button [Show]"));
        GUI.click = "Show";
        Game.Run(2);
        Assert.Contains(GUI.drawn, d => d.Contains("first line"));
        GUI.click = "Hide";
        Game.Run(2);
        GUILogger.Log("a", null, 3);
        Game.Run(1);
        Assert.Contains(GUI.drawn, d => d.EndsWith("\na | Null | 3"));
    }

    [Fact]
    public void Messages() {
        Game.Load();
        Game.Run(1);
        GUIManager.AddMessage("hello");
        Game.Run(1);
        Assert.True(Game.Shown("hello"));
        // If each frame lasts the stub's default deltaTime of 1/60, 150 frames are 2.5 seconds and
        // the message is fading. The 60 more, 3.5 seconds in all, remove it from both canvases.
        Game.Run(150);
        float alpha = Game.Obj("CanvasHMD").transform.children[0].GetComponent<Text>().color.a;
        Assert.True(alpha > 0 && alpha < 1);
        Game.Run(60);
        Assert.Empty(Game.Obj("CanvasHMD").transform.children);
        Assert.Empty(Game.Obj("CanvasScreen").transform.children);
    }

    [Fact]
    public void FreeCamera() {
        Game.Load();
        // C three times goes from the headset view past both sensors to the third-person camera.
        // Held W must move it along +z without drift in x.
        Game.Press("C", "C", "C");
        Transform camera = Game.Obj("ThirdCamera").transform;
        Vector3 start = camera.position;
        Game.Run(30, "W");
        Assert.True(camera.position.z > start.z + 0.5f && System.Math.Abs(camera.position.x - start.x) < 0.01f);
        Input.axes["mouse"] = new Vector2(10, 0);
        Game.Run(1, "Mouse1");
        // A mouse x of 10 with Mouse1 held for one frame must give a yaw of 30 degrees.
        Assert.Equal(30, camera.localEulerAngles.y, 3);
        Input.axes.Clear();
        Input.axes["Axis2D.PrimaryThumbstick"] = new Vector2(1, 0);
        start = camera.position;
        // E held with the primary thumbstick at (1, 0) must raise both x and y.
        Game.Run(10, "E");
        Assert.True(camera.position.x > start.x && camera.position.y > start.y);
        // Each BackQuote comes from its own Run, so it is a new press and toggles the cursor lock.
        Game.Run(1, "BackQuote");
        Assert.True(Cursor.lockState == CursorLockMode.Locked && !Cursor.visible);
        Game.Run(1, "BackQuote");
        Assert.True(Cursor.lockState == CursorLockMode.None && Cursor.visible);
    }

    [Fact]
    public void HeadsetCanvas() {
        Game.Load();
        Game.Run(1);
        Transform canvas = Game.Obj("CanvasHMD").transform;
        // With the rig turned 90 degrees and the head at height 1, the canvas must sit at y 0.025
        // and share the eye's rotation.
        Game.Obj("OVRCameraRig").transform.rotation = Quaternion.Euler(0, 90, 0);
        OVRManager.display.headPosition = new Vector3(0, 1, 0);
        Game.Run(1);
        Assert.Equal(0.025f, canvas.position.y, 4);
        Assert.True(canvas.rotation == Eye.rotation);
    }

    [Fact]
    public void SpoofedSensors() {
        Game.Load(spoof: true);
        // Only frustum 0 gets the 90 by 60 FOV, yet spoofed sensors 1 and 2 scale to
        // 2.5·tan(90°/2) = 2.5.
        Game.Device.frustums[0].fov = new Vector2(90, 60);
        Game.Run(10);
        for (int i = 1; i < 3; i++) {
            Assert.True(Game.Sensor(i).gameObject.activeSelf);
            Assert.True(Vector3.Distance(Game.Spoofs[i].position, Game.Sensor(i).transform.localPosition) < 1e-4f);
            Assert.Equal(2.5f, Game.Sensor(i).frustum.transform.localScale.x, 3);
        }
        Assert.False(Game.Sensor(3).gameObject.activeSelf);
        // A second load in the same process, so Spoofs keep the first scene's objects. With cv1Fov
        // the scale is 2.5·tan(50°) ≈ 2.979, and alwaysTracked keeps the lines white with no quad
        // while tracking is off.
        Game.Load(spoof: true, cv1Fov: true, alwaysTracked: true);
        Game.Device.frustums[0].fov = new Vector2(90, 60);
        Game.Device.positionTracked = false;
        Game.Run(10, "Z");
        Assert.Equal(2.979f, Game.Sensor(1).frustum.transform.localScale.x, 3);
        Assert.Equal(Color.white, Game.Sensor(1).frustum.GetComponent<LineRenderer>().startColor);
        Assert.Empty(GL.drawn);
    }

    [Fact]
    public void TestIntersectScene() {
        // Runs one frame of the TestIntersect scene directly, without Game.Load. Its Union mesh
        // must be 1.0 wide, and the scene has no Intersection object.
        Scenes.Load("TestIntersect");
        Engine.Frame();
        Transform test = Game.Obj("TestIntersect").transform;
        Mesh union = test.children.Single(c => c.gameObject.name == "Union").GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(1.0f, Width(union), 4);
        Assert.DoesNotContain(Engine.scene, g => g.name == "Intersection");
    }

    [Fact]
    public void Quit() {
        Game.Load();
        // The stub's Application.Quit sets Engine.quit.
        Game.Run(1, "Escape");
        Assert.True(Engine.quit);
    }
}
