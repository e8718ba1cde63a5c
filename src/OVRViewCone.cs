using UnityEngine;

/// <summary>
/// Sizes a sensor's view cone to the sensor's frustum.
/// </summary>
public class OVRViewCone : MonoBehaviour {

    // The cone is a unit pyramid: apex at the sensor, base at z = 1 spanning -1..1.
    public void UpdateFov(int id) {
        OVRTracker.Frustum frustum = OVRManager.tracker.GetFrustum(id);
        transform.localScale = new Vector3(
            Mathf.Tan(frustum.fov.x * 0.5f * Mathf.Deg2Rad) * frustum.farZ,
            Mathf.Tan(frustum.fov.y * 0.5f * Mathf.Deg2Rad) * frustum.farZ,
            frustum.farZ);
    }
}
