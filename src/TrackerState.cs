using UnityEngine;

public class TrackerState
{
    public bool present;
    public bool poseValid;
    public OVRPose pose;
    public OVRTracker.Frustum frustum;

    /// <summary>
    /// The checks run from cheapest to most costly and stop at the first difference. Position
    /// allows 0.0001 of jitter; orientation and frustum must match exactly.
    /// </summary>
    public bool Equals(TrackerState state)
    {
        // Compare states one at a time to save resources
        if (state.present != present) return false;
        if (state.poseValid != poseValid) return false;
        // Note: Position currently flickers while tracking which triggers constant frustum updates.  Check if distance is significant.
        if (Vector3.Distance(state.pose.position, pose.position) > 0.0001f) return false;
        if (state.pose.orientation != pose.orientation) return false;
        if (state.frustum.farZ != frustum.farZ) return false;
        if (state.frustum.nearZ != frustum.nearZ) return false;
        if (state.frustum.fov != frustum.fov) return false;
        return true;
    }
}
