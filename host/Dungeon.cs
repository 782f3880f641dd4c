// The dungeon level (build index 4) and the prefabs the game instantiates by name.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The block templates, by floor (the level is 4 floors high); logic_dungeon.txt gives
    /// them their passages and neighbours.</summary>
    static readonly string[][] BLOCKS = {
        new[] { "start", "corridor-0", "room-0", "stairs-up-0" },
        new[] { "corridor-1", "room-1", "stairs-up-1", "stairs-down-1", "stairs-both-1" },
        new[] { "corridor-2", "room-2", "stairs-up-2", "stairs-down-2", "stairs-both-2" },
        new[] { "corridor-3", "room-3", "stairs-down-3" } };

    static void Dungeon()
    {
        PlayerRig();
        // the game carries player-span to the player's block: the rig rides on it
        var span = Go("player-span");
        Transform rig = GameObject.FindWithTag("Player").transform;
        while (rig.parent != null) rig = rig.parent;
        rig.SetParent(span.transform, false);
        var flashlight = Go("flashlight", Camera.main.transform);
        flashlight.AddComponent<Light>();
        flashlight.SetActive(false);
        var sun = Go("realtime-light", null, new Vector3(0, 10, 0));
        sun.tag = "realtime-light";
        sun.AddComponent<Light>();
        var surroundings = Go("level-surroundings").transform;
        Shape("ground", surroundings, new Vector3(0, -0.1f, 0), 50);
        Shape("mist", surroundings, new Vector3(0, 1, 0), 50).AddComponent<Weather>();
        Scripted("menu", span.transform, new Vector3(0, 0.2f, 0.6f), VRUI_LAYER.GAME_VERYHIGH); // at the feet: opens the game menu

        // the level: templates under blocks (hidden once the level is drawn), the drawn level under level
        var arch = Go("level-architect").AddComponent<TITSLevelArchitect>();
        arch.blocksroot = Go("blocks", arch.transform, new Vector3(0, -100, 0)).transform;
        arch.levelroot = Go("level", arch.transform).transform;
        arch.ambiances = new[] { new Color(0.8f, 0.75f, 0.7f), new Color(0.4f, 0.4f, 0.5f) };
        arch.Set("_lumBoostCurve", new AnimationCurve(new Keyframe(0, 0.5f), new Keyframe(1, 0)));
        foreach (string[] floor in BLOCKS)
        foreach (string n in floor)
        {
            var b = Go(n, arch.blocksroot).AddComponent<TITSBlock>();
            Shape("floor", b.transform, Vector3.zero).transform.localScale = new Vector3(5, 0.1f, 3);
            b.starter = n == "start";
            if (n.StartsWith("room")) b.projectorlight = Resources.Load<TITSProjector>("projectors/room-light");
            b.alternative_rooms = new List<TITSRoom>();
            foreach (string r in n.StartsWith("room") ? new[] { "hall", "cell" } : new[] { "passage" })
                b.alternative_rooms.Add(Resources.Load<TITSRoom>("rooms/" + r));
        }

        // the knobs: one per direction and passage kind, moved to the player's block by the game
        var knobs = Go("knobs").transform;
        var kroot = Go("knob-root", knobs).transform;
        Go("knob_msgroot", kroot);
        foreach (DIRECTION d in DIRECTIONExt.ALL)
            foreach (var nav in new[] { TITSBlock.BLOCK_NAV.OPEN, TITSBlock.BLOCK_NAV.DOOR })
            {
                Vector3 p = d.NSEWUDSwitch(new Vector3(-2, 1.4f, 0), new Vector3(2, 1.4f, 0), new Vector3(0, 1.4f, 1.3f),
                    new Vector3(0, 1.4f, -1.3f), new Vector3(0.8f, 2.6f, 0.8f), new Vector3(0.8f, 0.2f, 0.8f));
                var go = Box("knob-" + d.ToString().ToLower() + "-" + nav.ToString().ToLower(), kroot, p, 0.3f);
                Gazeable(go, VRUI_LAYER.GAME_HIGH, 4);
                var k = go.AddComponent<IMKnob>();
                k.direction = d;
                k.nav = nav;
                k.label = "$" + (nav == TITSBlock.BLOCK_NAV.DOOR ? "door" : "way") + "-" + d.ToString().ToLower();
                k.messageRootTranslastion = new Vector3(0, 0.3f, 0);
                go.SetActive(false);
            }

        // HUD of the game: notices, the game menu, the actions left beside a choice
        var cam = Camera.main.transform;
        var display = Go("item-display", cam, new Vector3(0, -0.25f, 1.2f)).AddComponent<TITSItemDisplay>().transform;
        var droot = Go("item-display-root", display);
        Go("icon", droot.transform).AddComponent<SpriteRenderer>();
        Label("text", droot.transform, "", new Vector3(0, -0.1f, 0));
        GameMenu();
        var info = Go("action-info").AddComponent<TITSActionInfo>();
        Go("action-info-root", info.transform);
        var on = GameObject.CreatePrimitive(PrimitiveType.Quad);
        on.name = "action-on";
        var off = GameObject.CreatePrimitive(PrimitiveType.Quad);
        off.name = "action-off";
        // the templates wait in an inactive holder, so their clones come out active
        var templates = Go("action-templates", info.transform);
        templates.SetActive(false);
        foreach (var s in new[] { on, off }) { s.transform.SetParent(templates.transform, false); s.transform.localScale = Vector3.one * 0.1f; }
        // the markers show while a choice panel holds the player in GAME_MED
        info.Set("spriteon", on).Set("spriteoff", off).Set("layer", VRUI_LAYER.GAME_MED);
    }

    /// <summary>The bridge of an object run by the game's code: its layer, its reach, and gaze in 3D mode too.</summary>
    static InteractionManagerBridge Gazeable(GameObject go, VRUI_LAYER layer, float distance)
    {
        var io = go.AddComponent<InteractionManagerBridge>();
        io.vruiLayer = layer;
        io.distance = distance;
        io.autohide = false;
        io.activeEvent = InteractiveObject.EVENT_ACCEPT.DIRECT_ONLY;
        FullMode(io);
        return io;
    }

    static void GameMenu()
    {
        var menu = Go("game-menu");
        menu.AddComponent<VRUIItem>();
        var m = menu.AddComponent<TITSGameMenu>();
        m.Set("mainColor", Color.white).Set("equippedColor", new Color(0.5f, 1, 0.5f)).Set("disabledColor", new Color(0.5f, 0.5f, 0.5f));
        var root = Go("game-menu-root", menu.transform).transform;
        Label("labels", root, "", new Vector3(-0.7f, 0.35f, 1.2f));
        Label("data", root, "", new Vector3(-0.45f, 0.35f, 1.2f));
        Label("datetime", root, "", new Vector3(0, 0.5f, 1.2f));
        Label("description-title", root, "", new Vector3(0.3f, 0.35f, 1.2f));
        Label("description-text", root, "", new Vector3(0.3f, 0.25f, 1.2f));
        for (int i = 0; i < TITSGame.MAX_ITEMS; i++)
        {
            var slot = Scripted("item" + i, root, new Vector3(-0.6f + 0.2f * i, 0, 1.2f), VRUI_LAYER.GAME_LOW, "$equip", "$drop");
            slot.transform.localScale = Vector3.one * 0.12f;
            slot.label = null; // the item's name, set by the menu
            slot.gameObject.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            Shape("recycle", slot.transform, new Vector3(0, -0.6f, 0), 0.3f);
        }
        int x = 0;
        foreach (string id in new[] { "search", "wait", "endturn", "close" })
            Scripted(id, root, new Vector3(-0.45f + 0.3f * x++, -0.3f, 1.2f), VRUI_LAYER.GAME_LOW).transform.localScale = Vector3.one * 0.12f;
    }

    static void RegisterPrefabs()
    {
        EngineHost.RegisterPrefab("prefabs/player-avatar", () =>
        {
            var a = Shape("player-avatar", null, Vector3.zero);
            a.AddComponent<AutoDamping>();
            return a;
        });
        for (int i = 0; i < 3; i++)
        {
            string n = "undead" + i;
            EngineHost.RegisterPrefab("prefabs/" + n, () =>
            {
                var u = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                u.name = n;
                Gazeable(u, VRUI_LAYER.GAME_HIGH, 16);
                return u;
            });
        }
    }
}
