/*
 * Emulates four tracking sensors from the first real one. Tracker 0 takes the real sensor's pose,
 * and the others take the poses of scene objects Spoof1 to Spoof3, which are kept as children of
 * Spoof0. The static getters mirror OVRManager.tracker's: presence follows count, and the frustum
 * is either fixed or taken from tracker zero.
 */
using UnityEngine;

public class TrackerSpoofer
{
    public static bool enabled = false;
    public static bool noHMD = false;
    public static bool alwaysTracked = false;
    public static bool cv1Fov = false;

    static int count = 3;
    static SpoofTracker[] trackers;
    static Transform[] spoofs;
    static OVRTracker.Frustum cv1Frustum = new OVRTracker.Frustum()
    {
        fov = new Vector2(100, 70),
        nearZ = 0.4f,
        farZ = 2.5f
    };

    /// <summary>
    /// Runs on first use of the class and needs objects Spoof0 to Spoof3 in the loaded scene; a
    /// count of 3 enables trackers 0 to 2.
    /// </summary>
    static TrackerSpoofer()
    {
        spoofs = new Transform[4];
        for (int i = 0; i < spoofs.Length; i++)
        {
            spoofs[i] = GameObject.Find("Spoof" + i).transform;
        }

        trackers = new SpoofTracker[4];
        for (int i = 0; i < trackers.Length; i++)
        {
            trackers[i] = new SpoofTracker()
            {
                enabled = i < count
            };
        }
    }

    /// <summary>
    /// The tracker argument is unused, so every index gets the same frustum.
    /// </summary>
    public static OVRTracker.Frustum GetFrustum(int tracker = 0)
    {
        if (cv1Fov)
        {
            return cv1Frustum;
        }
        else
            return OVRPlugin.GetTrackerFrustum(OVRPlugin.Tracker.Zero).ToFrustum();
    }

    public static OVRPose GetPose(int tracker = 0)
    {
        if (tracker == 1) // ensure always update after first in list
        {
            UpdateStatus();
        }
        return trackers[tracker].pose;
    }

    public static bool GetPoseValid(int tracker = 0)
    {
        return trackers[tracker].poseValid;
    }

    public static bool GetPresent(int tracker = 0)
    {
        return trackers[tracker].enabled;
    }

    // Emulates OVRManager.tracker sans validity checks.
    public static void UpdateStatus()
    {
        // Update first tracker
        OVRPose pose = OVRManager.tracker.GetPose(0);
        trackers[0].pose = pose;
        spoofs[0].localPosition = pose.position;
        spoofs[0].localRotation = pose.orientation;

        // Derive subsequent trackers from first
        for (int i = 1; i < trackers.Length; i++)
        {
            trackers[i].poseValid = trackers[i].enabled;
            if (trackers[i].enabled)
            {
                // Moving the child up to Spoof0's parent (SetParent keeps the world pose) puts its
                // local pose in tracker 0's coordinate space. It then goes back under Spoof0 so it
                // follows the next update.
                spoofs[i].SetParent(spoofs[0].parent);
                trackers[i].pose.position = spoofs[i].localPosition;
                trackers[i].pose.orientation = spoofs[i].localRotation;
                spoofs[i].SetParent(spoofs[0]);
            }
            else
            {
                // Disabled trackers report an invalid pose at the origin. Tracker 0's poseValid is
                // never changed here and keeps its default of true.
                trackers[i].pose.position = Vector3.zero;
                trackers[i].pose.orientation = Quaternion.identity;
            }
        }
    }
}

internal class SpoofTracker
{
    public bool enabled = true;
    public bool poseValid = true;
    public OVRPose pose = new OVRPose();
}
