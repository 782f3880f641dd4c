/*
 * Exercises gaze and desktop input on the title and game-selection scenes. Scripted Kit.Type
 * commands aim the view, wait frames or seconds, tilt, flick, click and drag, and Logic sends
 * commands to the game. Each fact reads back the current interactive object, its hint texts, the
 * controller's motion and angles, and GameState values. Headset and Bar set up the headset flow
 * and the quick bar that the facts share. Probe counts the deferred updates run in each frame.
 */
using static Kit;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class GazeTests
{
    static GameObject N(string name) => UTILS.GlobalFind(name).gameObject;
    static string Text(string name) => N(name).GetComponent<TextMesh>().text;
    /// <summary>
    /// The current interactive object, the one holding control of the gaze.
    /// </summary>
    static string Cio() => InteractiveObject.getCio().name;
    /// <summary>
    /// Rounded, then taken modulo 360 with the C# sign kept: 370 gives 10, and -30 stays -30.
    /// </summary>
    static float Azimuth() => Mathf.Round(Controller.getPlayerAzimuth()) % 360;
    static float Turned() => Mathf.Round(AxisManager.getExtraAzimuth()) % 360;

    /// <summary>The game played on the headset: the title's VR button, then the selection.</summary>
    static void Headset()
    {
        Kit.Open(Scenes.TITLE);
        // Clicking "sbs" on the title takes the headset path into the character selection.
        Kit.Type("click sbs", "wait 1");
    }

    /// <summary>Looks up (away from the selection's buttons) to bring the bar, then stares at one of its buttons,
    /// aiming again once the bar has caught up with a moving player.</summary>
    static void Bar(string button, float seconds = 1.5f) =>
        Kit.Type("look 180 0", "frames 3", "look 180 45", "frames 10", "lookat " + button, "frames 15", "lookat " + button, "wait " + seconds);
    /// <summary>
    /// Positions within a thousandth of a unit count as equal.
    /// </summary>
    static bool Near(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 1e-3f;

    [Fact]
    public void Staring_at_an_object_takes_control_shows_its_hint_fills_the_ring_and_fires_and_looking_away_releases_it() => Isolated.Run(() =>
    {
        Headset();
        // The flick options are enabled so that tilts and flicks act on the selection.
        EngineHost.Run(() => { GameParameter.INPUT_USE_FLICK.enable(); GameParameter.INTERACT_USE_FLICK.enable(); });
        Kit.Type("lookat next", "frames 3");
        Assert.Equal("next", Cio());
        Assert.Equal("Next", Text("ICubeText"));
        Kit.Type("wait 1");
        // After a second of staring, the first and last parts of the ring are shown.
        Assert.True(N("rt0").activeSelf && N("rt3").activeSelf);
        Assert.Equal("Brian\nLocksmith", Text("player-info"));
        // Half a second more fires the button, moving the selection on by one character.
        Kit.Type("wait 1.5");
        Assert.Equal("Sarah\nThief", Text("player-info"));
        // Looking away gives control back to the default object and clears the hint.
        Kit.Type("look 0 0", "frames 3");
        Assert.Same(InteractiveObject.getDefaultIo(), InteractiveObject.getCio());
        Assert.Equal("", Text("ICubeText"));

        // A trigger fires at once, with no wait for the ring.
        Kit.Type("lookat next", "frames 3", "trigger", "frames 3");
        Assert.Equal("Uruk\nWarrior", Text("player-info"));
        // A tilt right and a flick left each move on to the next character in the selection's
        // order.
        Kit.Type("wait 0.5", "tilt right", "frames 3");
        Assert.Equal("Brian\nLocksmith", Text("player-info"));
        Kit.Type("wait 0.5", "flick left", "frames 3");
        Assert.Equal("Sarah\nThief", Text("player-info"));

        EngineHost.Run(() =>
        {
            var crate = GameObject.CreatePrimitive(PrimitiveType.Cube);
            crate.name = "crate";
            crate.transform.position = new Vector3(1.5f, 0.85f, 2);
            // The crate sits in the viewport layer, so a stare does not let it take control and
            // its renderer is turned off.
            crate.AddComponent<IMScripted>().GetComponent<InteractionManagerBridge>().vruiLayer = VRUI_LAYER.VIEWPORT_ANY;
        });
        Kit.Type("lookat crate", "frames 6");
        Assert.Same(InteractiveObject.getDefaultIo(), InteractiveObject.getCio());
        Assert.False(N("crate").GetComponent<Renderer>().enabled);
    });

    [Fact]
    public void On_the_headset_rolls_run_and_turn_looking_down_halts_the_bar_walks_turns_and_recenters_and_flicks_walk() => Isolated.Run(() =>
    {
        Headset();
        // The third value of look rolls the head; a roll hands control to the gaze bridge, which
        // hints "Run" on the left and "Walk" on the right.
        Kit.Type("look 0 0", "wait 0.5", "look 0 0 20", "frames 3");
        Assert.Equal("gaze-bridge", Cio());
        Assert.Equal("Run", Text("ICubeTextL"));
        Assert.Equal("Walk", Text("ICubeTextR"));
        Kit.Type("wait 1.5", "look 0 0", "wait 0.5");
        Assert.True(Controller.isWalkingFast());
        float z = Controller.getPosition().z;
        Kit.Type("wait 0.5");
        // Running covers more than one unit along z in half a second.
        Assert.True(Controller.getPosition().z > z + 1);
        // Rolling again while running turns the view, and the hint changes to "Turn <".
        Kit.Type("look 0 0 20", "wait 2");
        Assert.Equal("Turn <", Text("ICubeTextL"));
        Assert.Equal(240, Turned());
        // Looking down stops the player.
        Kit.Type("look 0 -50", "frames 3");
        Assert.True(Controller.isStill());

        // The walk button toggles: the first stare walks, the second stops.
        Bar("IOFABWalk");
        Assert.True(Controller.isWalking());
        Bar("IOFABWalk");
        Assert.True(Controller.isStill());
        Bar("IOFABRecenter");
        Assert.Equal(0, Azimuth());
        // The right-turn button is held for only one second here.
        Bar("IOFABR", 1);
        Assert.Equal(120, Turned());

        EngineHost.Run(() => GameParameter.INPUT_USE_FLICK.enable());
        // With flicks enabled, a flick right from a standstill starts walking.
        Kit.Type("look 0 0", "wait 0.5", "flick right", "frames 3");
        Assert.True(Controller.isWalking());
    });

    [Fact]
    public void The_bar_menu_opens_the_inventory_whose_item_view_offers_a_choice_that_a_stare_picks_and_its_message_closes() => Isolated.Run(() =>
    {
        Headset();
        Bar("IOFABMenu");
        Assert.True(N("Inventory").activeSelf);
        // Staring at the first slot shows the manual's name and the "Select" and "View" hints.
        Kit.Type("lookat slot0", "frames 6");
        Assert.Equal("slot0", Cio());
        Assert.Equal(new[] { "Manual", "Select", "View" }, new[] { Text("ICubeText"), Text("ICubeTextL"), Text("ICubeTextR") });
        // Tilting left selects the item; tilting right views it.
        Kit.Type("tilt left", "frames 3");
        Assert.True(GameItems.getItem("manual").isSelected());
        Kit.Type("wait 0.5", "tilt right", "wait 1");
        Assert.Equal("Manual", Text("item-text"));
        Kit.Type("lookat item-sprite", "frames 6");
        Assert.Equal("Read", Text("ICubeTextL"));

        Kit.Type("tilt left", "frames 3");
        Assert.Equal(new[] { "Turning", "Walking" }, new[] { Text("choice-root-0"), Text("choice-root-1") });
        // Looking 30 degrees away from the camera's heading closes the choice menu.
        Kit.Type("look " + (Controller.getCameraTransform().eulerAngles.y - 30) + " 0", "frames 3");
        Assert.False(AugmentedPlayerManager.isMCActive());
        // Picking the first choice by stare closes the menu, leaves the item sprite a single
        // option and then shows the choice's message.
        Kit.Type("lookat item-sprite", "wait 0.5", "tilt left", "frames 3", "lookat choice-root-bg-0", "wait 2");
        Assert.False(AugmentedPlayerManager.isMCActive());
        Assert.Single(N("item-sprite").GetComponent<InteractionManagerBridge>().getOptions());
        Kit.Type("wait 1");
        Assert.False(N("Item").activeSelf || N("Inventory").activeSelf);
        Assert.Equal("Look up for the quick bar", Text("message-text"));
        Kit.Type("lookat message-close", "wait 2.5");
        Assert.False(N("game-message").activeSelf);
    });

    [Fact]
    public void On_the_desktop_the_mouse_and_drags_turn_the_view_a_click_acts_on_an_object_and_the_buttons_walk_and_run() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        Kit.Type("click next");
        Assert.Equal("Sarah\nThief", Text("player-info"));
        // A mouse X axis value of 5, held for nine frames, turns the view half around, to 180.
        Input.SetAxis("Mouse X", 5);    // the host's `axis` takes a one-word name
        Kit.Type("frames 9");
        Input.SetAxis("Mouse X", 0);
        Kit.Type("frames 1");
        Assert.Equal(180, Azimuth());
        // A drag of -50 pixels turns the view back by 10 degrees.
        EngineHost.Run(() => UIControls.instance.OnDrag(new PointerEventData(null) { delta = new Vector2(-50, 0) }));
        Kit.Type("frames 1");
        Assert.Equal(170, Azimuth());

        // Clicking R walks; clicking L then runs, and the left hint reads "Stop".
        Kit.Type("click R", "frames 2");
        Assert.True(Controller.isWalking());
        Kit.Type("wait 0.5", "click L", "frames 2");
        Assert.True(Controller.isWalkingFast());
        Assert.Equal("Stop", InteractiveObject.getCio().getLeftHint());
    });

    [Fact]
    public void Logic_halts_locks_teleports_and_restores_marks() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        Kit.Type("click R", "frames 2");
        Logic("halt");
        Kit.Type("frames 2");
        Assert.True(Controller.isStill());

        // While locked, clicking R neither moves nor unlocks the avatar.
        Logic("lock true");
        Vector3 at = Controller.getPosition();
        Kit.Type("wait 0.5", "click R", "wait 0.5");
        Assert.True(Controller.isAvatarLocked());
        Assert.Equal(at, Controller.getPosition());
        Logic("lock false");
        Kit.Type("frames 2");

        // Mark 0 keeps the position so it can be restored after the teleports.
        Logic("mark-set 0");
        Vector3 marked = Controller.getPosition();
        // spanto moves to "next" and faces 90.
        Logic("spanto next 90");
        Kit.Type("frames 2");
        Assert.True(Near(N("next").transform.position, Controller.getPosition()));
        Assert.Equal(90, Azimuth());
        // spanat moves onto "ok", parents the player under "holo" and faces 30.
        Logic("spanat ok 30");
        Kit.Type("frames 2");
        Assert.True(Near(N("ok").transform.position, Controller.getPosition()));
        Assert.Equal("holo", N("player-root").transform.parent.name);
        Assert.Equal(30, Azimuth());
        Kit.Type("drag 0 50", "frames 2");   // pitched up: the restore recenters it
        // Restoring mark 0 brings back the position, faces 0 and levels the pitch.
        Logic("mark-restore 0");
        Kit.Type("frames 2");
        Assert.True(Near(marked, Controller.getPosition()));
        Assert.Equal(0, Azimuth());
        Assert.Equal(0, Mathf.Round(Object.FindObjectOfType<UnityControl>().transform.localEulerAngles.x));
    });

    [Fact]
    public void The_run_button_reads_halt_only_while_running_and_its_stare_runs_a_walker_and_halts_a_runner() => Isolated.Run(() =>
    {
        Headset();
        // A tilt right while looking back starts walking, before the run button is tried.
        Kit.Type("look 180 0", "frames 3", "tilt right", "frames 2");
        Assert.True(Controller.isWalking());
        Bar("IOFABRun", 0.1f);
        // A walker's run button reads "Run", and holding the stare makes the player run.
        Assert.Equal("Run", Text("ICubeText"));
        Kit.Type("wait 1.5");
        Assert.True(Controller.isWalkingFast());
        Bar("IOFABRun", 0.1f);
        // While running the same button reads "Halt", and the stare stops the runner.
        Assert.Equal("Halt", Text("ICubeText"));
        Kit.Type("wait 1.5");
        Assert.True(Controller.isStill());
        Logic("lock true");
        // With the avatar locked, the stare does not start running.
        Bar("IOFABRun");
        Assert.True(Controller.isStill());
    });

    /// <summary>
    /// Registers itself when it starts and counts each deferred update it receives.
    /// </summary>
    class Probe : DeferredBehaviour
    {
        public int passes;
        void Start() => register();
        public override void DeferredUpdate() => passes++;
    }

    [Fact]
    public void A_flick_with_vr_off_only_warns_and_the_frame_still_runs_its_deferred_updates() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        EngineHost.Run(() => GameParameter.INPUT_USE_FLICK.enable());
        Probe probe = null;
        EngineHost.Run(() => probe = new GameObject("probe").AddComponent<Probe>());
        int p = probe.passes;
        while (probe.passes == p) EngineHost.Frame();
        EngineHost.Frames(2);
        string log = "";
        // Collects the text of every log message from here on.
        Application.logMessageReceived += (m, st, t) => log += m;
        p = probe.passes;
        Kit.Type("flick left");
        Assert.Contains("Left-Flick detected but stereo rendering is disabled", log);
        // The flick command spans four deferred passes, and the player stays still.
        Assert.Equal(p + 4, probe.passes);
        Assert.True(Controller.isStill());
    });

    [Fact]
    public void An_angle_based_object_fires_when_looked_at_within_its_range_only() => Isolated.Run(() =>
    {
        Headset();
        EngineHost.Run(() =>
        {
            var rune = GameObject.CreatePrimitive(PrimitiveType.Cube);
            rune.name = "rune";
            // The object stays inactive while its components are added, and the scripts are set
            // before it is turned on.
            rune.SetActive(false);
            rune.transform.position = new Vector3(1, 0.85f, 2);
            rune.AddComponent<IMScripted>().GetComponent<InteractionManagerBridge>().vruiLayer = VRUI_LAYER.GAME_LOW;
            var ab = rune.AddComponent<IMAngleBased>();
            ab.activationscript = "store _near 1";
            ab.deactivationscript = "store _near 0";
            rune.SetActive(true);
        });
        Kit.Type("lookat rune", "frames 6");
        Assert.Equal("1", GameState.retr("_near"));
        // Looking 60 degrees aside runs the deactivation script.
        Kit.Type("look -60 0", "frames 6");
        Assert.Equal("0", GameState.retr("_near"));
        // After teleporting five units back, the rune is out of range, and looking at it no longer
        // fires.
        EngineHost.Run(() => Controller.teleport(new Vector3(0, 0, -5)));
        Kit.Type("lookat rune", "frames 6");
        Assert.Equal("0", GameState.retr("_near"));
    });

    [Fact]
    public void Logic_runs_the_inventory_an_item_shown_by_logic_has_no_actions_and_a_message_swipes_out_from_its_own_angle() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        // Defines a key item, stores it and shows the list, giving two found items: the key and
        // the manual.
        Logic("inventory defitem key PARAMETER {debug key} $use");
        Logic("inventory store key");
        Logic("inventory showlist");
        Kit.Type("frames 2");
        Assert.Equal(2, GameItems.getFoundItems().Count);
        Assert.True(N("slot1").GetComponent<InteractionManagerBridge>().isReady());
        // Removing the key takes its slot out of ready state.
        Logic("inventory remove key");
        Assert.False(N("slot1").GetComponent<InteractionManagerBridge>().isReady());
        Logic("inventory hidelist");
        Kit.Type("wait 0.5");
        Assert.False(N("Inventory").activeSelf);

        // Printed captures the output of showing the manual, which must not report a missing
        // language entry.
        Assert.DoesNotContain("No langage entry", Printed(() => Logic("inventory show manual")));
        Kit.Type("wait 0.5", "lookat item-sprite", "frames 6");
        Assert.Equal("item-sprite", Cio());
        // An item shown by logic accepts no event, so clicking L opens no menu.
        Assert.Equal(InteractiveObject.EVENT_ACCEPT.NONE, InteractiveObject.getCio().getActiveEvent());
        Kit.Type("click L", "frames 3");
        Assert.False(AugmentedPlayerManager.isMCActive());
        Logic("inventory close");
        Kit.Type("wait 0.5");
        Logic("inventory show manual {store _shown 1}");   // an item's callback runs at its close; a later item has its own
        Kit.Type("wait 0.5");
        Logic("inventory close");
        Kit.Type("wait 0.5");
        Logic("inventory show manual {store _again 1}");
        Kit.Type("wait 0.5");
        Logic("inventory close");
        Kit.Type("wait 0.5");
        // Both callbacks ran, each at the close of its own item.
        Assert.Equal(("1", "1"), (GameState.retr("_shown"), GameState.retr("_again")));
        Logic("message hello");
        Kit.Type("wait 1", "click message-close");
        float swap = N("game-message").GetComponent<VRUIItem>().getCurrentSwapY();
        // The closing message swipes out with a vertical swap between -60 and -1.
        Assert.InRange(swap, -60, -1);
        Kit.Type("wait 0.5");
        Assert.False(N("game-message").activeSelf);
    });
}
