using System;

/// <summary>
/// I flip to the two dimensional menu root image.
/// </summary>
[Obsolete]
public class IOFABMenu : FABIOBase {

    // CONST
    // INTERFACE
    public override string getIOId() {
        // The label follows the menu's state each time it is read, so it reads "Close menu" while
        // the menu is open.
        return (WEMenuControl.isActive() ? "Close menu" : "Open menu");
    }
	// PRIVATES
    /// <summary>
    /// Set the correct stare time for this class. Set the position of the object in x & y. In our case,
    /// normally x= -1, y = 1 for menu button.
    /// </summary>
	protected override void ioStart() {
        base.ioStart();
        setStareTime(InteractiveObject.STARE_TIME.FAST);
        x = -1.0f;
        y = 1.0f;
    }
    protected override void ioUpdate() {
        setReady(FastAccessBarControl.isOn());
    }
    void Update () {
        lerpposition();
    }
    protected override void onStared() {
        LogicItem.process(new LogicItem(this.transform, "%system:menu"));
        // Switching the bar off makes every bar button unready, because each ioUpdate ties
        // readiness to FastAccessBarControl.isOn().
        FastAccessBarControl.SwitchOFF();
        bip();
    }
}
