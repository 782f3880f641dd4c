/// <summary>
///  Plae.io causes the player to start walking. The only way to change that is activate the FAB & reverse the 
/// action. Clearly, this fails if the player is locked.
/// </summary>
public class IOFABWalk : FABIOBase {

    // CONST
    // INTERFACE
    public override string getIOId() {
        if(WEFPSController.isLocked()) return ("Locked");
        return (Controller.isWalking() ? "Halt": "Walk");
    }
    protected override void ioStart() {
        base.ioStart();
        setStareTime(InteractiveObject.STARE_TIME.FAST);
        x = 1.0f;
        y = 2.0f;
        // Starts unready until ioUpdate has checked the bar, the lock and walk enabling.
        setReady(false);
    }
    protected override void ioUpdate() {
        setReady(FastAccessBarControl.isOn() && 
            !WEFPSController.isLocked() &&
            Controller.isWalkEnabled());
    }
	// PRIVATES
    void Update () {
        lerpposition();
    }
    protected override void onStared() {
         // The lock is checked again because readiness may be a frame old.
         if(WEFPSController.isLocked()) return;
         // Any walking, normal or fast, halts here, which matches the "Halt" label.
         if(Controller.isWalking() ) {
             Controller.halt();
        } else {
            Controller.Walk();
        }
        FastAccessBarControl.SwitchOFF();
        bip();
    }
}
