/*
 * Drives the visuals of one tracking sensor: its frustum outline and mesh, a center line, and a
 * sensor-mounted camera with a tint and a border. TrackerManager calls the setters to push frustum
 * size, bound mode, tracking state and camera mode, and the colors are read from
 * TrackerManager.Instance. Update keeps the camera image upright when the sensor is inverted.
 * Without a headset the camera is left on as the main view and the component removes itself.
 */
using UnityEngine;
using UnityEngine.VR;

public class Tracker : MonoBehaviour
{
    public int id;

    public GameObject frustum;
    public GameObject frustumClosed;
    public GameObject frontLine;

    public Camera sensorCamera;
    public GameObject cameraTint;
    public Renderer cameraTintRenderer;
    public LineRenderer cameraBorder;
    bool upsideDownCamera;

    void Awake()
    {
        // In the no-headset case depth 1 draws this camera after any depth-0 cameras, and
        // destroying the component stops its Update from running.
        if (!VRDevice.isPresent || TrackerSpoofer.noHMD)
        {
            sensorCamera.enabled = true;
            sensorCamera.depth = 1;
            cameraTint.SetActive(false);
            DestroyImmediate(this);
        }
        else
        {
            // With a headset the tint and border start hidden; SetCameraMode and SetTrackingState
            // turn them on later.
            cameraTintRenderer.enabled = false;
            cameraTint.SetActive(false);
            cameraBorder.enabled = false;
        }
    }

    void Update()
    {
        // Flip camera view if mounted upside-down
        if (Vector3.Dot(sensorCamera.transform.parent.up, Vector3.down) > 0)
        {
            if (!upsideDownCamera)
            {
                sensorCamera.transform.localRotation = Quaternion.Euler(0, 0, 180);
                upsideDownCamera = true;
            }
        }
        else
        {
            if (upsideDownCamera)
            {
                sensorCamera.transform.localRotation = Quaternion.Euler(0, 0, 0);
                upsideDownCamera = false;
            }
        }
    }

    public void SetFrustum(int id, float fov)
    {
        // Only the camera field of view uses fov; the view cone is updated from the tracker index
        // alone.
        sensorCamera.fieldOfView = fov;
        frustum.GetComponent<OVRViewCone>().UpdateFov(id);
    }

    public void SetCameraMode(bool enabled)
    {
        sensorCamera.enabled = enabled;
        cameraBorder.enabled = enabled;
        cameraTint.SetActive(enabled);
    }

    public void SetTrackingState(bool tracking)
    {
        if (tracking)
        {
            frustum.GetComponent<Renderer>().material.SetColor("_BoundColor", TrackerManager.Instance.boundColorGood);
            frustum.GetComponent<LineRenderer>().startColor = TrackerManager.Instance.lineColor;
            frustum.GetComponent<LineRenderer>().endColor = TrackerManager.Instance.lineColor;
            frontLine.GetComponent<LineRenderer>().startColor = TrackerManager.Instance.lineCenterStartColor;
            frontLine.GetComponent<LineRenderer>().endColor = TrackerManager.Instance.lineCenterEndColor;
            cameraTintRenderer.enabled = false;
        }
        else
        {
            frustum.GetComponent<Renderer>().material.SetColor("_BoundColor", TrackerManager.Instance.boundColorBad);
            frustum.GetComponent<LineRenderer>().startColor = Color.red;
            frustum.GetComponent<LineRenderer>().endColor = Color.red;
            frontLine.GetComponent<LineRenderer>().startColor = Color.red;
            frontLine.GetComponent<LineRenderer>().endColor = Color.red;
            cameraTintRenderer.enabled = true;
        }
    }

    public void SetBoundMode(BoundMode boundMode)
    {
        // Each mode only switches on what it adds. With TrackerManager's cycle Off, Classic,
        // Fancy, Intersection, Fancy keeps Classic's lines and Intersection keeps both, changing
        // only the grid color. Off is the only branch that turns components off.
        if (boundMode == BoundMode.Off)
        {
            frustum.GetComponent<LineRenderer>().enabled = false;
            frontLine.GetComponent<LineRenderer>().enabled = false;
            frustum.GetComponent<MeshRenderer>().enabled = false;
        }
        else if (boundMode == BoundMode.Classic)
        {
            frustum.GetComponent<LineRenderer>().enabled = true;
            frontLine.GetComponent<LineRenderer>().enabled = true;
        }
        else if (boundMode == BoundMode.Fancy)
        {
            frustum.GetComponent<MeshRenderer>().enabled = true;
            frustum.GetComponent<Renderer>().material.SetColor("_GridColor", TrackerManager.Instance.gridColor);
        }
        else if (boundMode == BoundMode.Intersection)
        {
            frustum.GetComponent<Renderer>().material.SetColor("_GridColor", TrackerManager.Instance.gridColorFaded);
        }
    }
}
