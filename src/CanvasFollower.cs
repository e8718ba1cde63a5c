using UnityEngine;

/// <summary>
/// Follow canvas to create a glasses effect
/// </summary>
public class CanvasFollower : MonoBehaviour {

    public Transform target;

    void Start() {

    }

    void Update() {
        // Fixed 2.5% per frame, so the lag depends on frame rate; rotation snaps at once.
        transform.position = Vector3.Lerp(transform.position, target.position, 0.025f);
        transform.rotation = target.rotation;
    }
}
