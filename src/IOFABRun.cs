/// <summary>
/// I.o. causes the player to start running: a stare runs a player who stands or walks, and halts a runner.
/// </summary>
public class IOFABRun : FABIOBase {

    // CONST
    // INTERFACE
    public override string getIOId() {
        if(WEFPSController.isLocked()) return ("Locked");
        return (Controller.isWalkingFast() ? "Halt": "Run");
    }
    protected override void ioStart() {
        base.ioStart();
        setStareTime(InteractiveObject.STARE_TIME.FAST);
        x = -1.0f;
        y = 2.0f;
        // Starts unready, so it cannot fire before ioUpdate has checked the bar, the lock and walk
        // enabling.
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
         // Checked again because the lock can change after readiness was last set.
         if(WEFPSController.isLocked()) return;
         // Only fast walking halts; at normal walking speed a stare runs.
         if(Controller.isWalkingFast() ) {
             Controller.halt();
        } else {
            Controller.WalkFast();
        }
        FastAccessBarControl.SwitchOFF();
        bip();
    }
}
