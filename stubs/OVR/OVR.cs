// Stand-in for the headset SDK (a device, not rebuilt): the headset, its tracking sensors and its
// controllers, answering from state that the host sets.
using System;
using System.Linq;
using UnityEngine;

public class OVRManager : MonoBehaviour {
    public enum TrackingOrigin { EyeLevel, FloorLevel }

    public static OVRManager instance;
    public static OVRTracker tracker;
    public static OVRDisplay display;
    public static bool hasVrFocus = true, isHmdPresent = true;
    public TrackingOrigin trackingOriginType;
    public Transform centerEyeAnchor;

    void Awake() {
        instance = this;
        tracker = new OVRTracker();
        display = new OVRDisplay();
    }

    // Places the headset camera at the headset's pose, as the camera rig does.
    void Update() {
        centerEyeAnchor.localPosition = display.headPosition - display.origin;
    }
}

public class OVRDisplay {
    public Vector3 headPosition;
    internal Vector3 origin;

    public void RecenterPose() { origin = headPosition; }
}

public struct OVRPose {
    public Vector3 position;
    public Quaternion orientation;
}

public class OVRTracker {
    public struct Frustum {
        public Vector2 fov;
        public float nearZ, farZ;
    }

    // Sensors 0 and 1 in the front corners of a 2 m wide area, 2 and 3 in the back, each facing its centre.
    public bool positionTracked = true;
    public bool[] present = { true, true, false, false };
    public OVRPose[] poses = { Corner(-1, 1, 135), Corner(1, 1, 225), Corner(1, -1, 315), Corner(-1, -1, 45) };
    public Frustum[] frustums = Enumerable.Repeat(new Frustum { fov = new Vector2(100, 70), nearZ = 0.4f, farZ = 2.5f }, 4).ToArray();

    static OVRPose Corner(float x, float z, float yaw) => new OVRPose { position = new Vector3(x, 1.5f, z), orientation = Quaternion.Euler(0, yaw, 0) };

    // With the spoofer on, sensors 1 to 3 are answered by it.
    static bool Spoofed(int id) => TrackerSpoofer.enabled && id > 0;

    public int count => Enumerable.Range(0, present.Length).Count(GetPresent);
    public bool isPositionTracked => positionTracked || TrackerSpoofer.alwaysTracked;
    public bool GetPresent(int id) => Spoofed(id) ? TrackerSpoofer.GetPresent(id) : present[id];
    public bool GetPoseValid(int id) => Spoofed(id) ? TrackerSpoofer.GetPoseValid(id) : present[id];
    public Frustum GetFrustum(int id) => Spoofed(id) ? TrackerSpoofer.GetFrustum(id) : frustums[id];

    public OVRPose GetPose(int id) {
        if (Spoofed(id)) return TrackerSpoofer.GetPose(id);
        // Real sensors' positions flicker by under a millimetre.
        OVRPose pose = poses[id];
        pose.position.x += 0.0005f * MathF.Sin(Time.time * 40 + id);
        return pose;
    }
}

public static class OVRPlugin {
    public enum Tracker { Zero }

    public struct Frustumf {
        public float zNear, zFar, fovX, fovY;
    }

    public static string productName = "Headset stand-in";

    public static Frustumf GetTrackerFrustum(Tracker tracker) {
        OVRTracker.Frustum f = OVRManager.tracker.frustums[(int)tracker];
        return new Frustumf { zNear = f.nearZ, zFar = f.farZ, fovX = f.fov.x, fovY = f.fov.y };
    }
}

public static class OVRExtensions {
    public static OVRTracker.Frustum ToFrustum(this OVRPlugin.Frustumf f) => new OVRTracker.Frustum { fov = new Vector2(f.fovX, f.fovY), nearZ = f.zNear, farZ = f.zFar };
}

public static class OVRInput {
    public enum Button { One, PrimaryShoulder, SecondaryShoulder }
    public enum RawButton { Back, DpadUp, DpadDown, DpadLeft, DpadRight, X, Y, B }
    public enum Axis2D { PrimaryThumbstick, SecondaryThumbstick }
    public enum Controller { Active }

    public static Vector2 Get(Axis2D axis) => Input.Axis("Axis2D." + axis);
    public static bool Get(Button button, Controller controller) => Input.keys.Contains("Button." + button);
    public static bool GetDown(Button button) => Input.Down("Button." + button);
    public static bool GetDown(RawButton button) => Input.Down("RawButton." + button);
}
