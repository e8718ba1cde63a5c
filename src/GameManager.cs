/*
 * Runs the session. Start checks for a headset, recenters, hides the third camera and chair, and
 * logs a start event. Each frame it handles quit and a periodic tracker debug readout. It also
 * handles keyboard or controller toggles for recentering, floor or eye-level origin, camera mode
 * and the chair, and posts on-screen messages and analytics events. The toggles respond only with
 * VR focus and either a headset or TrackerSpoofer.noHMD. Other scripts reach it through the static
 * instance.
 */
using UnityEngine;
using System.Text;
using UnityEngine.VR;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class GameManager : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake, so it is set before the Start methods of scene objects read it.
    /// </summary>
    public static GameManager instance;
    public Transform cameraRig;
    public GameObject chair;
    public GameObject thirdCamera;

    /// <summary>
    /// Only HMD and Third last between presses. Sensor is passed through within a single press in
    /// Update.
    /// </summary>
    public CameraMode cameraMode;
    public enum CameraMode {
        HMD,
        Sensor,
        Third
    };

    float debugTime = 0.0f;
    public bool debugTrackers = true;
    StringBuilder debugText = new StringBuilder();

    void Awake() {
        instance = this;

    }

    void Start() {

        //  Check if headset is attached.  If not, disable rift.
        if (!VRDevice.isPresent || TrackerSpoofer.noHMD) {
            GameObject.Find("rift_cv1").SetActive(false);
            print("No HMD attached!");
            return;
        } else {
            OVRManager.display.RecenterPose();

            Camera HMDCamera = GameObject.Find("CenterEyeAnchor").GetComponent<Camera>();
            HMDCamera.nearClipPlane = 0.001f;
        }



        thirdCamera.SetActive(false);
        chair.SetActive(false);

        // A height of zero is what the X toggle sets for floor-level tracking.
        cameraRig.position = new Vector3(0, 0, cameraRig.position.z);

        string eventName = "startGame";

        Dictionary<string, object> startEventData = new Dictionary<string, object>() {
            { "Device", OVRPlugin.productName },
            { "FOV", Mathf.Floor(OVRManager.tracker.GetFrustum(0).fov.x) + "x" + Mathf.Floor(OVRManager.tracker.GetFrustum(0).fov.y) },            
            { "Sensor Count", OVRManager.tracker.count }            
            };

        Analytics.CustomEvent(eventName, startEventData);
    }

    void OnGUI() {
        if (debugTrackers) {
            GUI.TextArea(new Rect((Screen.width - 280), 40, 280, 340), debugText.ToString());
        }
    }

    /// <summary>
    /// Rebuilds the text at most every 0.1 s rather than every frame. The timer resets to zero, so
    /// time past 0.1 s is dropped.
    /// </summary>
    void DebugTrackersUpdate() {
        debugTime += Time.deltaTime;
        if (debugTime > 0.1f) {
            debugTime = 0.0f;
            debugText = new StringBuilder();
            debugText.AppendFormat("trackerCount: {0}\n", OVRManager.tracker.count);
            // Always lists four sensor slots, whatever trackerCount reports.
            for (int i = 0; i < 4; ++i) {
                OVRPose p = OVRManager.tracker.GetPose(i);
                debugText.AppendLine("------");
                debugText.AppendFormat("id: {0} | present: {1} | poseValid: {2}\n", i, OVRManager.tracker.GetPresent(i), OVRManager.tracker.GetPoseValid(i));
                debugText.AppendFormat("id: {0} | fov: {1}\n", i, OVRManager.tracker.GetFrustum(i).fov.ToString("f1"));
                debugText.AppendFormat("id: {0} | position: {1}\n", i, p.position.ToString("f4"));
                debugText.AppendFormat("id: {0} | rotation: {1}\n", i, p.orientation.eulerAngles.ToString("f4"));
            }
        }

    }

    void Update() {

        if (Input.GetKeyDown(KeyCode.Escape)) {
            Application.Quit();
        }

        if (debugTrackers) {
            DebugTrackersUpdate();
        }

        //  Camera Controls --------------------------
        if (OVRManager.hasVrFocus && (OVRManager.isHmdPresent || TrackerSpoofer.noHMD)) {

            //  Camera Recenter
            if (Input.GetKeyDown(KeyCode.Space) || OVRInput.GetDown(OVRInput.RawButton.Back)) {
                OVRManager.display.RecenterPose();
                // Logged under the start event name, with only the input source as data.
                string eventName = "startGame";
                Dictionary<string, object> recenterEventData = new Dictionary<string, object>() {
                { "Recenter", Input.GetKeyDown(KeyCode.Space) ? "Keyboard" : "Controller" },                };
                Analytics.CustomEvent(eventName, recenterEventData);
            }

            //  Toggle camera to be floor or eye level
            if (Input.GetKeyDown(KeyCode.X) || OVRInput.GetDown(OVRInput.RawButton.DpadUp) || OVRInput.GetDown(OVRInput.RawButton.Y)) {

                // Switches the origin and moves the rig to match, keeping its z: height 0 for
                // floor level, 1.25 for eye level.
                if (OVRManager.instance.trackingOriginType == OVRManager.TrackingOrigin.EyeLevel) {
                    OVRManager.instance.trackingOriginType = OVRManager.TrackingOrigin.FloorLevel;
                    cameraRig.position = new Vector3(0, 0, cameraRig.position.z);
                    GUIManager.AddMessage("Tracking: Floor Level");
                } else {
                    OVRManager.instance.trackingOriginType = OVRManager.TrackingOrigin.EyeLevel;
                    cameraRig.position = new Vector3(0, 1.25f, cameraRig.position.z);
                    GUIManager.AddMessage("Tracking: Eye Level");
                }

                // The mode is read after the switch, so the event reports the new setting.
                string eventName = "trackingMode";
                Dictionary<string, object> trackingEvent = new Dictionary<string, object>() {
                { "Mode", (OVRManager.instance.trackingOriginType == OVRManager.TrackingOrigin.EyeLevel ? "Eye Level" : "Floor Level" ) },
                { "Input", (Input.GetKeyDown(KeyCode.X) ? "Keyboard" : "Controller")},
                };

                Analytics.CustomEvent(eventName, trackingEvent);
            }

            //  cycle through camera modes 
            if (Input.GetKeyDown(KeyCode.C) || OVRInput.GetDown(OVRInput.RawButton.DpadRight) || OVRInput.GetDown(OVRInput.RawButton.X)) {
                // From Third, this returns to the headset view, hides the screen canvas and shows
                // the headset image on the desktop.
                if (cameraMode == CameraMode.Third) {
                    cameraMode = CameraMode.HMD;
                    GUIManager.AddMessage("Camera: HMD View");
                    GUIManager.canvasScreen.enabled = false;
                    thirdCamera.SetActive(false);

                    VRSettings.showDeviceView = true;
                } else {
                    // From HMD, TrackerManager.ChangeCamera is tried first, and while it returns
                    // true the mode stays HMD. Once it returns false the mode becomes Sensor, and
                    // the block below moves it straight on to Third in the same press.
                    if (cameraMode == CameraMode.HMD && !TrackerManager.ChangeCamera()) {
                        cameraMode = CameraMode.Sensor;
                    }
                }
                //  Turn on third person camera
                if (cameraMode == CameraMode.Sensor) {
                    cameraMode = CameraMode.Third;
                    GUIManager.AddMessage("Camera: Third Person View");
                    thirdCamera.SetActive(true);
                }
            }

            //  Turn chair on or off
            if (Input.GetKeyDown(KeyCode.V) || OVRInput.GetDown(OVRInput.RawButton.DpadDown) || OVRInput.GetDown(OVRInput.RawButton.B)) {
                if (chair.activeSelf) {
                    chair.SetActive(false);
                    GUIManager.AddMessage("Chair: Off");

                } else {
                    chair.SetActive(true);
                    GUIManager.AddMessage("Chair: On");
                }
                // State is read after the toggle, so it records the new chair state.
                string eventName = "chairToggle";
                Dictionary<string, object> chairToggleEvent = new Dictionary<string, object>() {
                { "State", chair.activeSelf },
                { "Input", (Input.GetKeyDown(KeyCode.V) ? "Keyboard" : "Controller")}
                };

                Analytics.CustomEvent(eventName, chairToggleEvent);
            }
        }
    }
}
