/*
 * Keeps the scene's tracker objects in step with the Oculus sensors and handles the user's
 * toggles. Update polls every sensor ten times a second, shows, hides and places each Tracker, and
 * resizes its frustum and marks IntersectionManager dirty when that sensor's state changes. While
 * the app has VR focus it also cycles the bound mode, flips the mirrored view, and pushes tracking
 * changes to every Tracker. ChangeCamera steps the sensor-camera view through the active trackers
 * using static indexes kept across calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.VR;

public enum BoundMode
{
    Off = 0,
    Classic = 1,
    Fancy = 2,
    Intersection = 3
}

public class TrackerManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake before the headset check; Tracker reads its colors through it and ChangeCamera
    /// uses its trackers.
    /// </summary>
    public static TrackerManager Instance;
    public Tracker[] trackers;

    public static BoundMode boundMode;
    static bool previousTracking;
    /// <summary>
    /// -1 means the default view; otherwise it holds the tracker whose sensor camera is showing.
    /// lastCameraIndex records which camera to switch off on the next change.
    /// </summary>
    static int cameraIndex = -1;
    static int lastCameraIndex = -1;
    TrackerState[] lastTrackerState;
    /// <summary>
    /// Starts above 0.1 so the first Update polls at once.
    /// </summary>
    float updatePoseTimer = 1;

    public Color boundColorGood, boundColorBad;
    public Color lineColor;
    public Color lineCenterStartColor, lineCenterEndColor;
    public Color gridColor, gridColorFaded;

    void Awake()
    {
        Instance = this;

        if (!VRDevice.isPresent || TrackerSpoofer.noHMD)
        {
            DestroyImmediate(this);
            return;
        }

        // Seeded from the current sensor state, so a tracker's frustum is first set only once its
        // state differs from this snapshot.
        lastTrackerState = new TrackerState[trackers.Length];
        for (int i = 0; i < trackers.Length; i++)
        {
            lastTrackerState[i] = new TrackerState()
            {
                present = OVRManager.tracker.GetPresent(i),
                poseValid = OVRManager.tracker.GetPoseValid(i),
                pose = OVRManager.tracker.GetPose(i),
                frustum = OVRManager.tracker.GetFrustum(i)
            };
        }

        boundMode = BoundMode.Off;
        // Starting from the opposite of the current value makes the first focused Update see a
        // change and push the tracking state to every Tracker and IntersectionManager.
        previousTracking = !OVRManager.tracker.isPositionTracked;
    }

    void Update()
    {
        // Update poses every 1/10th second, not every frame, because they're very laggy.
        updatePoseTimer += Time.deltaTime;
        if (updatePoseTimer > 0.1f)
        {
            // Resetting to zero instead of subtracting drops any overshoot, so polls are at least
            // 0.1 seconds apart.
            updatePoseTimer = 0;
            for (int i = 0; i < trackers.Length; i++)
            {
                OVRPose pose = OVRManager.tracker.GetPose(i);

                // Show/hide trackers based on presence
                if (OVRManager.tracker.GetPresent(i))
                {
                    if (!trackers[i].gameObject.activeInHierarchy)
                    {
                        trackers[i].gameObject.SetActive(true);
                    }
                    trackers[i].transform.localPosition = pose.position;
                    trackers[i].transform.localRotation = pose.orientation;
                }
                else if (trackers[i].gameObject.activeInHierarchy)
                {
                    trackers[i].gameObject.SetActive(false);
                }

                // To save resources, only update frustums if state changes
                TrackerState state = new TrackerState()
                {
                    present = OVRManager.tracker.GetPresent(i),
                    poseValid = OVRManager.tracker.GetPoseValid(i),
                    pose = pose,
                    frustum = OVRManager.tracker.GetFrustum(i)
                };
                // The state includes the pose, so a moved sensor also triggers SetFrustum;
                // TrackerState.Equals ignores position changes of 0.0001 or less.
                if (!state.Equals(lastTrackerState[i]))
                {
                    lastTrackerState[i] = state;

                    var frustum = OVRManager.tracker.GetFrustum(i);
                    // The camera fov is the vertical fov plus 6, rounded down: 70.4 becomes 76.
                    trackers[i].SetFrustum(i, Mathf.Floor(frustum.fov.y + 6));

                    IntersectionManager.dirty = true;
                }
            }
        }

        if (OVRManager.hasVrFocus && OVRManager.isHmdPresent)
        {
            // Bounds Button
            if (Input.GetKeyDown(KeyCode.Z) || OVRInput.GetDown(OVRInput.Button.One))
            {
                if (boundMode == BoundMode.Off)
                {
                    boundMode = BoundMode.Classic;
                    GUIManager.AddMessage("Bounds: Classic");
                }
                else if (boundMode == BoundMode.Classic)
                {
                    boundMode = BoundMode.Fancy;
                    GUIManager.AddMessage("Bounds: Fancy");
                }
                else if (boundMode == BoundMode.Fancy && OVRManager.tracker.count > 1)
                {
                    boundMode = BoundMode.Intersection;
                    GUIManager.AddMessage("Bounds: Intersection");
                    IntersectionManager.renderer.enabled = true;
                }
                else
                {
                    boundMode = BoundMode.Off;
                    GUIManager.AddMessage("Bounds: Off");
                    // Reached from Intersection or, with a single sensor, from Fancy; the renderer
                    // is disabled in both cases.
                    IntersectionManager.renderer.enabled = false;
                }

                for (int i = 0; i < trackers.Length; i++)
                {
                    trackers[i].SetBoundMode(boundMode);
                }

                // The input is reported as "Keyboard" only when Z went down this frame.
                Analytics.CustomEvent("boundMode", new Dictionary<string, object>
                {
                    { "Mode", boundMode.ToString() },
                    { "Input", Input.GetKeyDown(KeyCode.Z) ? "Keyboard" : "Controller" }
                });
            }

            // Mirror Toggle
            if (Input.GetKeyDown(KeyCode.M) || OVRInput.GetDown(OVRInput.RawButton.DpadLeft))
            {
                // The mirror toggles only while a sensor camera view is active.
                if (cameraIndex > -1)
                {
                    CameraManager.flip = !CameraManager.flip;
                    GUIManager.AddMessage(string.Format("Mirrored View{0}", CameraManager.flip ? string.Empty : " Disabled"));
                }
            }

            // Tracking state
            bool tracking = OVRManager.tracker.isPositionTracked;
            if (previousTracking != tracking)
            {
                for (int i = 0; i < trackers.Length; i++)
                {
                    trackers[i].SetTrackingState(tracking);
                }
                IntersectionManager.Tracked = tracking;
                previousTracking = tracking;
            }
        }
    }

    public static bool ChangeCamera()
    {
        // Find next tracker
        while (true)
        {
            // Each pass moves to the next index and skips inactive trackers, and running past the
            // end returns, so the loop always ends. With three trackers and the second inactive,
            // calls starting from -1 give 0 (true), then 2 (true), then -1 (false) after camera 2
            // is switched off.
            cameraIndex++;
            if (cameraIndex >= Instance.trackers.Length)
            {
                if (lastCameraIndex > -1)
                    Instance.trackers[lastCameraIndex].SetCameraMode(false);

                cameraIndex = -1;
                lastCameraIndex = -1;
                return false; // Return to default view, last option
            }

            if (Instance.trackers[cameraIndex].gameObject.activeInHierarchy)
            {
                // Camera swap
                GUIManager.AddMessage(string.Format("Camera: Sensor {0} View{1}", cameraIndex + 1, CameraManager.flip ? " (Mirrored)" : string.Empty));
                // The message numbers sensors from one. The previous sensor camera is switched off
                // before the new one is enabled.
                GUIManager.canvasScreen.enabled = true;
                if (lastCameraIndex > -1)
                    Instance.trackers[lastCameraIndex].SetCameraMode(false);
                Instance.trackers[cameraIndex].SetCameraMode(true);
                // Turns off Unity's mirroring of the headset view into the main game window.
                VRSettings.showDeviceView = false;
                lastCameraIndex = cameraIndex;
                return true;
            }
        }
    }
}
