using UnityEngine;

/// <summary>
/// A fast-access bar button. Slot (x,y): x is the column (-1 left, 0, 1 right), y the row (0 the
/// lowest). The bar opens above the player, facing the yaw the player had when it came on; closed,
/// the buttons shrink to its centre. The sight hint is the button's id.
/// </summary>
public abstract class FABIOBase : InteractiveObject {

    protected static bool TRACE = false;

    // The bar's centre: BAR_PITCH degrees up, BAR_DISTANCE from the camera, slots BAR_STEP apart.
    private static readonly float BAR_PITCH = -45f;
    private static readonly float BAR_DISTANCE = 1.5f;
    private static readonly float BAR_STEP = 0.35f;
    private static readonly float LERP_SPEED = 8f;

    private static float _yaw;
    private static bool _wason;

    protected float x;
    protected float y;
    private Vector3 _scale;

    protected override void ioStart() {
        _scale = transform.localScale;
        transform.localScale = Vector3.zero;
        setEventAccept(EVENT_ACCEPT.DIRECT_ONLY);
    }

    /// <summary>
    /// Called from Update: moves the button toward its slot while the bar is on, to the centre
    /// (scale 0) while it is off.
    /// </summary>
    protected void lerpposition() {
        bool on = FastAccessBarControl.isOn();
        Transform cam = Controller.getCameraTransform();
        if(on && !_wason) {
            _yaw = cam.eulerAngles.y;
        }
        _wason = on;

        Quaternion q = Quaternion.Euler(BAR_PITCH, _yaw, 0f);
        Vector3 slot = on ? new Vector3(x*BAR_STEP, (y-1f)*BAR_STEP, BAR_DISTANCE) : new Vector3(0f, 0f, BAR_DISTANCE);
        float k = Mathf.Clamp01(Time.deltaTime*LERP_SPEED);
        transform.position = Vector3.Lerp(transform.position, cam.position+q*slot, k);
        transform.rotation = q;
        transform.localScale = Vector3.Lerp(transform.localScale, on ? _scale : Vector3.zero, k);
    }

    protected void bip() {
        APIGateway.sfxplay(APIGateway.UnityLoadAudioClip("Sounds/bip"));
    }

    public override string getLeftHint() {
        return null;
    }

    public override string getRightHint() {
        return null;
    }

    public override string getTopHint() {
        return null;
    }

    public override string getDirectHint() {
        return null;
    }

    public override string getSightHint() {
        return getIOId();
    }
}
