/*
 * Turns keyboard, mouse and queued deltas into yaw, pitch and roll of this object once per frame,
 * then calls Controller.triggerUpdate. Yaw is added as an increment, pitch is kept as a clamped
 * running total, and roll follows the current Mouse Z input. Other code queues turns through dx
 * and dy, which are consumed and cleared each frame.
 */
using UnityEngine;

public class UnityControl : MonoBehaviour
{
    [Header("Mouse/Keyboard")]
    public float sensitivityX = 4f;
    
    public float sensitivityY = 4f;
    
    public float sensitivityZ = 45f;
    
    [Header("Clamps")]
    public float minimumY = -60f;
    
    public float maximumY = 60f;
    
    public float minimumZ = -45f;
    
    public float maximumZ = 45f;
    
    public bool captureMouseInEditor = true;
    private static UnityControl _this;
    /// <summary>
    /// When set, the Horizontal axis no longer yaws the view; queued dy still does.
    /// </summary>
    private static bool _Y_LOCK = false;
    private float rotationY;
    private float rotationZ;
    /// <summary>
    /// y is queued by dy and used as yaw; x is queued by dx and used as pitch.
    /// </summary>
    private static float y;
    private static float x;
    private float rotationX;

    public static void dy(float y) {
        UnityControl.y += y;
    }
    
    public static void dx(float x) {
        UnityControl.x += x;
    }
    
    public static void Recenter() {
        if(_this==null) {
            return;
        }
        _this.transform.localRotation = Quaternion.identity;
        // LateUpdate sets the pitch from this sum, so it is cleared too.
        _this.rotationY = 0f;
    }
    
    public static void setYLock(bool b) {
        _Y_LOCK = b;
    }

    private void Awake() {
        // Only the first instance is registered; later ones log a warning.
        if(_this==null) {
            _this = this;
        }
        if(_this!=this) {
            Debug.LogWarning("this should be a singleton.");
            return;
        }
    }

    private void LateUpdate() {
        if(Input.GetKey(KeyCode.RightAlt) || Input.GetKey(KeyCode.LeftAlt)) {
            // While Alt is held nothing is applied and queued deltas keep accumulating.
            return;
        }
        rotationX = _Y_LOCK?y:Input.GetAxis("Horizontal")+y;
        if(!GameSettings.isAndroid() && captureMouseInEditor) {
            rotationX += Input.GetAxis("Mouse X");
            rotationY += Input.GetAxis("Mouse Y")*(sensitivityY);
            rotationZ = Input.GetAxis("Mouse Z")*(sensitivityZ);
        }
        // Queued pitch is scaled by sensitivityY: dx(2) adds 8 degrees at the default 4, then the
        // total is clamped to ±60.
        rotationY += x*(sensitivityY);
        rotationY = Mathf.Clamp(rotationY, minimumY, maximumY);
        rotationZ = Mathf.Clamp(rotationZ, minimumZ, maximumZ);
        // Yaw is added to the current heading, whereas pitch and roll overwrite the angles.
        transform.Rotate(0f, rotationX*(sensitivityX), 0f);
        transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, rotationZ);
        Controller.triggerUpdate();
        x = 0f;
        y = 0f;
    }
}
