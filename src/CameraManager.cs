/*
 * Mirrors this camera's image left to right while the static flip flag is set. Each frame the
 * matrices are reset, the x axis of the projection is negated, and culling is inverted only while
 * the camera renders.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour {
    new Camera camera;
    public static bool flip = true;
    Vector3 mirrorScale = new Vector3(-1, 1, 1);

    void Start() {
        camera = GetComponent<Camera>();
    }

    void OnPreCull() {
        camera.ResetWorldToCameraMatrix();
        camera.ResetProjectionMatrix();

        if (flip)
            camera.projectionMatrix = camera.projectionMatrix * Matrix4x4.Scale(mirrorScale);
    }

    void OnPreRender() {
        if (flip) {
            // The mirror reverses triangle winding, so culling is inverted to keep front faces
            // visible and restored after rendering.
            GL.invertCulling = true;
        }
    }

    void OnPostRender() {
        if (flip)
            GL.invertCulling = false;
    }

}
