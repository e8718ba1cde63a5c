using UnityEngine;

/// <summary>
/// Draws a colored overlay over the view while the headset position is not tracked.
/// Uses GL.
/// </summary>
public class CameraFade : MonoBehaviour {

    /// <summary>
    /// Default tint is half-transparent red.
    /// </summary>
    public Color fadeColor = new Color(1.0f, 0.0f, 0.0f, 0.5f);

    Material fadeMaterial;

    void Start() {
        fadeMaterial = new Material(Shader.Find("Oculus/Unlit Transparent Color"));
        fadeMaterial.color = fadeColor;
    }

    /// <summary>
    /// Fills the view with fadeColor whenever positional tracking is lost, unless bounds are
    /// disabled.
    /// </summary>
    void OnPostRender() {
        if (!OVRManager.tracker.isPositionTracked && TrackerManager.boundMode != BoundMode.Off) {
            fadeMaterial.SetPass(0);
            GL.PushMatrix();
            // LoadOrtho maps 0..1 to the full viewport, so the quad below covers the whole view.
            GL.LoadOrtho();
            GL.Color(fadeMaterial.color);

            GL.Begin(GL.QUADS);

            // Vertex v1
            GL.Vertex3(0, 0, -12);
            // Vertex v2
            GL.Vertex3(0, 1, -12);
            // Vertex v3
            GL.Vertex3(1, 1, -12);
            // Vertex v4
            GL.Vertex3(1, 0, -12);

            GL.End();
            GL.PopMatrix();
        }
    }
    /// <summary>
    /// The material was created in Start, so it is destroyed here.
    /// </summary>
    void OnDestroy() {
        if (fadeMaterial != null) {
            Destroy(fadeMaterial);
        }
    }
}
