/// <summary>
/// Fallback interactive object that turns tilts into walking controls: left calls
/// WEFPSController.primary and right calls secondary. The hints read "Run"/"Stop" and "Walk"/"Stop"
/// from the controller's current state, and are empty while walking is disabled. It hides the cube,
/// returns null top, direct and sight hints, and becomes ready only if walking was enabled at
/// start. ioStart pulls a layer above NA back to GAME_MENU.
/// </summary>
public class IODefault : InteractiveObject
    {

    public UnityEngine.Transform span;

    private void spanplayer()
        {
        if (span)
            {
            UnityEngine.Debug.LogWarning("Prefab span var usage is deprecated");
            Controller.teleport(span.position);
            }
        }

    public override string getIOId()
        {
        return this.ToString();
        }

    public override string getLeftHint()
        {
        if (!Controller.isWalkEnabled())
            return string.Empty;

        // While walking fast the left hint reads "Stop"; otherwise it reads "Run".
        return Controller.isWalkingFast() ? "Stop" : "Run";
        }


    public override string getRightHint()
        {
        if (!Controller.isWalkEnabled())
            return string.Empty;
        
        return Controller.isWalking() ? "Stop" : "Walk";
        }

    public override string getTopHint()
        {
        return null;
        }

    public override string getDirectHint()
        {
        return null;
        }

    public override string getSightHint()
        {
        return null;
        }

    protected override void ioStart()
        {
        setDisplayCube(false);
        
        setReady(Controller.isWalkEnabled());
        // Compares the enum by its underlying value, so any layer ordered above NA is replaced.
        if (vruiLayer > VRUI_LAYER.NA)
            {
            UnityEngine.Debug.LogWarning("Default IO should be active in all layers. Fixing",this);
            vruiLayer = VRUI_LAYER.GAME_MENU;
            }
        
        }


    protected override void onLeftTilt()
        {
        // Tilts while not ready are dropped; the drop is logged only when tracecontrol is set.
        if (!isReady())
            {
            if (tracecontrol)
                UnityEngine.Debug.LogWarning("onLeftTilt() ignored");
            return;
            }
        WEFPSController.primary();
        }

    protected override void onRightTilt()
        {
        if (!isReady())
            {
            if (tracecontrol)
                UnityEngine.Debug.LogWarning("onRightTilt() ignored");
            return;
            }
        WEFPSController.secondary();
        }

    public override bool getUseFlick()
        {
        return true;
        }
    }
