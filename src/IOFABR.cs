//
// This i.o. rotates the view to the right. IOFABL is the diametrically oposed class.
/// <summary>
/// Ior. Rotates the view to the right.
/// </summary>
public class IOFABR : FABIOBase {
    public IOFABR() {
    }
    // INTERFACE
    public override string getIOId() {
        return ("Turn >");
    }
    protected override void ioStart() {
        base.ioStart();
        // Uses VFAST, not the FAST setting of the other bar buttons.
        setStareTime(InteractiveObject.STARE_TIME.VFAST);
        x = 1.0f;
    }
    protected override void ioUpdate() {
        setReady(FastAccessBarControl.isOn());
    }
    void Update() {
        lerpposition();
    }
    protected override void onStared() {
        Controller.RotateView(0, 120);
        if(TRACE) UnityEngine.Debug.Log("FABAR::>>>");
        // Turning the bar off here unreadies all bar buttons until the bar is switched on again.
        FastAccessBarControl.SwitchOFF();
        bip();
    }
}
