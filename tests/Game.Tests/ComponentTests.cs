/*
 * Runs xUnit tests that drive game components through a scripted engine host and check what each
 * one does. Each test runs inside Isolated.Run and usually opens a scene with Kit.Open. It builds
 * or finds objects inside EngineHost.Run and moves time on with Frame, Frames or RunSeconds. It
 * feeds commands to the game's logic through Logic and to the player input through Kit.Type. It
 * then asserts on component fields, GameState, GameSettings, PlayerPrefs or text captured by
 * Printed. Components that read their fields at start-up are built on inactive roots and switched
 * on only after every field is set.
 */
using static Kit;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ComponentTests
{
    /// <summary>
    /// GameObject.Find returns null for a missing or inactive object, so a wrong name fails here
    /// with a NullReferenceException rather than with an assertion.
    /// </summary>
    static T Find<T>(string name) where T : Component => GameObject.Find(name).GetComponent<T>();
    static void Load(int scene)
    {
        // The two frames after the load let the new scene settle before callers look up objects in
        // it.
        EngineHost.Run(() => UnityEngine.SceneManagement.SceneManager.LoadScene(scene));
        EngineHost.Frames(2);
    }
    /// <summary>
    /// A root object starts inactive, so its components stay dormant until the test calls
    /// SetActive(true). A child is set active itself but stays inactive in the hierarchy until its
    /// root is switched on.
    /// </summary>
    static GameObject Inactive(string name, Transform parent)
    {
        var go = new GameObject(name);
        go.SetActive(parent != null);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }
    /// <summary>Holds a head roll (positive: left) for a while, as the player types it to the host.</summary>
    static void Roll(float z, float seconds) =>
        Kit.Type(System.FormattableString.Invariant($"look 0 0 {z}"), System.FormattableString.Invariant($"wait {seconds}"), "look 0 0", "frames 3");
    /// <summary>
    /// Wall is a thin cube (0.2 wide on x, 3 by 3 otherwise) on layer 8, which is the layer the
    /// occlusion test's mask 1 &lt;&lt; 8 selects.
    /// </summary>
    static void Wall(Vector3 at)
    {
        var w = GameObject.CreatePrimitive(PrimitiveType.Cube);
        w.transform.position = at;
        w.transform.localScale = new Vector3(0.2f, 3, 3);
        w.layer = 8;
    }
    /// <summary>
    /// Builds the debug display with its text mesh as a child and its frame and PPS counters.
    /// enableAtStart asks it to show itself at start-up, and the alpha-build test checks whether it
    /// survives that.
    /// </summary>
    static GameObject DebugDisplay()
    {
        GameObject go = null;
        EngineHost.Run(() =>
        {
            go = new GameObject("debug-display");
            new GameObject("text").AddComponent<TextMesh>().transform.SetParent(go.transform);
            go.AddComponent<DebugDisplayController>().enableAtStart = true;
            go.AddComponent<FPSCalc>();
            go.AddComponent<PPSCalc>();
        });
        return go;
    }
    /// <summary>
    /// Stands in for the menu prefabs: two text meshes for the title and description, three cube
    /// renderers for the item's states, and an Activator cube scaled to 0.1 that carries the gaze
    /// trigger and is what Stare aims at.
    /// </summary>
    static GameObject Panel(string name)
    {
        var p = new GameObject(name);
        foreach (string t in new[] { "Text-title", "Text-description" }) new GameObject(t).AddComponent<TextMesh>().transform.SetParent(p.transform, false);
        foreach (string c in new[] { "Cube-active", "Cube-stare1", "Cube-stare2" }) new GameObject(c).AddComponent<MeshRenderer>().transform.SetParent(p.transform, false);
        var a = GameObject.CreatePrimitive(PrimitiveType.Cube);
        a.name = "Activator";
        a.transform.SetParent(p.transform, false);
        a.transform.localScale = Vector3.one * 0.1f;
        a.AddComponent<WEMenuTrigger>();
        return p;
    }
    /// <summary>Holds the gaze on the object until done, then looks ahead again.</summary>
    static void Stare(Transform t, System.Func<bool> done)
    {
        // Turns the offset to the Activator into look angles. Yaw is atan2(x, z) and pitch is
        // atan2(y, horizontal distance). For example, an offset of (1, 0, 1) gives yaw 45 and
        // pitch 0. Invariant culture keeps the decimal point a dot in the typed command.
        Vector3 d = t.Find("Activator").position - Camera.main.transform.position;
        Kit.Type(string.Format(System.Globalization.CultureInfo.InvariantCulture, "look {0} {1}", System.MathF.Atan2(d.x, d.z) * Mathf.Rad2Deg, System.MathF.Atan2(d.y, System.MathF.Sqrt(d.x * d.x + d.z * d.z)) * Mathf.Rad2Deg));
        // Waits at most 90 frames. The final assert fails the test if the gaze never triggered,
        // after the look has already been reset to straight ahead.
        for (int f = 0; f < 90 && !done(); f++) EngineHost.Frame();
        Kit.Type("look 0 0");
        Assert.True(done());
    }

    [Fact]
    public void A_dialog_plays_line_by_line_with_portraits_while_the_avatar_is_locked_then_calls_back() => Isolated.Run(() =>
    {
        // Auto-advance is switched off so the dialog moves only on the player's rolls, which keeps
        // the line timing under the test's control.
        Kit.Open(Scenes.GAMESELECTION);
        EngineHost.Run(() => GameParameter.DIALOG_AUTO.disable());
        Logic("@welcome {store _welcomed 1}");
        EngineHost.Frames(3);
        SpriteRenderer self = Find<SpriteRenderer>("CharSpriteSelf"), other = Find<SpriteRenderer>("CharSprite");
        var text = Find<TextMesh>("TextZone");
        Assert.True(self.enabled && !other.enabled);
        Assert.Equal("self_neutral", self.sprite.name);
        // Three frames in, the first line is only partly typed out. The text is a non-empty prefix
        // of the full line that does not yet equal it.
        Assert.True(text.text.Length > 0 && "Where am I?".StartsWith(text.text) && text.text != "Where am I?");
        Assert.True(Controller.isAvatarLocked());
        // The left hint reads Skip. The left roll later in this test ends the whole dialog at
        // once.
        Assert.Equal("Skip", InteractiveObject.getCio().getLeftHint());
        // A click on the scene's button must still update the player info while the dialog holds
        // the avatar.
        Kit.Type("click next", "frames 2");
        Assert.Equal("Brian\nLocksmith", Find<TextMesh>("player-info").text);
        EngineHost.RunSeconds(3);
        Assert.Equal("Where am I?", text.text);
        // A right roll (negative z) moves to the next line, which swaps the visible portrait from
        // the player to the other speaker.
        Roll(-20, 0.5f);
        Assert.True(other.enabled && !self.enabled);
        Assert.Equal("eden_smile", other.sprite.name);
        // The callback in braces has not run yet, because it belongs to the end of the dialog and
        // not to its first line.
        Assert.Null(GameState.retr("_welcomed"));
        Roll(20, 0.5f);
        // The left roll skips the rest of the dialog. The dialog, the speaker portrait and the
        // avatar lock all go away, and the stored callback value appears.
        Assert.False(DialogControl.hasDialog() || other.enabled || Controller.isAvatarLocked());
        Assert.Equal("1", GameState.retr("_welcomed"));
    });

    [Fact]
    public void A_dialog_file_reads_a_dotted_duration_on_a_comma_decimal_device() => Isolated.Run(() =>
    {
        string file = Path.Combine(System.AppContext.BaseDirectory, "Resources", "English_dialog-test.txt");
        // The duration is written as 2.5 with a dot. Under de-DE the comma is the decimal
        // separator, so a culture-dependent parse would not return 2.5.
        File.WriteAllText(file, "@timed\neden||smile||2.5||Later.\n\n");
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // The finally block removes the temporary dialog file and restores the culture even if
        // initialisation throws, so later tests see neither.
        try
        {
            EngineHost.RegisterScene(0, "dialog-test", () => { });
            EngineHost.LoadFirstScene();
            EngineHost.Run(() => DialogReader.INIT(SystemLanguage.English));
        }
        finally { File.Delete(file); CultureInfo.CurrentCulture = culture; }
        // Entries are read after the culture is restored, so only the parse done during INIT is
        // under test.
        var timed = (SentenceText)DialogReader.get("@timed")[0];
        Assert.Equal(2.5f, timed.duration);
        Assert.Equal("Later.", timed.str);
        // The temporary file must not replace the normal dialog entries; @welcome is still found.
        Assert.NotNull(DialogReader.get("@welcome"));
    });

    [Fact]
    public void The_locale_switch_hides_on_an_english_device_and_its_click_drops_forced_english_and_reboots_to_the_title() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        GameObject ls = null;
        // The Text child exists for LocaleSwitch to use. The switch itself is added last.
        EngineHost.Run(() => { ls = new GameObject("locale"); new GameObject("Text").AddComponent<UnityEngine.UI.Text>().transform.SetParent(ls.transform); ls.AddComponent<LocaleSwitch>(); });
        EngineHost.Frame();
        // On the host's English device the switch hides itself within the first frame, while
        // forced English is still on.
        Assert.False(ls.activeSelf);
        Assert.True(GameParameter.UI_FORCEENGLISH.isEnabled());
        EngineHost.Run(() => ls.GetComponent<LocaleSwitch>().OnClick());
        EngineHost.Frames(3);
        // The click stores NO for the property, reloads the title screen, and leaves the language
        // as English.
        Assert.Equal(BOOL3.NO, GameSettings.getProperty("UI_FORCEENGLISH"));
        Assert.Equal("title-screen", APIGateway.UnityLevelName());
        Assert.Equal(SystemLanguage.English, GameSettings.getLanguage());
    });

    [Fact]
    public void The_terminal_shows_pushed_lines_a_right_roll_stare_runs_the_row_and_a_left_one_goes_back() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        EngineHost.Run(() =>
        {
            // VR is enabled and the terminal built inactive so that its start-up sees the audio
            // source, the hover clip and the UI layer already assigned.
            GameParameter.GFX_VR.enable();
            var go = new GameObject("terminal");
            go.SetActive(false);
            go.transform.position = new Vector3(-0.165f, 0.866f, 0.5f);
            new GameObject("screen").AddComponent<TextMesh>().transform.SetParent(go.transform, false);
            var t = go.AddComponent<TerminalManager>();
            t.audiosrc = go.AddComponent<CardboardAudioSource>();
            t.hoversound = Resources.Load<AudioClip>("blip");
            t.vruilayer = VRUI_LAYER.GAME_LOW;
            go.SetActive(true);
        });
        EngineHost.Frame();
        var pr = Printed(() =>
        {
            // Sends one message per command: define the row's logic, push two lines, set the back
            // action to the @welcome dialog, then draw the buffer. The object looked at next is
            // the first selector.
            foreach (string m in new[] { "define \"store _row 1\"", "pushline \"OPEN DOOR\"", "pushline \"CLOSE DOOR\"", "defineback @welcome", "displaybuffer" })
                Logic("transform.sendmesg terminal " + m);
            Kit.Type("lookat selector-0");
            EngineHost.Frames(5);
        });
        // Looking at the selector plays the hover clip once on the terminal's source, which
        // Printed captures as a line of host output.
        Assert.Contains("terminal plays once blip", pr);
        var screen = Find<TextMesh>("screen");
        // The pushed lines come first on the screen, each followed by a newline, with a blank line
        // after them.
        Assert.StartsWith("OPEN DOOR\nCLOSE DOOR\n\n", screen.text);
        // A 1.5 s right roll runs the row's logic (storing _row) and starts no dialog. The left
        // roll after it runs the back action, which opens @welcome.
        Roll(-20, 1.5f);
        Assert.Equal("1", GameState.retr("_row"));
        Assert.False(DialogControl.hasDialog());
        Roll(20, 1.5f);
        Assert.True(DialogControl.hasDialog());
        Logic("transform.sendmesg terminal clear");
        // clear leaves only the underscore on the screen.
        Assert.Equal("_", screen.text);
        Assert.DoesNotContain("Exception", Printed(() =>
        {
            foreach (string m in new[] { "jumpto 15", "pushline LAST", "pushline PAST", "displaybuffer" })
                Logic("transform.sendmesg terminal " + m);
        }));
        Assert.EndsWith("\nLAST\n", screen.text);
    });

    [Fact]
    public void The_fader_fades_out_in_and_across_and_an_abort_stops_the_running_fade_and_drops_its_callback() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        var fader = Find<Renderer>("fader");
        // fadeout takes a duration in seconds and a logic block that runs when the fade completes.
        Logic("fadeout 0.5 {store _black 1}");
        Kit.Type("click next", "frames 2");
        Assert.Equal("Brian\nLocksmith", Find<TextMesh>("player-info").text);
        // 0.6 s is just past the 0.5 s fade. By then the callback has stored _black and the fader
        // is almost opaque.
        EngineHost.RunSeconds(0.6f);
        Assert.Equal("1", GameState.retr("_black"));
        Assert.True(fader.enabled && fader.material.color.a > 0.9f);
        Logic("fadein 0.5 {store _clear 1}");
        EngineHost.RunSeconds(1);
        Assert.Equal("1", GameState.retr("_clear"));
        Assert.True(fader.material.color.a < 0.05f);
        // With 0.3 s out and 0.3 s in, the callback has run by 0.4 s while the fade-in half is
        // still running. By 1.1 s in total the fading has stopped.
        Logic("crossfade 0.3 0.3 {store _across 1}");
        EngineHost.RunSeconds(0.4f);
        Assert.True(GameState.retrb("_across") && FaderControl.isFading());
        EngineHost.RunSeconds(0.7f);
        Assert.False(FaderControl.isFading());
        // Halfway through a 1 s fade-out, abortfade stops it and a new 1 s fade starts. At 0.7 s
        // the new fade is not done, and at 1.2 s it is. The first fade's callback never stores
        // _first.
        Logic("fadeout 1 {store _first 1}");
        EngineHost.RunSeconds(0.5f);
        Logic("abortfade");
        Logic("fadeout 1 {store _second 1}");
        EngineHost.RunSeconds(0.7f);
        Assert.Null(GameState.retr("_second"));
        EngineHost.RunSeconds(0.5f);
        Assert.Equal("1", GameState.retr("_second"));
        Assert.Null(GameState.retr("_first"));
    });

    [Fact]
    public void Music_plays_a_looped_clip_slides_with_a_callback_keeps_to_level_time_and_follows_the_music_setting() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        var ac = Find<AudioSource>("music");
        Find<MusicControl>("music").synch = true;   // a first drift under 0.25 s leaves the pitch alone
        // Sets the clip position 0.1 s ahead of level time to create a small drift for the sync
        // code to handle.
        EngineHost.Run(() => { MusicControl.play("intro"); ac.time = Time.timeSinceLevelLoad + 0.1f; });
        EngineHost.RunSeconds(0.5f);
        Assert.InRange(ac.pitch, 0.95f, 1.05f);
        Find<MusicControl>("music").synch = false;
        // The trailing true asks for looping. The next play without the flag is expected to keep
        // looping.
        Logic("music play theme true");
        Assert.True(ac.isPlaying && ac.loop);
        Assert.Equal("theme", ac.clip.name);
        Logic("music play other");
        Assert.True(ac.loop);
        Logic("music volume 0.5");
        // The slide goes to volume 0 over 0.1 s and then stores _slid. Right after the call the
        // volume is still 0.5, so the change happens over the following frames.
        Logic("music volume:slide 0 0.1 {store _slid 1}");
        Assert.Equal(0.5f, ac.volume);
        EngineHost.RunSeconds(2);
        Assert.True(ac.volume < 0.01f && GameState.retrb("_slid"));
        Logic("music pause");
        Assert.False(ac.isPlaying);
        EngineHost.Run(() => GameParameter.SOUND_BGMUSIC.disable());
        // With background music disabled, play leaves the source stopped.
        Logic("music play");
        Assert.False(ac.isPlaying);
        // With sync on, re-enabling the setting restarts the clip near its start. After one frame
        // the clip time is within 0.1 s of the time since the level loaded.
        Find<MusicControl>("music").synch = true;
        EngineHost.Run(() => GameParameter.SOUND_BGMUSIC.enable());
        Assert.True(ac.isPlaying && ac.time < 0.1f);
        EngineHost.Frame();
        Assert.InRange(ac.time - Time.timeSinceLevelLoad, -0.1f, 0.1f);
        // seekToMS takes milliseconds, so 1500 puts the clip at 1.5 s.
        EngineHost.Run(() => MusicControl.seekToMS(1500));
        Assert.Equal(1.5f, ac.time, 3);
        // audiosfx with a leading 0.5 prints the one-shot with volume 0.3. The options test checks
        // the volume printed without that argument.
        Assert.Contains("sfx plays once door volume 0.3", Printed(() => Logic("audiosfx 0.5 door")));
    });

    [Fact]
    public void A_wall_between_the_listener_and_an_occludable_source_lowers_its_volume_and_a_wall_behind_the_listener_does_not() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        AudioSource src = null;
        EngineHost.Run(() =>
        {
            // The listener sits at x = 10 and the source at x = 5. The first wall at x = 12.5 is
            // beyond the listener and not between the two, so the volume stays at 1.
            GameObject.Find("Player").transform.position = new Vector3(10, 0, 0);
            Wall(new Vector3(12.5f, 0, 0));
            var go = new GameObject("radio");
            go.transform.position = new Vector3(5, 0, 0);
            src = go.AddComponent<AudioSource>();
            var oa = go.AddComponent<OccludableAudio>();
            oa.FadeSpeed = 1;
            // Only layer 8 is in the occlusion mask, which matches the layer Wall uses.
            oa.Mask = 1 << 8;
        });
        EngineHost.RunSeconds(1);
        Assert.Equal(1f, src.volume);
        // The second wall at x = 7.5 lies between the source and the listener. After one second at
        // FadeSpeed 1 the volume reaches Log10(0.5) + 1, about 0.699 to two places.
        EngineHost.Run(() => Wall(new Vector3(7.5f, 0, 0)));
        EngineHost.RunSeconds(1);
        Assert.Equal(Mathf.Log10(0.5f) + 1, src.volume, 2);
    });

    [Fact]
    public void Vr_picked_on_the_title_gives_the_eye_cameras_the_view_and_escape_loads_back_to_the_title_then_quits() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.TITLE);
        // Picking side-by-side on the title loads the game selection in VR mode.
        Kit.Type("click sbs", "wait 2");
        Assert.Equal("gameselection", APIGateway.UnityLevelName());
        Assert.True(Cardboard.SDK.VRModeEnabled);
        // In VR the main camera renders no layers (mask 0) and the right eye camera renders all of
        // them (~0).
        Assert.Equal((0, ~0), (Camera.main.cullingMask, Find<Camera>("right-camera").cullingMask));
        // Escape is held for exactly one frame so that it is seen once, then released.
        Input.SetKey(KeyCode.Escape, true);
        EngineHost.Frame();
        Input.SetKey(KeyCode.Escape, false);
        var progress = Find<TextMesh>("progress");
        EngineHost.Frame();
        Assert.Equal("title-screen", APIGateway.UnityLevelName());
        // The escape loads the title, where the progress text shows nine dots.
        Assert.Equal(".........", progress.text);
        Kit.Type("click basic3d", "wait 2");
        Assert.False(Cardboard.SDK.VRModeEnabled);
        // In plain 3D the masks are swapped: the main camera sees all layers (-1) and the right
        // eye camera none.
        Assert.Equal((-1, 0), (Camera.main.cullingMask, Find<Camera>("right-camera").cullingMask));
        // The first escape leaves the game selection for the title without quitting. A second
        // escape on the title quits the host.
        Kit.Type("key Escape", "wait 2");
        Assert.False(EngineHost.HasQuit);
        Kit.Type("key Escape");
        Assert.True(EngineHost.HasQuit);
    });

    [Fact]
    public void The_debug_display_shows_the_frame_rate_and_the_last_log_lines_only_in_an_alpha_build() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        var off = DebugDisplay();
        EngineHost.Frames(2);
        // Without the alpha flag the first display is gone after two frames; the assert relies on
        // a destroyed Unity object testing false.
        Assert.False(off);
        Logic("store __alphabuild 1");
        var on = DebugDisplay();
        EngineHost.RunSeconds(1);
        Logic("debug \"door opened\"");
        EngineHost.RunSeconds(0.3f);
        string text = on.GetComponentInChildren<TextMesh>().text;
        // After one second the counter shows 30 FPS. The logged debug line appears in the same
        // text, and the PPS counter's static text reads 30 PPS with a trailing space.
        Assert.StartsWith("30 FPS", text);
        Assert.Contains("door opened", text);
        Assert.Equal("30 PPS ", PPSCalc.pps);
    });

    [Fact]
    public void A_switched_option_is_applied_persisted_announced_and_applied_again_from_logic() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        Assert.True(Find<AudioSource>("music").isPlaying);
        // The change counter is read before the switch so the test can check that one switch adds
        // exactly 1.
        int changes = GameState.retrn("_parameterchanges");
        EngineHost.Run(() => GameParameter.SOUND_BGMUSIC.switchValue());
        Assert.False(Find<AudioSource>("music").isPlaying);
        Assert.Equal(changes + 1, GameState.retrn("_parameterchanges"));
        // The switch is persisted under the parameter's name with a double underscore prefix as
        // NO.
        Assert.Equal(BOOL3.NO, GameSettings.getProperty("__SOUND_BGMUSIC"));
        // Reloading the scene reads the stored NO back, so the music stays off.
        Load(Scenes.GAMESELECTION);
        Assert.False(GameParameter.SOUND_BGMUSIC.isEnabled() || Find<AudioSource>("music").isPlaying);
        // Storing the value alone does not restart the music; parameter:apply applies it and
        // persists YES.
        Logic("{store __SOUND_BGMUSIC 1;parameter:apply __SOUND_BGMUSIC}");
        Assert.True(Find<AudioSource>("music").isPlaying);
        Assert.Equal(BOOL3.YES, GameSettings.getProperty("__SOUND_BGMUSIC"));
        // With the loud menu sound option switched, a plain audiosfx prints volume 0.12.
        EngineHost.Run(() => GameParameter.SOUND_MENU_SFX_LOUD.switchValue());
        Assert.Contains("sfx plays once door volume 0.12", Printed(() => Logic("audiosfx door")));
    });

    [Fact]
    public void Game_state_scopes_live_as_long_as_they_should_across_gamesave_and_scene_changes() => Isolated.Run(() =>
    {
        Program.Boot();
        // The save hash entry gives the prefix that keys the saved lever value. gamesave keep then
        // loads lever as 3.
        PlayerPrefs.SetString("_GAMESAVE0_#GAMESAVE_HASH_", "0A_");
        PlayerPrefs.SetString("_GAMESAVE0_0A_lever", "3");
        Logic("gamesave keep");
        Assert.Equal("3", GameState.retr("lever"));
        Load(Scenes.GAMESELECTION);
        // A plain name like lever is lost on the move from the boot scene into the game selection.
        Assert.Null(GameState.retr("lever"));
        Logic("{store lever 1;store #gold 5;store _seen 1;store __session 1;store $name Bob}");
        Load(Scenes.GAMESELECTION);
        // After reloading the same scene, lever, #gold, __session and $name keep their values and
        // _seen is cleared. A # name is also written to PlayerPrefs under the save prefix.
        Assert.Equal(new[] { "1", "5", null, "1", "Bob" }, new[] { "lever", "#gold", "_seen", "__session", "$name" }.Select(GameState.retr));
        Assert.Equal("5", PlayerPrefs.GetString("_GAMESAVE0_#gold"));
        // reset-scene clears plain names at once. A trip through the title also loses the plain
        // name stored afterwards, while #gold survives.
        Logic("gamesave reset-scene");
        Assert.Null(GameState.retr("lever"));
        Logic("store lever 2");
        Load(Scenes.TITLE);
        Load(Scenes.GAMESELECTION);
        Assert.Null(GameState.retr("lever"));
        Assert.Equal("5", GameState.retr("#gold"));
    });

    [Fact]
    public void The_same_seed_replays_the_same_draws() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        // Reseeding with 42 makes the third draw repeat the first, while the second draw differs
        // from the first. getseed reports the last seed set.
        Logic("{random.seed 42;random.floatrange _a 0 10;random.floatrange _b 0 10;random.seed 42;random.floatrange _c 0 10}");
        Assert.Equal(GameState.retr("_a"), GameState.retr("_c"));
        Assert.NotEqual(GameState.retr("_a"), GameState.retr("_b"));
        Assert.Equal(42, RandomManager.getseed());
    });

    [Fact]
    public void Doors_lifts_and_button_panels_answer_logic_messages_with_their_sounds() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        EngineHost.Run(() =>
        {
            // The door, lift and panel are built on inactive roots and switched on together once
            // every field is set.
            var door = Inactive("door", null);
            Inactive("door-light", door.transform).AddComponent<Projector>().enabled = false;
            Inactive("door-io", door.transform).AddComponent<InteractionManagerBridge>().vruiLayer = VRUI_LAYER.GAME_LOW;
            door.AddComponent<CardboardAudioSource>();
            var md = door.AddComponent<MovableDoor>();
            md.opensound = Resources.Load<AudioClip>("door-open");
            // onclose names the dialog that starts when the door closes. The test checks that no
            // dialog exists before that.
            md.onclose = "@welcome";
            var lift = Inactive("lift", null);
            Inactive("platform", lift.transform).AddComponent<CardboardAudioSource>();
            lift.AddComponent<CardboardAudioSource>();
            lift.AddComponent<MovablePlatform>().height = 2;
            var panel = Inactive("panel", null);
            Inactive("light", panel.transform).AddComponent<Projector>().material = new Material(Shader.Find("Standard"));
            Inactive("button", panel.transform).AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
            panel.AddComponent<CardboardAudioSource>();
            var bm = panel.AddComponent<ButtonManager>();
            bm.grantmat = new Material(Shader.Find("Standard")) { color = new Color(0, 1, 0) };
            bm.grantsound = Resources.Load<AudioClip>("granted");
            foreach (var go in new[] { door, lift, panel }) go.SetActive(true);
        });
        EngineHost.Frame();
        Assert.False(DialogControl.hasDialog());
        // The first triggerdoor opens the door and plays its open clip. After 1.3 s the door has
        // slid to x = 1.15, its light is on and its interaction bridge is not ready.
        Assert.Contains("door plays once door-open", Printed(() => Logic("object door mesg triggerdoor")));
        EngineHost.RunSeconds(1.3f);
        Assert.Equal(1.15f, GameObject.Find("door").transform.localPosition.x, 3);
        Assert.True(Find<Projector>("door-light").enabled);
        Assert.False(Find<InteractionManagerBridge>("door-io").isReady());
        // A second triggerdoor closes the door. The light goes off and the onclose dialog starts.
        Logic("transform.sendmesg door triggerdoor");
        EngineHost.RunSeconds(1.3f);
        Assert.False(Find<Projector>("door-light").enabled);
        Assert.True(DialogControl.hasDialog());
        // Ten seconds is enough for the lift to reach its height of 2. The captured output shows
        // its sound playing and then pausing.
        string lift = Printed(() => { Logic("transform.sendmesg lift trigger"); EngineHost.RunSeconds(10); });
        Assert.Equal(2, GameObject.Find("lift").transform.localPosition.y, 3);
        Assert.Contains("lift plays", lift);
        Assert.Contains("lift pauses", lift);
        Assert.Contains("panel plays once granted", Printed(() => Logic("transform.sendmesg panel grant")));
        // off after grant keeps the light on and leaves slot 1 of the button with the green grant
        // colour. forceoff turns the light off.
        Logic("transform.sendmesg panel off");
        Assert.True(Find<Projector>("light").enabled);
        Assert.Equal(new Color(0, 1, 0), Find<Renderer>("button").materials[1].color);
        Logic("transform.sendmesg panel forceoff");
        Assert.False(Find<Projector>("light").enabled);
    });

    [Fact]
    public void A_collision_trigger_runs_its_logic_on_entering_and_on_leaving_forward_or_back() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        GameObject visitor = null;
        EngineHost.Run(() =>
        {
            var gate = GameObject.CreatePrimitive(PrimitiveType.Cube);
            gate.SetActive(false);
            gate.name = "gate";
            gate.transform.position = new Vector3(20, 0, 0);
            // The gate is a trigger box 2 by 2 by 0.5 at x = 20. The visitor starts at z = -3,
            // outside it.
            gate.transform.localScale = new Vector3(2, 2, 0.5f);
            gate.GetComponent<Collider>().isTrigger = true;
            var ct = gate.AddComponent<CollisionTrigger>();
            ct.detectEntrance = ct.detectForward = ct.detectBack = true;
            // addEntry registers each logic list and returns the reference stored in the trigger's
            // fields.
            ct.oncollide = LogicFileReader.addEntry(new[] { new LogicItem("inc _gate-entered") });
            ct.onexitForward = LogicFileReader.addEntry(new[] { new LogicItem("store _gate-left forward") });
            ct.onexitBack = LogicFileReader.addEntry(new[] { new LogicItem("store _gate-left back") });
            gate.SetActive(true);
            visitor = GameObject.CreatePrimitive(PrimitiveType.Cube);
            visitor.transform.position = new Vector3(20, 0, -3);
        });
        // The visitor enters at z = 0, leaves forward at z = 3, enters again, then leaves back at
        // z = -3. That gives two entries and last-leave values of forward, then back.
        foreach (float z in new[] { 0f, 3f, 0f, -3f })
        {
            visitor.transform.position = new Vector3(20, 0, z);
            EngineHost.Frame();
            if (z == 3) Assert.Equal("forward", GameState.retr("_gate-left"));
        }
        Assert.Equal("back", GameState.retr("_gate-left"));
        Assert.Equal(2, GameState.retrn("_gate-entered"));
    });

    [Fact]
    public void Track_lights_run_in_sequence_random_triggers_fire_by_chance_and_particle_systems_start_warmed() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        GameObject track = null;
        EngineHost.Run(() =>
        {
            track = Inactive("track", null);
            var tl = track.AddComponent<TrackLightsControl>();
            tl.source = new GameObject("lamp").AddComponent<MeshRenderer>().transform;
            tl.x_repeat = 4;
            // Four lamp copies, each lit for 0.05 s, so 48 frames are enough for a full sequence
            // and a wrap back to the first lamp.
            tl.ttl = 0.05f;
            track.SetActive(true);
            // The names come out as sign1 and sign0, because the floats 1 and 0 print without
            // decimals. A chance of 1 always sets the animator bool and a chance of 0 never does.
            foreach (float chance in new[] { 1f, 0f })
            {
                var sign = Inactive("sign" + chance, null);
                var rt = sign.AddComponent<RandomTrigger>();
                rt.chance = chance;
                rt.triggername = "flicker";
                sign.SetActive(true);
            }
            // Seed 0 is expected to start the system already warmed to a time of at least 1024.
            // Seed 7 starts at time 0 with that random seed.
            foreach (uint seed in new[] { 0u, 7u })
            {
                var smoke = Inactive("smoke" + seed, null);
                smoke.AddComponent<ParticleSystem>();
                smoke.AddComponent<ParticleSystemManager>().seed = seed;
                smoke.SetActive(true);
            }
        });
        var lit = new System.Text.StringBuilder();
        for (int f = 0; f < 48; f++)
        {
            EngineHost.Frame();
            // Records the index of the first lit renderer under the track, or '-' when none is
            // lit, appending only changes. A run such as 0,0,-,-,1 therefore becomes "0-1".
            int i = System.Array.FindIndex(track.GetComponentsInChildren<Renderer>(), x => x.enabled);
            char c = i < 0 ? '-' : (char)('0' + i);
            if (lit.Length == 0 || lit[lit.Length - 1] != c) lit.Append(c);
        }
        Assert.Equal("0-1-2-3-0-", lit.ToString());
        Assert.True(Find<Animator>("sign1").GetBool("flicker"));
        Assert.False(Find<Animator>("sign0").GetBool("flicker"));
        ParticleSystem warmed = Find<ParticleSystem>("smoke0"), seeded = Find<ParticleSystem>("smoke7");
        Assert.True(warmed.isPlaying && warmed.time >= 1024);
        Assert.True(seeded.isPlaying && seeded.time == 0 && seeded.randomSeed == 7);
    });

    [Fact]
    public void Material_switchers_answer_messages_and_the_random_pass_dresses_renderers_alike_for_a_seed() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        Renderer[] rs = null;
        EngineHost.Run(() =>
        {
            Material M(string n) => new Material(Shader.Find("Standard")) { name = n };
            Material[] Ms(string n) => new[] { M(n + "0"), M(n + "1"), M(n + "2") };
            // Each dressed renderer starts with two slots, stone and moss, on an inactive root so
            // the switchers start with their fields set.
            GameObject Dressed(string n)
            {
                var go = Inactive(n, null);
                go.AddComponent<MeshRenderer>().sharedMaterials = new[] { M("stone"), M("moss") };
                return go;
            }
            var wall = Dressed("wall");
            var ms = wall.AddComponent<MaterialSwitcher>();
            ms.index = 1;
            ms.materials = Ms("w");
            var a = Dressed("a");
            var rms = a.AddComponent<RandomizedMaterialSwitcher>();
            rms.materials = Ms("a");
            rms.tone = new TITSRandomTone();
            var b = Dressed("b");
            var sets = new[] { "b", "d" }.Select(n => { var set = b.AddComponent<MaterialSet>(); set.materials = Ms(n); return set; }).ToArray();
            b.AddComponent<RandomizedMaterialSetSwitcher>().materials = sets;
            var c = Dressed("c");
            var ts = ScriptableObject.CreateInstance<TITSMaterialSet>();
            ts.materials = Ms("c");
            ts.materialtone = TITSRandomTone.getInstance(RandomManager.TUNE.SECOND);
            ts.decaltone = ts.decaluvtone = new TITSRandomTone();
            c.AddComponent<RandomizedTITSMaterialSetSwitcher>().materials = new[] { ts };
            rs = new[] { wall, a, b, c }.Select(go => { go.SetActive(true); return go.GetComponent<Renderer>(); }).ToArray();
        });
        EngineHost.Frame();
        // setmaterial replaces the switcher's slot (index 1) with the chosen material.
        Logic("transform.sendmesg wall setmaterial 2");
        Assert.Equal("w2", rs[0].sharedMaterials[1].name);
        // Index 3 is past the three materials. It is logged as out of bound without an exception,
        // and the slot keeps w2.
        string bound = Printed(() => Logic("transform.sendmesg wall setmaterial 3"));
        Assert.Contains("3 is out of bound", bound);
        Assert.DoesNotContain("Exception", bound);
        Assert.Equal("w2", rs[0].sharedMaterials[1].name);
        EngineHost.Run(() =>
        {
            // These calls to set are checked only for returning null with these arguments.
            Assert.Null(rs[2].GetComponent<RandomizedMaterialSetSwitcher>().set(0, 0, 3));
            Assert.Null(rs[3].GetComponent<RandomizedTITSMaterialSetSwitcher>().set(0, 1, 0));
        });
        Logic("transform.sendmesg wall restorematerial");
        // StartsWith allows for a suffix on the restored material's name.
        Assert.StartsWith("moss", rs[0].sharedMaterials[1].name);
        // Seeds the random pass and lists slot 0 of the three randomised renderers, with Unity's "
        // (Instance)" suffix removed so names can be compared.
        string Dress(int seed)
        {
            Logic("{random.seed " + seed + ";random-pass}");
            return string.Join(" ", rs.Skip(1).Select(r => r.sharedMaterials[0].name.Replace(" (Instance)", "")));
        }
        string Slots() => string.Join(" ", rs[2].sharedMaterials.Select(m => m.name.Replace(" (Instance)", "")));
        string first = Dress(3);
        Assert.Matches("^a[012] b[012] c[012]$", first);
        // The set switcher replaces both slots of b, slot 0 from one set and slot 1 from the
        // other.
        Assert.Matches("^b[012] d[012]$", Slots());
        // the set switcher puts back every slot the pass replaced
        Logic("transform.sendmesg b restorematerial");
        Assert.Equal("stone moss", Slots());
        // A pass with another seed in between must not change the result of reseeding with 3.
        Dress(11);
        Assert.Equal(first, Dress(3));
    });

    [Fact]
    public void A_cloned_block_keeps_its_lightmaps() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        Transform clone = null;
        EngineHost.Run(() =>
        {
            var block = new GameObject("block").AddComponent<TITSBlock>();
            var floor = new GameObject("floor").AddComponent<MeshRenderer>();
            floor.transform.SetParent(block.transform);
            floor.lightmapIndex = 2;
            floor.lightmapScaleOffset = new Vector4(0.5f, 0.5f, 0, 0.5f);
            // The clone is made under a new level object at position (1, 0, 0). It must keep the
            // floor's lightmap index and scale-offset after a frame, and must not keep the helper
            // component.
            clone = block.cloneAt(new GameObject("level").transform, Position.from(1, 0, 0));
        });
        EngineHost.Frame();
        var r = clone.GetComponentInChildren<Renderer>();
        Assert.Equal((2, new Vector4(0.5f, 0.5f, 0, 0.5f)), (r.lightmapIndex, r.lightmapScaleOffset));
        Assert.Null(r.GetComponent<KeepLightmapOverClone>());
    });

    [Fact]
    public void An_npc_talks_while_its_character_speaks_in_a_dialog_and_closes_its_eyes_to_sleep() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        // A fixed seed keeps the NPC's random behaviour the same on every run.
        Logic("random.seed 1");
        EngineHost.Run(() =>
        {
            var body = Inactive("eden-body", null);
            body.AddComponent<Animator>();
            var c = body.AddComponent<NPCController>();
            c.leftlid = Inactive("lid-l", body.transform).transform;
            c.rightlid = Inactive("lid-r", body.transform).transform;
            c.eyemesh = Inactive("eyes", body.transform).transform;
            c.starep = new Vector3(0.5f, 0.5f, 0.5f);
            body.SetActive(true);
            var io = GameObject.CreatePrimitive(PrimitiveType.Cube);
            io.SetActive(false);
            io.transform.position = new Vector3(-20, 0, 0);
            var im = io.AddComponent<NPCInteractionManager>();
            im.CharacterName = "eden";
            im.target = body.transform;
            // The interaction cube is placed away at x = -20 and its bridge accepts no events, so
            // only the dialog drives the NPC.
            io.GetComponent<InteractionManagerBridge>().activeEvent = InteractiveObject.EVENT_ACCEPT.NONE;
            io.SetActive(true);
        });
        var animator = Find<Animator>("eden-body");
        Logic("@welcome");
        EngineHost.RunSeconds(1.5f);
        // Auto-advance is left on here. At 1.5 s the player's first line is still showing and eden
        // is not talking. By 3 s eden's line has started and TALK is set. By 6 s the dialog has
        // ended and eden looks at the camera.
        Assert.False(animator.GetBool("TALK"));
        EngineHost.RunSeconds(1.5f);
        Assert.True(animator.GetBool("TALK"));
        EngineHost.RunSeconds(3);
        Assert.False(DialogControl.hasDialog() || animator.GetBool("TALK"));
        Assert.Equal(Camera.main.transform.position, animator.lookAtPosition);
        Logic("transform.sendmesg eden-body sleep");
        EngineHost.Frame();
        Assert.False(GameObject.Find("eden-body").transform.Find("eyes").gameObject.activeSelf);
        // sleep hides the eyes and moves the left lid to (0, 0.013, 0.03). wakeup puts it back at
        // zero.
        Assert.Equal(new Vector3(0, 0.013f, 0.03f), GameObject.Find("lid-l").transform.localPosition);
        Logic("transform.sendmesg eden-body wakeup");
        EngineHost.Frame();
        Assert.Equal(Vector3.zero, GameObject.Find("lid-l").transform.localPosition);
    });

    [Fact]
    public void The_3d_menu_switches_its_options_on_a_stare_and_a_pane_takes_it_back() => Isolated.Run(() =>
    {
        Kit.Open(Scenes.GAMESELECTION);
        EngineHost.RegisterPrefab("MenuPanel", () => Panel("MenuPanel"));
        EngineHost.RegisterPrefab("MenuPane", () => Panel("MenuPane"));
        PrefControlledRenderer Poster()
        {
            // The key "posters" is what the saved setting PrefControlledBehaviour_posters is named
            // after.
            var p = new GameObject("poster").AddComponent<PrefControlledRenderer>();
            p.key = "posters";
            return p;
        }
        EngineHost.Run(() =>
        {
            GameParameter.GFX_VR.enable();
            var poster = Poster();
            WEMenuControl.stack(new WEMenuScreen(new WEMenuTitle("Options", ""), new WEMenuItem[] {
                new WEMenuSelectableItem("Music", "", GameParameter.SOUND_BGMUSIC),
                new WEMenuSelectableItem("Posters", "", () => poster.enable(!poster.isEnabled()), poster.isEnabled),
                new WEMenuPane("Back", "") }));
        });
        EngineHost.RunSeconds(0.5f);
        Assert.True(WEMenuControl.isActive() && GameObject.Find("poster").GetComponent<Renderer>().enabled);
        // Finds an item's panel through the text mesh showing its title.
        Transform Item(string title) => Object.FindObjectsOfType<TextMesh>().First(t => t.text == title).transform.parent;
        Assert.True(Item("Music").Find("Cube-active").GetComponent<Renderer>().enabled);
        // Staring at Music switches background music off, which also turns off that item's active
        // cube.
        Stare(Item("Music"), () => !GameParameter.SOUND_BGMUSIC.isEnabled());
        Assert.False(Find<AudioSource>("music").isPlaying || Item("Music").Find("Cube-active").GetComponent<Renderer>().enabled);
        Stare(Item("Posters"), () => !GameObject.Find("poster").GetComponent<Renderer>().enabled);
        Assert.Equal(BOOL3.NO, GameSettings.getProperty("PrefControlledBehaviour_posters"));
        // Staring at the Back pane closes the menu. Two frames later its panels are gone.
        Stare(Item("Back"), () => !WEMenuControl.isActive());
        EngineHost.Frames(2);
        Assert.DoesNotContain(Object.FindObjectsOfType<TextMesh>(), t => t.text == "Music");
        PrefControlledRenderer again = null;
        // A new poster with the same key reads the saved NO and starts with its renderer off.
        EngineHost.Run(() => again = Poster());
        EngineHost.Frame();
        Assert.False(again.GetComponent<Renderer>().enabled);
    });
}
