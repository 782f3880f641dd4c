using System;
using UnityEngine;

/// <summary>
/// A HUD panel: attached at the head, it keeps a world yaw (getY) while it moves with the player,
/// swings in and out around Y (swipeY) and grows or shrinks (swipeScale). Once attached, looking
/// more than the requested degrees away from it calls the callback once.
/// </summary>
public class VRUIItem : MonoBehaviour {

    private static readonly float SWIPE_TIME = 0.25f;

    private Action _callback;
    private float _degrees = 360f;
    private bool _armed;

    private float _y;
    private float _x;

    private float _swapy, _swapfrom, _swapto;
    private float _swapt = 1f;
    private bool _smooth;
    private Action _swapdone;

    private Vector3 _scalefrom = Vector3.one, _scaleto = Vector3.one;
    private float _scalet = 1f;

    public void requestCallBack(Action a, float degrees) {
        _callback = a;
        _degrees = degrees;
    }

    /// <summary>
    /// Swings the panel's yaw offset from one angle to another, then calls done. Smooth eases in
    /// and out; otherwise the swing is linear.
    /// </summary>
    public void swipeY(float from, float to, Action done = null, bool smooth = true) {
        _swapy = _swapfrom = from;
        _swapto = to;
        _swapdone = done;
        _smooth = smooth;
        _swapt = 0f;
    }

    public void swipeScale(Vector3 from) {
        swipeScale(from, Vector3.one);
    }

    public void swipeScale(Vector3 from, Vector3 to) {
        _scalefrom = from;
        _scaleto = to;
        _scalet = 0f;
        transform.localScale = from;
    }

    /// <summary>
    /// Puts the panel under parent at localPos, facing the world yaw given, or where the camera
    /// looks.
    /// </summary>
    public void attach(Transform parent, Vector3 localPos) {
        attach(parent, localPos, Controller.getCameraTransform().eulerAngles.y);
    }

    public void attach(Transform parent, Vector3 localPos, float yaw) {
        transform.SetParent(parent);
        transform.localPosition = localPos;
        _y = yaw;
        _armed = true;
        transform.rotation = Quaternion.Euler(_x, _y+_swapy, 0f);
    }

    public float getCurrentSwapY() {
        return _swapy;
    }

    public float getY() {
        return _y;
    }

    public void setXAngle(float a) {
        _x = a;
    }

    void LateUpdate() {
        if(_swapt<SWIPE_TIME) {
            _swapt += Time.deltaTime;
            float k = Mathf.Clamp01(_swapt/SWIPE_TIME);
            if(_smooth) {
                k = k*k*(3f-2f*k);
            }
            _swapy = Mathf.Lerp(_swapfrom, _swapto, k);
            if(_swapt>=SWIPE_TIME && _swapdone!=null) {
                Action a = _swapdone;
                _swapdone = null;
                a();
            }
        }
        if(_scalet<SWIPE_TIME) {
            _scalet += Time.deltaTime;
            transform.localScale = Vector3.Lerp(_scalefrom, _scaleto, Mathf.Clamp01(_scalet/SWIPE_TIME));
        }
        transform.rotation = Quaternion.Euler(_x, _y+_swapy, 0f);

        if(_armed && _callback!=null && Mathf.Abs(Mathf.DeltaAngle(Controller.getCameraTransform().eulerAngles.y, _y))>_degrees) {
            _armed = false;
            _callback();
        }
    }
}
