/*
 * Drives a CharacterMotor forward or back from the Vertical axis or an externally set walk speed,
 * with walking enabled or disabled from outside. walk and canwalk forward a value only when it
 * differs from the last one, storing it in static fields that Awake reapplies to the motor.
 * primary and secondary step the Controller between still, walking and walking fast.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterMotor))]
public class WEFPSController : MonoBehaviour
{
    private static bool trace;
    private static bool _ismoving;
    /// <summary>
    /// Shared by walk and canwalk; cleared when a new value arrives and set once it has been
    /// forwarded.
    /// </summary>
    private static bool notified;
    private static float lf;
    /// <summary>
    /// Last canwalk value; false until canwalk(true), so the controller starts locked.
    /// </summary>
    private static bool lb;
    private static float walkaxis;
    /// <summary>
    /// Static, so the most recent Awake decides which motor is driven.
    /// </summary>
    private static CharacterMotor motor;
    private static bool _canwalk = true;

    public static bool isMoving() {
        return WEFPSController._ismoving;
    }
    
    public static bool isLocked() {
        return !WEFPSController.lb;
    }
    
    public void walk(float f) {
        if(f!=WEFPSController.lf) {
            WEFPSController.notified = false;
        }
        if(!WEFPSController.notified) {
            if(WEFPSController.trace) {
                Debug.Log("walk:"+f);
            }
            WEFPSController.jswalk(f);
            WEFPSController.lf = f;
            WEFPSController.notified = true;
        }
    }

    public void canwalk(bool b) {
        if(b!=WEFPSController.lb) {
            WEFPSController.notified = false;
        }
        if(!WEFPSController.notified) {
            if(WEFPSController.trace) {
                Debug.Log("canwalk:"+b);
            }
            WEFPSController.jscanwalk(b);
            WEFPSController.lb = b;
            WEFPSController.notified = true;
        }
    }
    
    public static void primary() {
        if(Controller.isStill()) {
            Controller.WalkFast();
        } else if(Controller.isWalking()) {
            Controller.WalkFast();
        } else if(Controller.isWalkingFast()) {
            Controller.halt();
        }
    }
    
    public static void secondary() {
        if(Controller.isStill()) {
            Controller.Walk();
        } else if(Controller.isWalking()) {
            Controller.halt();
        } else if(Controller.isWalkingFast()) {
            Controller.Walk();
        }
    }

    private static void jswalk(float speed) {
        WEFPSController.walkaxis = speed;
    }

    private static void jscanwalk(bool b) {
        if(trace && _canwalk!=b) {
            Debug.LogFormat("WEFPSController:jscanwalk:{0}", b);
        }
        _canwalk = b;
        motor.enabled=_canwalk;
    }

    private void Awake() {
        motor = GetComponent<CharacterMotor>();
        WEFPSController.jswalk(WEFPSController.lf);
        // Reapplies the stored state; with no prior canwalk(true) this disables the motor.
        jscanwalk(WEFPSController.lb);
    }

    private void Update() {
        float verticalThrow = Input.GetAxis("Vertical");
        // A positive walk speed overrides the axis; zero or negative values leave the player's
        // input in charge.
        if(walkaxis>0.0f) {
            verticalThrow = walkaxis;
        }
        Vector3 direction = new Vector3(0.0f, 0.0f, verticalThrow);
        // Input counts as movement only while walking is allowed.
        WEFPSController._ismoving = direction!=Vector3.zero && _canwalk;
        if(_ismoving) {
            // Normalizes, clamps the length to 1 and squares it: a throw of 0.5 moves at 0.25, and
            // -0.5 at -0.25.
            float length = direction.magnitude;
            direction /= length;
            length = Mathf.Min(1f, length);
            length *= length;
            direction *= length;
        }
        // This object's rotation turns the local forward or back vector into world space.
        motor.inputMoveDirection = transform.rotation*direction;
    }
}
