/*
 * Turns gaze and head tilt into walking and turning when the player stares at the horizon. Each
 * update works out whether a tilt should walk or turn. While ready, this object takes readiness
 * away from the default interactive object and hands it back once the tilt ends and the player is
 * still staring. Tilts rotate the view by ±120 or call the primary or secondary walk action, then
 * block readiness for 0.666 seconds.
 */
using UnityEngine;

public class IODefaultGazeBridge : InteractiveObject {
    /// <summary>
    /// Static, so the tilt-to-turn setting is shared by every instance.
    /// </summary>
    private static bool _TILT2TURN = true;

    public static void SetTilt2Turn (bool b)
    {
        _TILT2TURN = b;
    }

    private bool pending = false;

    private bool walkready = false;
    private bool turnready = false;
    private bool impeded = false;
    /// <summary>
    /// Follows tilt while this object lacks control, so a tilt already under way when control
    /// arrives keeps it from becoming ready unless control is repeated.
    /// </summary>
    private bool locked = true;

    protected override void ioStart()
    {
        setStareTime(STARE_TIME.FAST);
    }

    protected override void ioUpdate()
    {
        if (isDefaultIOActive() || hasControl())
        {
            walkready = turnready = Controller.isStaring() && Controller.isLookingHorizonStrictly() && Controller.isVRUIAllowed() && !impeded;

            if (!isReady())
                walkready = turnready = walkready && (!locked || hasRepeatedControl());

            // Walking needs the FPS controller unlocked and either the LHead check without fast
            // walking or the RHead check while not walking.
            walkready = walkready && !WEFPSController.isLocked() && ((!Controller.isWalkingFast() && Controller.isLHead()) || (!Controller.isWalking() && Controller.isRHead()));
            turnready = turnready && (WEFPSController.isLocked() || !Controller.isWalkEnabled() || !Controller.isStill()) && Controller.isTilted();

            // Nothing becomes ready unless Cardboard VR is enabled.
            setReady((walkready || turnready) && APIGateway.isCardboardVREnabled());
        }

        // After this object lost readiness, the default object gets it back once the tilt ends
        // while the player still stares.
        if (pending && !Controller.isTilted() && Controller.isStaring())
        {
            pending = false;
            getDefaultIo().setReady(true);
        }

        if (!hasControl())
            locked = Controller.isTilted();
    }

    protected override void onReady()
    {
        getDefaultIo().setReady(false);
        pending = false;
    }
    protected override void onUnready()
    {
        pending = true;
    }
    protected override void onLeftTilt()
    {
        // Turning takes priority over walking; with tilt-to-turn off, a left tilt still calls
        // primary while walking fast.
        if (turnready && _TILT2TURN)
            Controller.RotateView(0, -120);
        else if (walkready)
            WEFPSController.primary();
        else if (!_TILT2TURN && Controller.isWalkingFast())
            WEFPSController.primary();

        impede();
    }
    protected override void onRightTilt()
    {
        if (turnready && _TILT2TURN)
            Controller.RotateView(0, 120);
        else if (walkready)
            WEFPSController.secondary();
        else if (!_TILT2TURN && Controller.isWalking())
            WEFPSController.secondary();

        impede();
    }

    public override string getIOId()
    {
        return string.Empty;
    }
    #region Hints
    public override string getLeftHint()
    {
        if (turnready && _TILT2TURN)
            return "Turn <";

        return getDefaultIo().getLeftHint();
    }

    public override string getRightHint()
    {
        if (turnready && _TILT2TURN)
            return "Turn >";

        return getDefaultIo().getRightHint();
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
        return getIOId();
    }
    #endregion
    private void impede()
    {
        impeded = true;
        // Readiness stays blocked for 0.666 seconds after any tilt.
        SceneUtils.instance.runIn(0.666f, () => impeded = false);
    }
}
