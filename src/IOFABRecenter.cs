/// <summary>
/// Ior. I flip the view back to the original.
/// </summary>
public class IOFABRecenter : FABIOBase {

    // CONST
    // INTERFACE
    public override string getIOId() {
        return ("Recenter view");
    }
	// PRIVATES
	protected override void ioStart() {
        base.ioStart();
        setStareTime(InteractiveObject.STARE_TIME.FAST);
        // Only y is set; x keeps whatever value it already has.
        y = 2.0f;
    }
    protected override void ioUpdate() {
        setReady(FastAccessBarControl.isOn());
    }
    void Update () {
        lerpposition();
    }
    protected override void onStared() {
        if(TRACE) UnityEngine.Debug.Log("FABAR::<>");
        // This button leaves the bar on, so it can be stared at again straight away.
        Controller.Recenter();
        bip();
    }
}
