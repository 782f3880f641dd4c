/*
 * Tests that build scene objects at runtime in the headset-mode title scene, steer the gaze with
 * Kit.Type commands, and check materials, sounds, printed output, game state and the controller.
 * Each test runs inside Isolated.Run. Objects are made inside EngineHost.Run while inactive, given
 * a manager whose bridge is moved to the GAME_LOW layer, and only then activated and gazed at.
 * Assertions then find the objects again by name.
 */
using static Kit;
using System.Linq;
using UnityEngine;
using Xunit;

public class SceneObjectTests
{
    /// <summary>
    /// Lookup by name lets the assertions reach objects that were created inside EngineHost.Run.
    /// </summary>
    static GameObject N(string name) => UTILS.GlobalFind(name).gameObject;
    static string Text(string name) => N(name).GetComponent<TextMesh>().text;
    static InteractiveObject Io(string name) => N(name).GetComponent<InteractiveObject>();
    /// <summary>
    /// Renderer.materials returns instanced copies whose names carry a suffix, so the checks
    /// compare these names with StartsWith.
    /// </summary>
    static Material M(string n, Color c = default) => new Material(Shader.Find("Standard")) { name = n, color = c };
    /// <summary>A small cube behind the player, inactive until dressed.</summary>
    static GameObject Cube(string name, float x, float z = -2)
    {
        var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
        go.name = name;
        // The cube stays inactive so that components added to it get their fields set before Unity
        // runs their Awake/OnEnable on activation.
        go.SetActive(false);
        go.transform.position = new Vector3(x, 0.85f, z);
        go.transform.localScale = Vector3.one * 0.3f;
        return go;
    }
    /// <summary>The manager with its bridge in the selection's layer.</summary>
    static T Manager<T>(GameObject go) where T : InteractionManager
    {
        var m = go.AddComponent<T>();
        // The bridge is read from the manager's own object, and its layer is set while the object
        // is still inactive.
        m.GetComponent<InteractionManagerBridge>().vruiLayer = VRUI_LAYER.GAME_LOW;
        return m;
    }
    static void Headset()
    {
        Kit.Open(Scenes.TITLE);
        Kit.Type("click sbs", "wait 1");
    }

    /// <summary>
    /// Counts how many times Do was called, so tests can check that an action ran and how often.
    /// </summary>
    class Count : ScriptAction
    {
        public int n;
        public override void Do(object[] parameters) => n++;
    }

    [Fact]
    public void Buttons_light_and_sound_under_the_gaze_and_a_stare_runs_their_logic_or_action_shows_the_grant_and_turns_the_view() => Isolated.Run(() =>
    {
        Headset();
        Count act = null;
        EngineHost.Run(() =>
        {
            var btn = Cube("btn", -1);
            btn.AddComponent<CardboardAudioSource>();
            var b = Manager<IMButton>(btn);
            // The stare logic stores _pressed as 1 and then sends "grant"; the test later reads
            // _pressed back through GameState.retr.
            b.onstare = LogicFileReader.addEntry(new[] { new LogicItem("store _pressed 1"), new LogicItem("mesg grant") });
            (b.activeaterial, b.grantmaterial) = (M("lit"), M("green"));
            (b.sound, b.grantsound) = (Resources.Load<AudioClip>("blip"), Resources.Load<AudioClip>("granted"));
            btn.SetActive(true);

            var cmd = Cube("cmd", 0);
            // The "button" child has two materials, and Face() reads the colour of the second one.
            var face = new GameObject("button").AddComponent<MeshRenderer>();
            face.sharedMaterials = new[] { M("frame"), M("face") };
            face.transform.SetParent(cmd.transform, false);
            // The projector should be enabled only while the command object is gazed at.
            var lamp = new GameObject("lamp").AddComponent<Projector>();
            lamp.material = M("amber", new Color(1, 0.5f, 0));
            lamp.transform.SetParent(cmd.transform, false);
            cmd.AddComponent<CardboardAudioSource>();
            act = cmd.AddComponent<Count>();
            var c = Manager<IMbuttoncommand>(cmd);
            (c.granted, c.grantmat) = (true, M("ok", new Color(0, 1, 0)));
            (c.sound, c.grantsound) = (b.sound, b.grantsound);
            cmd.SetActive(true);

            var az = Cube("az", 1);
            // After a full stare, the player's azimuth is expected to rise by 90, checked to one
            // decimal place.
            Manager<AzAdjust>(az).offset = 90;
            az.SetActive(true);
        });
        var r = N("btn").GetComponent<Renderer>();
        // The name before any gaze, so the test can check that "restore" brings it back.
        string bare = r.materials[0].name;
        // Six frames of gaze are enough for the gaze sound to be printed once and the lit material
        // to be applied.
        Assert.Contains("btn plays once blip", Printed(() => Kit.Type("lookat btn", "frames 6")));
        Assert.StartsWith("lit", r.materials[0].name);
        // Waiting 2.5 seconds completes the stare: the grant sound plays, the logic runs, the
        // material turns green and the button is no longer ready.
        Assert.Contains("btn plays once granted", Printed(() => Kit.Type("wait 2.5")));
        Assert.Equal("1", GameState.retr("_pressed"));
        Assert.StartsWith("green", r.materials[0].name);
        Assert.False(Io("btn").isReady());
        Logic("transform.sendmesg btn restore");
        Assert.Equal(bare, r.materials[0].name);

        Color Face() => N("button").GetComponent<Renderer>().materials[1].color;
        var lit = N("lamp").GetComponent<Projector>();
        Assert.Contains("cmd plays once blip", Printed(() => Kit.Type("lookat cmd", "frames 6")));
        Assert.True(lit.enabled);
        Assert.Equal(new Color(1, 0.5f, 0), Face());
        Assert.Contains("cmd plays once granted", Printed(() => Kit.Type("wait 2.5")));
        Assert.Equal((1, new Color(0, 1, 0)), (act.n, Face()));
        // Looking down and away for 1.5 seconds switches the lamp off, greys the face to 0.3 and
        // makes the object ready again.
        Kit.Type("look 0 -50", "wait 1.5");
        Assert.False(lit.enabled);
        Assert.Equal(new Color(0.3f, 0.3f, 0.3f), Face());
        Assert.True(Io("cmd").isReady());

        Kit.Type("lookat az", "frames 6");
        float before = Controller.getPlayerAzimuth();
        Kit.Type("wait 2.5");
        Assert.Equal(before + 90, Controller.getPlayerAzimuth(), 1);
    });

    [Fact]
    public void A_generic_object_hints_only_the_actions_it_has_and_runs_them_and_a_switch_readies_its_target_only_in_sight() => Isolated.Run(() =>
    {
        Headset();
        Count left = null, stare = null;
        EngineHost.Run(() =>
        {
            var gen = Cube("gen", -1);
            (left, stare) = (gen.AddComponent<Count>(), gen.AddComponent<Count>());
            var g = Manager<IMGeneric>(gen);
            (g.lefthint, g.onstareleft, g.righthint, g.onstare) = ("$read", left, "Take", stare);
            gen.SetActive(true);
            var gate = Cube("gate", 1);
            Manager<IMScripted>(gate);
            gate.SetActive(true);
            var sign = Cube("sign", 1, -3);
            sign.AddComponent<IMSwitch>().target = gate.GetComponent<InteractiveObject>();
            sign.SetActive(true);
        });
        Kit.Type("lookat gen", "frames 6");
        Assert.Equal(("Read", ""), (Text("ICubeTextL"), Text("ICubeTextR")));
        // A left tilt runs onstareleft at once, while the stare action runs only after the
        // 2.5-second wait.
        Kit.Type("tilt left", "frames 3");
        Assert.Equal((1, 0), (left.n, stare.n));
        Kit.Type("wait 2.5");
        Assert.Equal((1, 1), (left.n, stare.n));

        Kit.Type("look 0 0", "frames 3");
        // The gate is ready only while it is gazed at, and looking back to 0 0 clears it again.
        Assert.False(Io("gate").isReady());
        Kit.Type("lookat gate", "frames 3");
        Assert.True(Io("gate").isReady());
        Kit.Type("look 0 0", "frames 3");
        Assert.False(Io("gate").isReady());
    });

    [Fact]
    public void Custom_and_void_objects_take_the_gaze_without_acting_and_a_void_default_never_walks() => Isolated.Run(() =>
    {
        Headset();
        EngineHost.Run(() =>
        {
            var statue = Cube("statue", -1);
            var c = statue.AddComponent<IOCustom>();
            (c._displayname, c.vruiLayer) = ("Statue", VRUI_LAYER.GAME_LOW);
            statue.SetActive(true);
            var pillar = Cube("pillar", 1);
            pillar.AddComponent<IOVoid>().vruiLayer = VRUI_LAYER.GAME_LOW;
            pillar.SetActive(true);
            var post = Cube("post", 2, -1);     // a bridge with no manager: named by its object, nothing to hint
            post.AddComponent<InteractionManagerBridge>().vruiLayer = VRUI_LAYER.GAME_LOW;
            post.SetActive(true);
        });
        // A bridge with no manager must survive a gaze and a tilt without printing an exception,
        // and it is identified by its object's name.
        Assert.DoesNotContain("Exception", Printed(() => Kit.Type("lookat post", "wait 0.6", "tilt right", "frames 6")));
        Assert.Equal("post", InteractiveObject.getCio().getIOId());
        Kit.Type("lookat statue", "frames 6");
        // The custom object becomes current and shows its _displayname in ICubeText.
        Assert.Equal(("statue", "Statue"), (InteractiveObject.getCio().name, Text("ICubeText")));
        Kit.Type("lookat pillar", "wait 0.6", "tilt right", "frames 6");
        Assert.Equal("pillar", InteractiveObject.getCio().name);
        // The void object takes the gaze, but tilting shows no cube and does not move the player.
        Assert.False(AugmentedPlayerManager.isCubeActive());
        Assert.True(Controller.isStill());

        EngineHost.Run(() =>
        {
            // Replaces the Controller with an inactive one that carries IODefaultVoid in the
            // GAME_MENU layer, and activates it only after all components are added.
            Object.Destroy(GameObject.Find("Controller"));
            var ctl = new GameObject("Controller");
            ctl.SetActive(false);
            ctl.AddComponent<AxisProcessor>();
            ctl.AddComponent<IODefaultVoid>().vruiLayer = VRUI_LAYER.GAME_MENU;
            ctl.AddComponent<Controller>();
            ctl.SetActive(true);
        });
        // Looking away to 180 leaves the default void as the current object, and a tilt there
        // still leaves the player still.
        Kit.Type("lookat statue", "frames 6", "look 180 0", "frames 6", "tilt right", "frames 6");
        Assert.IsType<IODefaultVoid>(InteractiveObject.getCio());
        Assert.True(Controller.isStill());
    });
}
