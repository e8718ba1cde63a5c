/*
 * Flies the object with mouse, keyboard and Oculus sticks and shoulder buttons. Yaw and pitch come
 * from input and are written as local Euler angles. Keys and the left stick set a direction that
 * drives a smoothed velocity, applied in the object's own space. Mouse look works while the right
 * button is held, or at all times after backquote locks the cursor.
 */
using UnityEngine;
using UnityEngine.VR;

/// <summary>
/// Camera movement controller script.
/// Allows us to fly around the scene.
/// </summary>
public class CameraMovement : MonoBehaviour {

    public float sensitivityX = 3F;
    public float sensitivityY = 3F;

    public float minimumX = -360F;
    public float maximumX = 360F;

    public float minimumY = -89F;
    public float maximumY = 89F;

    /// <summary>
    /// Pitch in degrees is kept here rather than read back from localEulerAngles, which wraps to
    /// 0..360, so it can be clamped to minimumY..maximumY.
    /// </summary>
    float rotationY = 0F;

    float maxSpeed = 3.0f;
    float acceleration = 5.0f;
    Vector3 direction = Vector3.zero;
    Vector3 velocity = Vector3.zero;

    bool isCursorLocked;


    void Start() {
        // Pitch is applied as -rotationY below, so start from the negated current pitch, taken
        // within ±180° as localEulerAngles gives 0..360.
        rotationY = -Mathf.DeltaAngle(0, transform.localEulerAngles.x);
    }
    void Update() {
        //  (debug) 'Grave' toggles ability to rotate freely 
        if (Input.GetKeyDown(KeyCode.BackQuote)) {
            isCursorLocked = !isCursorLocked;
            SetLockedCursor(isCursorLocked);
        }

        if (!isCursorLocked) {
            if (Input.GetMouseButtonDown(1)) {
                SetLockedCursor(true);
            } else if (Input.GetMouseButtonUp(1)) {
                SetLockedCursor(false);
            }
        }

        // Yaw is read back from the transform each frame and is not clamped. The right stick adds
        // up to 2 degrees per frame on each axis.
        float rotationX = transform.localEulerAngles.y + OVRInput.Get(OVRInput.Axis2D.SecondaryThumbstick).x * 2.0f;
        rotationY += OVRInput.Get(OVRInput.Axis2D.SecondaryThumbstick).y * 2.0f;

        if (Input.GetMouseButton(1) || isCursorLocked) {
            rotationX += Input.GetAxis("Mouse X") * sensitivityX;
            rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
        }

        rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);

        transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);

        //  Movement                                
        direction = Vector3.zero;
        if (Input.GetKey(KeyCode.D)) {
            direction.x = 1;
        } else if (Input.GetKey(KeyCode.A)) {
            direction.x = -1;
        }
        if (Input.GetKey(KeyCode.E) || OVRInput.Get(OVRInput.Button.SecondaryShoulder, OVRInput.Controller.Active)) {
            direction.y = 1;
        } else if (Input.GetKey(KeyCode.Q) || OVRInput.Get(OVRInput.Button.PrimaryShoulder, OVRInput.Controller.Active)) {
            direction.y = -1;
        }
        if (Input.GetKey(KeyCode.W)) {
            direction.z = 1;
        } else if (Input.GetKey(KeyCode.S)) {
            direction.z = -1;
        }

        direction.z = direction.z + OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick).y;
        direction.x = direction.x + OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick).x;

        //  Move with acceleration
        for (int i = 0; i < 3; i++) {
            // Each axis eases toward its target speed, and the clamp caps keys plus stick at
            // maxSpeed. With acceleration 5 at 60 fps, t is about 0.083, so from rest a held key
            // gives 3 × 0.083 = 0.25 after one frame.
            velocity[i] = Mathf.Lerp(velocity[i], Mathf.Clamp(direction[i], -1, 1) * maxSpeed, acceleration * Time.deltaTime);
            // Snaps tiny leftover speeds to zero so the lerp does not creep on forever.
            if (Mathf.Abs(velocity[i]) < 0.01f) {
                velocity[i] = 0;
            }
        }

        // Moving relative to its own transform makes W and S follow the view direction, pitch
        // included.
        transform.Translate(velocity * Time.deltaTime, transform);
    }


    void SetLockedCursor(bool locked) {
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !locked;
    }


}
