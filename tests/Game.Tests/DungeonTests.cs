/*
 * Drives the dungeon scene through xUnit facts that boot the program, store a seed and a character
 * profile in GameState, open the scene and step engine frames. The facts then act in one of three
 * ways: scripted gaze input (Kit.Type), logic commands (Logic), or direct game calls run inside
 * EngineHost.Run through Do. Level starts a fresh dungeon, and Again rebuilds the level in place
 * with another profile. Clear removes the beasts so only the rule under test acts, while Go,
 * Beast, Stare, Kill and Die set up or read the game around the player. Outcomes are read from the
 * mission's GameState keys, the game log returned by TITSGame.last and on-screen TextMesh texts.
 */
using static Kit;
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class DungeonTests
{
    /// <summary>Starts the dungeon on a chosen level and character, as the selection leaves them.</summary>
    static void Level(int seed, string who = "brian")
    {
        // Boot comes first; the seed and profile are stored before the scene opens so the dungeon
        // is built from them.
        Program.Boot();
        Do(FGateway.FirebaseManager.connect);
        GameState.store("#seed", seed);
        GameState.store("#player-profile", who);
        Kit.Open(Scenes.DUNGEON);
        // Four frames let the opened scene finish building before any helper reads the level or
        // the player.
        EngineHost.Frames(4);
    }

    /// <summary>A new game on the level built again, with the character given.</summary>
    static void Again(int seed, string who = "brian")
    {
        // Only the profile goes through GameState here; the seed travels in the architect's
        // message, so the scene is not reopened.
        Do(() => GameState.store("#player-profile", who));
        // For seed 1 the command is "transform.sendmesg level-architect newlevel 1".
        Logic("transform.sendmesg level-architect newlevel " + seed);
        EngineHost.Frames(3);
    }

    /// <summary>
    /// Every direct game call in these tests passes through EngineHost.Run by way of this wrapper.
    /// </summary>
    static void Do(Action a) => EngineHost.Run(a);
    /// <summary>
    /// Looks the block up in the current level, so a dungeon must already be loaded.
    /// </summary>
    static TITSGameBlock At(int x, int y, int z) => LevelMap.getLevel().getTITSBlock(Position.from(x, y, z));
    static TITSGameBlock Here() => TITSPlayer.getBlock();
    /// <summary>
    /// Finds the named object and reads its TextMesh; an absent object or a missing TextMesh fails
    /// the fact.
    /// </summary>
    static string Text(string name) => UTILS.GlobalFind(name).GetComponent<TextMesh>().text;
    /// <summary>
    /// The object name is built from the lower-cased direction, so DIRECTION.EAST with "door" gives
    /// "knob-east-door", the same target the gaze script looks at.
    /// </summary>
    static IMKnob Knob(DIRECTION d, string nav) => UTILS.GlobalFind("knob-" + d.ToString().ToLower() + "-" + nav).GetComponent<IMKnob>();
    /// <summary>
    /// First throws when no item has the name, which fails the fact at that point.
    /// </summary>
    static TITSItem Item(string name) => TITSGame.allItems().First(i => i.name == name);
    /// <summary>
    /// Index of the first item with that name; the "%item&lt;index&gt;:..." menu commands and
    /// equipOrUse take this index.
    /// </summary>
    static int Index(string name) => TITSGame.allItems().IndexOf(Item(name));

#pragma warning disable CS0612
    static void Carry(Position p) => TITSPlayer.instance.span((byte)p.X(), (byte)p.Y(), (byte)p.Z(), false);
#pragma warning restore CS0612

    /// <summary>The player is carried to a block (no move counted) and the knobs follow.</summary>
    static void Go(Position p) => Do(() => { Carry(p); TITSPlayer.instance.onPlayerMoved(); });

    /// <summary>The beasts of the level are removed, for rules that need a quiet level.</summary>
    static void Clear() => Do(() => LevelMap.getLevel().parseGameBlocks(b => { foreach (var m in b.getMonsters().ToArray()) m.clean(); }));

    /// <summary>
    /// Spawns a beast from the asset "undead-profile" plus the profile number (0 by default, 2 for
    /// the lich below) on block b and adds it to that block.
    /// </summary>
    static TITSIMMonster Beast(TITSGameBlock b, int profile = 0)
    {
        // The beast is created inside the engine call, so it is captured here and returned once Do
        // has run.
        TITSIMMonster m = null;
        Do(() =>
        {
            m = TITSIMMonster.span(APIGateway.UnityLoadScriptableObject<TITSMonsterProfile>("undead-profile" + profile), b, "beast");
            b.monsterin(m);
        });
        return m;
    }

    /// <summary>A stare on a knob, beast or furniture: the labels of the choices its logic offers.</summary>
    static string[] Stare(InteractionManager im)
    {
        // Discarding the current choice menu first leaves the choice root holding only this
        // stare's options.
        Do(() => { AugmentedPlayerManager.discardMC(); im.onStared(); });
        Transform root = AugmentedPlayerManager.getXChoiceRoot();
        // Keeps the children that carry a TextMesh, in child order, so the array matches the
        // menu's order from top to bottom.
        return root.Cast<Transform>().Select(t => t.GetComponent<TextMesh>()).Where(t => t != null).Select(t => t.text).ToArray();
    }

    /// <summary>Attacks the beast with the first equipped weapon until it is down (or the tries run out).</summary>
    static void Kill(TITSIMMonster m, int tries = 12)
    {
        // The block is taken from the player's position, so the loop only ends early when the
        // beast is gone from the player's block.
        TITSGameBlock b = LevelMap.getLevel().getTITSBlock(TITSPlayer.getPosition());
        // The attack takes the weapon's equipped index as a string; with no weapon equipped,
        // FindIndex yields -1 and the string "-1" is passed.
        string w = "" + TITSGame.getEquippedItems().FindIndex(i => i.isWeapon());
        // At most the given number of attacks, each in its own engine call; with tries 1 a single
        // blow is struck.
        for (int i = 0; i < tries && b.getMonsters().Contains(m); i++)
            Do(() => m.attack(w));
    }

    static void Die() => Do(() =>
    {
        // One hit per life point read at the start: five points give five hits. A new turn then
        // follows, after which the facts read the mission result.
        for (int i = TITSGame.getRemainingLifePoints(); i > 0; i--) TITSGame.hitplayer();
        TITSGame.newturn();
    });

    /// <summary>
    /// Maps a scene object to the grid position of the block it sits under, so the player can be
    /// sent there.
    /// </summary>
    static Position Where(Component c)
    {
        Transform t = c.transform;
        while (t.GetComponent<TITSBlock>() == null) t = t.parent;
        Vector3 w = t.position;
        // The world axes map to grid axes with scale and sign: world (-10, 2.7, -6) gives grid (2,
        // 2, 1), since -(-10)/5 = 2, -(-6)/3 = 2 and 2.7/2.7 = 1.
        return Position.from(Mathf.RoundToInt(-w.x / 5), Mathf.RoundToInt(-w.z / 3), Mathf.RoundToInt(w.y / 2.7f));
    }

    [Fact]
    public void A_game_is_played_from_the_knobs_to_its_end_and_back_to_the_selection() => Isolated.Run(() =>
    {
        // The same start-up as Level but without the online connect, with every step after it
        // driven by gaze script commands.
        Program.Boot();
        GameState.store("#seed", 1);
        GameState.store("#player-profile", "brian");
        Kit.Open(Scenes.DUNGEON);
        Kit.Type("wait 1");
        Assert.Equal("EXPLORE", TITSGame.getMission().getCode());
        Assert.Equal(Position.from(1, 3, 0), TITSPlayer.getPosition());
        // Seed 1 builds an 80-block level starting at (1, 3, 0), the start the other seed-1 facts
        // rely on.
        Assert.Equal(80, LevelMap.getLevel().getBlockCount());

        // Looking at the knob and triggering it opens its choice menu; the half-second waits let
        // the menu appear.
        Kit.Type("lookat knob-east-door", "wait 0.5", "trigger", "wait 0.5");
        Assert.Equal("Open the door", Text("choice-root-0"));
        Assert.Equal("Listen at the door", Text("choice-root-1"));
        // The second choice (index 1) is the listen action.
        Kit.Type("click choice-root-bg-1", "wait 1");
        Assert.Contains("Player listens to door", TITSGame.last(1));
        Kit.Type("lookat knob-east-door", "wait 0.5", "trigger", "wait 0.5");
        // Collects the names of the active action markers in child order; the listen has spent one
        // action, so three are on and one is off.
        var markers = UTILS.GlobalFind("action-info-root").Cast<Transform>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.name).ToArray();
        Assert.Equal(new[] { "action-on(Clone)", "action-on(Clone)", "action-on(Clone)", "action-off(Clone)" }, markers);
        // The info panel is kept at a fiftieth of the choice root's scale.
        Assert.Equal(AugmentedPlayerManager.getXChoiceRoot().localScale / 50, UTILS.GlobalFind("action-info").localScale);
        // Opening the east door moves the player one block, from y 3 to y 2.
        Kit.Type("click choice-root-bg-0", "wait 1");
        Assert.Equal(Position.from(1, 2, 0), TITSPlayer.getPosition());
        Kit.Type("lookat knob-east-door", "wait 0.5", "trigger", "wait 0.5");
        Assert.Equal("Pick the lock", Text("choice-root-0"));
        // Picks the next lock, then stares again and opens the door, which reaches (1, 1, 0) on
        // turn 2.
        Kit.Type("click choice-root-bg-0", "wait 1", "lookat knob-east-door", "wait 0.5", "trigger", "wait 0.5", "click choice-root-bg-0", "wait 1");
        Assert.Equal(Position.from(1, 1, 0), TITSPlayer.getPosition());
        Assert.Equal(2, TITSGame.getTurn());

        // turns go by from the game menu until the beasts have the player
        for (int i = 0; i < 20; i++)
        {
            // Each pass opens the menu, ends the turn, and closes the menu unless the mission has
            // ended.
            Kit.Type("lookat menu", "wait 0.5", "trigger", "wait 1", "lookat endturn", "wait 0.5", "trigger", "wait 1");
            if (GameState.exists("mission:result")) break;
            Kit.Type("lookat close", "wait 0.5", "trigger", "wait 1");
        }
        // The mission result is stored as false, a defeat.
        Assert.False(GameState.retrb("mission:result"));
        Kit.Type("look 0 40", "wait 3");
        // After the player dies in the beasts' turns, the defeat message shows the score and the
        // two moves made.
        Assert.Equal("Defeat - Explore - Score 155 - Moves 2", Text("message-text"));
        Kit.Type("lookat message-close", "wait 3");
        // Closing the message returns to the character selection scene.
        Assert.Equal("gameselection", APIGateway.UnityLevelName());
    });

    [Fact]
    public void Open_panels_take_the_world_out_of_the_ui_layer_and_a_closed_menu_gives_its_panel_back() => Isolated.Run(() =>
    {
        // The dungeon view starts in the viewport layer.
        Level(1);
        Assert.True(Controller.isInLayer(VRUI_LAYER.VIEWPORT_ANY));
        Logic("inventory showlist");
        EngineHost.Frames(2);
        // An open inventory list takes the world out of the viewport layer.
        Assert.False(Controller.isInLayer(VRUI_LAYER.VIEWPORT_ANY));
        // A choice menu on the first inventory slot also leaves the game-low layer.
        Do(() => AugmentedPlayerManager.instanciateMC(UTILS.GlobalFind("slot0").GetComponent<InteractiveObject>(), null, true, true, true));
        EngineHost.Frames(2);
        Assert.False(Controller.isInLayer(VRUI_LAYER.GAME_LOW));
        Do(AugmentedPlayerManager.discardMC);
        EngineHost.Frames(2);
        // Discarding the menu gives the game-low layer back while the list is still open.
        Assert.True(Controller.isInLayer(VRUI_LAYER.GAME_LOW));
        Logic("inventory hidelist");
        // A full second lets the list finish hiding before the viewport layer is checked.
        EngineHost.RunSeconds(1);
        Assert.True(Controller.isInLayer(VRUI_LAYER.VIEWPORT_ANY));
    });

    [Fact]
    public void A_lock_stops_the_way_from_either_side_and_a_listener_hears_the_beasts_behind_it() => Isolated.Run(() =>
    {
        Level(1);
        Clear();
        TITSGameBlock start = Here(), room = At(1, 2, 0), far = At(1, 1, 0);
        Go(room.getPosition());

        // the door ahead is locked on both sides: opening this side leaves the neighbour's own lock
        Assert.True(room.isLocked(far));
        // Unlocking only this block's east side still leaves the neighbour's own lock, so plain
        // navigation stays blocked.
        Do(() => room.unlock(DIRECTION.EAST));
        Assert.False(room.canNavigateTo(DIRECTION.EAST, true, true));
        // With the extra fourth flag set, navigation ignores the remaining lock.
        Assert.True(room.canNavigateTo(DIRECTION.EAST, true, true, true));
        // a locked door on the far side of a block does not stop the way through its open one
        Assert.True(At(3, 0, 0).canNavigateTo(DIRECTION.WEST, true, true));
        // along an axis every step's edge counts, not only the first one
        Assert.True(start.isAxisNavigable(room.getPosition(), true));
        // Without the extra flag the single step from the start to the room is refused, so each
        // step's edge is checked along the axis.
        Assert.False(start.isAxisNavigable(room.getPosition()));
        Assert.False(start.isAxisNavigable(far.getPosition(), true));

        // A beast in the block behind the locked door gives the listener something to hear.
        Beast(far);
        Do(() => Knob(DIRECTION.EAST, "door").listentodoor());
        Kit.Type("wait 2");
        Assert.Equal("You hear beasts behind the door", Text("message-text"));
        // Two waits spend the turn's actions, after which listening is the only choice the door
        // still offers.
        Do(() => { TITSGame.wait1(); TITSGame.wait1(); });
        Assert.Equal(new[] { "Listen at the door" }, Stare(Knob(DIRECTION.EAST, "door")));
    });

    [Fact]
    public void A_smashing_weapon_breaks_a_lock_and_a_thief_picks_one_for_one_action() => Isolated.Run(() =>
    {
        Level(1, "uruk");
        Clear();
        Go(Position.from(1, 2, 0));
        // This profile can smash, so the door offers a third choice, "Break the lock", between
        // picking and listening.
        Assert.True(TITSGame.isAbleToSmash());
        Assert.Equal(new[] { "Pick the lock", "Break the lock", "Listen at the door" }, Stare(Knob(DIRECTION.EAST, "door")));
        Do(() => Knob(DIRECTION.EAST, "door").breaklock());
        // Breaking the lock is logged, and the disturbance it makes is logged as well.
        Assert.Contains("breaks lock", TITSGame.last(3));
        Assert.Contains("player disturbs area (10)", TITSGame.last(3));
        Assert.False(Here().isLocked(At(1, 1, 0)));

        // The same level is rebuilt with a thief profile for the picking rule.
        Again(1, "sarah");
        Clear();
        Go(Position.from(1, 2, 0));
        // Four waits leave a single action, so a successful pick proves that picking costs only
        // one.
        Do(() => { TITSGame.wait1(); TITSGame.wait1(); TITSGame.wait1(); TITSGame.wait1(); });
        Assert.Equal(1, TITSGame.getRemainingActions());
        Assert.True(TITSGame.isAbleToPick());
        Do(() => Knob(DIRECTION.EAST, "door").pick());
        Assert.Contains("quickly picks lock (THIEF)", TITSGame.last(4));
        Assert.False(Here().isLocked(At(1, 1, 0)));
    });

    [Fact]
    public void Furniture_is_searched_and_found_items_are_used_equipped_and_dropped_from_the_menu() => Isolated.Run(() =>
    {
        Level(1);
        Clear();
        // a chest out of sight; the player walks into its room, out to the next block and back in, as moves do
        IMFurniture chest = Resources.FindObjectsOfTypeAll<IMFurniture>().First(f => f.gameObject.scene.IsValid() && !f.transform.parent.parent.gameObject.activeSelf);
        // The chest's room is found from its position in the scene, since its block is not active
        // yet.
        Position room = Where(chest);
        // Enters the room, steps to the block with y one higher and comes back, with an occlusion
        // pass after each step, as real moves would bring.
        foreach (Position p in new[] { room, Position.from(room.X(), room.Y() + 1, room.Z()), room })
        {
            Go(p);
            Logic("occlusion-pass");
        }
        // Clicking the chest shows its only choice, "Search".
        Kit.Type("lookat " + chest.name, "click " + chest.name, "wait 0.5");
        Assert.Equal("Search", Text("choice-root-0"));
        // A potion is put in the chest so that a search has something to find.
        Do(() => chest.getItemBag().add(Resources.Load<TITSItem>("items/Potion")));
        // Searches until the last log line reads "Found nothing", at most eight times, so the
        // added potion is surely taken.
        for (int i = 0; i < 8 && !TITSGame.last(1).Contains(">Found nothing<"); i++)
            Do(() => chest.search());
        Assert.Contains(TITSGame.allItems(), i => i.name == "Potion");
        Assert.Contains("Found Potion", TITSGame.last(30));
        // With a beast on the player's block, the chest offers nothing to search.
        Beast(Here());
        Assert.Equal(new[] { "Nothing to search now" }, Stare(chest));
        Clear();

        Do(() => TITSGame.newturn());
        // At full life the potion cannot be used.
        Assert.False(TITSGame.canUse(Item("Potion")));
        Do(() => { TITSGame.hitplayer(); TITSGame.newturn(); });
        // One hit takes life from 5 down to 4.
        Assert.Equal(4, TITSGame.getRemainingLifePoints());
        int potions = TITSGame.allItems().Count(i => i.name == "Potion");
        Logic("%menu");
        // Using the potion through the menu's primary action restores the point, spends one potion
        // and uses one of the turn's actions.
        Logic("%item" + Index("Potion") + ":primary");
        Assert.Equal(5, TITSGame.getRemainingLifePoints());
        Assert.Equal(potions - 1, TITSGame.allItems().Count(i => i.name == "Potion"));
        Assert.Equal(3, TITSGame.getRemainingActions());

        // The flashlight object follows whether the lamp is equipped, so it is checked against
        // that state before the lamp is toggled.
        bool lit = TITSGame.isEquipped(Item("Lamp"));
        Assert.Equal(lit, UTILS.GlobalFind("flashlight").gameObject.activeSelf);
        if (!lit) Logic("%item" + Index("Lamp") + ":primary");
        Assert.True(UTILS.GlobalFind("flashlight").gameObject.activeSelf);
        // With the lamp equipped no axe can be equipped as well.
        Assert.False(TITSGame.canEquip(Resources.Load<TITSItem>("items/Axe")));
        // The secondary action on an equipped lamp leaves it equipped; primary then unequips it
        // and turns the flashlight off.
        Logic("%item" + Index("Lamp") + ":secondary");
        Assert.True(TITSGame.isEquipped(Item("Lamp")));
        Logic("%item" + Index("Lamp") + ":primary");
        Assert.False(UTILS.GlobalFind("flashlight").gameObject.activeSelf);
        // Secondary on the unequipped lamp drops it, so the lamp can be equipped again once it is
        // found.
        Logic("%item" + Index("Lamp") + ":secondary");
        Assert.DoesNotContain(TITSGame.allItems(), i => i.name == "Lamp");
        Assert.True(TITSGame.canEquip(Resources.Load<TITSItem>("items/Lamp")));
        Do(() => TITSGame.newturn());
        // The dropped lamp is found again by searching the block, and its name shows in the item
        // text.
        Logic("%search");
        Assert.Contains("Found Lamp", TITSGame.last(2));
        Assert.Equal("Lamp", Text("text"));
    });

    [Fact]
    public void Beasts_play_their_turn_come_hit_and_are_stunned_or_killed_by_the_weapons_that_reach_them() => Isolated.Run(() =>
    {
        Level(1);
        Clear();
        // The beast is placed one block east of the start at (1, 3, 0).
        TITSIMMonster ghoul = Beast(At(2, 3, 0));
        Do(() => TITSGame.newturn());
        // After one turn the beast has moved onto the player's block, and the door then reports
        // the way as blocked.
        Assert.Contains(ghoul, Here().getMonsters());
        Assert.Equal(new[] { "Beasts block the way" }, Stare(Knob(DIRECTION.EAST, "door")));
        Do(() => TITSGame.newturn());
        // The next turn the beast hits, taking life from 5 to 4.
        Assert.Contains("Player was hit", TITSGame.last(12));
        Assert.Equal(4, TITSGame.getRemainingLifePoints());
        // Two equipOrUse calls on the katana leave it as the second equipped item, index 1.
        Do(() => { TITSGame.equipOrUse(Index("Katana")); TITSGame.equipOrUse(Index("Katana")); });
        Assert.Equal("Katana", TITSGame.getEquippedItems()[1].name);
        Assert.Equal(new[] { "Attack" }, Stare(ghoul));
        Kit.Type("lookat beast", "wait 0.5", "trigger", "wait 0.5", "click choice-root-bg-0");
        // Choosing "Attack" by gaze logs the katana aimed at the player's block.
        Assert.Contains("Katana aimed at [1,3,0]", TITSGame.last(5));
        Kill(ghoul);
        Assert.Empty(Here().getMonsters());
        Assert.Equal(1, TITSGame.getTotalKills());
        // The single kill counts once and brings a bonus of 5.
        Assert.Equal(5, TITSGame.getKillBonus());

        TITSIMMonster lich = Beast(Here(), 2);
        Do(() => TITSGame.newturn());
        int life = TITSGame.getRemainingLifePoints();
        // A damage of 2 does not bring the profile-2 beast down; its hits then come on the second
        // turn after, not the first.
        Assert.False(lich.dmg(2));
        Do(() => TITSGame.newturn());
        Assert.Equal(life, TITSGame.getRemainingLifePoints());
        Do(() => TITSGame.newturn());
        Assert.Equal(life - 1, TITSGame.getRemainingLifePoints());

        Again(1, "sarah");
        Clear();
        TITSIMMonster far = Beast(At(3, 3, 0));
        // A beast two blocks east can still be attacked with this profile's first item as it is,
        // but not once that item's primary action has been used on it.
        Assert.Equal(new[] { "Attack" }, Stare(far));
        Logic("%item0:primary");
        Assert.Equal(new[] { "No weapon reaches it" }, Stare(far));
    });

    [Fact]
    public void A_vampire_steals_a_life_point_with_a_katana_kill() => Isolated.Run(() =>
    {
        Level(1, "uruk");
        Clear();
        // The axe and katana are equipped, and three hits take life from 7 down to 4, leaving room
        // for a stolen point.
        Do(() => { TITSGame.equipOrUse(Index("Axe")); TITSGame.equipOrUse(Index("Katana")); });
        Do(() => { TITSGame.hitplayer(); TITSGame.hitplayer(); TITSGame.hitplayer(); TITSGame.newturn(); });
        Assert.Equal(4, TITSGame.getRemainingLifePoints());
        bool stolen = false;
        for (int i = 0; i < 8 && !stolen; i++)
        {
            // A fresh turn is started when fewer than two actions remain, so the single blow and
            // the finishing attacks both have actions.
            if (TITSGame.getRemainingActions() < 2) Do(() => TITSGame.newturn());
            TITSIMMonster m = Beast(Here());
            int life = TITSGame.getRemainingLifePoints();
            // A single blow: life must rise by exactly one when the log reports a stolen point,
            // and must stay the same otherwise.
            Kill(m, 1);
            stolen = TITSGame.last(4).Contains("vampire: 1 LP stolen");
            Assert.Equal(stolen ? life + 1 : life, TITSGame.getRemainingLifePoints());
            // Finishes the beast before the next try.
            Kill(m);
        }
        Assert.True(stolen);
    });

    [Fact]
    public void Seek_is_won_by_finding_the_idol_and_lost_by_dying_with_its_score() => Isolated.Run(() =>
    {
        Level(3);
        Clear();
        TITSMission seek = TITSGame.getMission();
        Assert.Equal("SEEK", seek.getCode());
        Assert.Equal("Idol", seek.getObjective().name);
        // The player is carried straight to the idol's block and searches there, at most six
        // times, until the mission ends.
        Go(seek.getObjectivePosition());
        for (int i = 0; i < 6 && !GameState.exists("mission:result"); i++)
            Do(() => Here().search());
        Assert.True(GameState.retrb("mission:result"));
        Assert.Contains(TITSGame.allItems(), i => i.name == "Idol");
        // The score drops 5 per turn from 1605: on turn 3 it is 1605 - 15 = 1590.
        Assert.Equal(1605 - 5 * TITSGame.getTurn(), GameState.retrn("mission:score"));
        Assert.Equal("$seek", GameState.retr("mission:type"));

        Again(3);
        Assert.Equal("SEEK", TITSGame.getMission().getCode());
        // The rebuilt level starts without the idol, which is then lost by dying.
        Assert.DoesNotContain(TITSGame.allItems(), i => i.name == "Idol");
        Die();
        Assert.False(GameState.retrb("mission:result"));
        // The score on death is 105 - 5 per turn + 10 * 25: on turn 2 that is 105 - 10 + 250 =
        // 345.
        Assert.Equal(105 - 5 * TITSGame.getTurn() + 10 * 25, GameState.retrn("mission:score"));
    });

    [Fact]
    public void Explore_counts_each_move_starts_afresh_each_game_and_is_won_by_visiting_or_lost() => Isolated.Run(() =>
    {
        Level(1);
        Clear();
        TITSMission explore = TITSGame.getMission();
        Assert.Equal("EXPLORE", explore.getCode());
        // Two moves count two visited blocks, the start and one more, because going back south
        // lands on the start again.
        Do(() => { TITSPlayer.instance.movenorth(); TITSPlayer.instance.movesouth(); });
        Assert.Equal(2, TITSGame.getTotalMoves());
        Assert.Equal("2/52 blocks visited", explore.getStatus());
        // Each visited block is worth 55 and each move costs 5: 2 * 55 - 2 * 5 = 100.
        Assert.Equal(2 * 55 - 2 * 5, explore.getScoreInGame());

        Again(1);
        // A rebuilt level gets a new mission object, whose visits and moves begin again.
        Assert.NotSame(explore, TITSGame.getMission());
        Assert.Equal("1/52 blocks visited", TITSGame.getMission().getStatus());
        Assert.Equal(0, TITSGame.getTotalMoves());
        Clear();
        Do(() => TITSPlayer.instance.movenorth());
        // Carries the player through every block, counting an action in each, until the mission
        // reports a result; carrying adds no moves.
        Do(() => LevelMap.getLevel().parseGameBlocks(b =>
        {
            if (GameState.exists("mission:result")) return;
            Carry(b.getPosition());
            TITSGame.actionperformed();
        }));
        Assert.True(GameState.retrb("mission:result"));
        // All 52 blocks at 55, one move at 5 and a bonus of 1500 give 2860 - 5 + 1500 = 4355.
        Assert.Equal(52 * 55 - 5 + 1500, GameState.retrn("mission:score"));
        Assert.Equal(1, GameState.retrn("mission:moves"));

        Again(1);
        Clear();
        Do(() => TITSPlayer.instance.movenorth());
        Die();
        Assert.False(GameState.retrb("mission:result"));
        // One move then death: two visited blocks at 55, minus 5, gives 105.
        Assert.Equal(2 * 55 - 5, GameState.retrn("mission:score"));
    });

    [Fact]
    public void Kill_em_all_is_won_when_no_beast_is_left_and_lost_by_dying() => Isolated.Run(() =>
    {
        Level(2);
        Assert.Equal("KILL'EM ALL", TITSGame.getMission().getCode());
        // At most 60 passes; each finds the first block holding a beast and strikes it once, or
        // waits a turn when none is found.
        for (int i = 0; i < 60 && !GameState.exists("mission:result"); i++)
        {
            TITSGameBlock b = null;
            LevelMap.getLevel().parseGameBlocks(x => { if (b == null && x.hasMonsters()) b = x; });
            if (b == null) { Do(() => TITSGame.wait1()); continue; }
            Go(b.getPosition());
            Kill(b.getMonsters()[0], 1);
        }
        Assert.True(GameState.retrb("mission:result"));
        Assert.Equal(0, TITSIMMonster.getCount());
        int kills = TITSGame.getTotalKills(), combos = TITSGame.getTotalCombos();
        Assert.True(kills > 5);
        // Kills and combos score 25 each, plus 1500 and the kill bonus: 6 kills, 1 combo and a
        // bonus of 5 give 150 + 25 + 1500 + 5 = 1680.
        Assert.Equal(25 * kills + 25 * combos + 1500 + TITSGame.getKillBonus(), GameState.retrn("mission:score"));

        Again(2);
        Die();
        Assert.False(GameState.retrb("mission:result"));
        // A death in this mission scores nothing.
        Assert.Equal(0, GameState.retrn("mission:score"));
    });

    [Fact]
    public void The_architect_launches_an_unscored_level_when_the_online_existence_check_fails() => Isolated.Run(() =>
    {
        // The online data is kept as files under the directory named by GAME_DATA_DIR, and the
        // remote config turns remote mode on.
        string firebase = System.IO.Path.Combine(Environment.GetEnvironmentVariable("GAME_DATA_DIR"), "firebase");
        System.IO.Directory.CreateDirectory(firebase);
        System.IO.File.WriteAllText(System.IO.Path.Combine(firebase, "remote-config.json"), "{\"_is_remote\": true}");
        Program.Boot();
        Do(FGateway.FirebaseManager.connect);
        EngineHost.Frames(3);
        Do(() => FGateway.FirebaseManager.createUser("dan@example.com", "secret1", "dan", () => { }));
        EngineHost.Frames(3);
        // The created account is online and signed in before the level loads.
        Assert.True(FGateway.FirebaseManager.isOnlineAndAuthentified());
        // A database file that does not parse makes the existence check fail while the scene
        // loads.
        System.IO.File.WriteAllText(System.IO.Path.Combine(firebase, "database.json"), "{ corrupt");
        GameState.store("#seed", 1);
        GameState.store("#player-profile", "brian");
        // The scene is loaded directly rather than through Kit.Open, keeping the signed-in
        // session.
        EngineHost.Run(() => UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.DUNGEON));
        EngineHost.Frames(4);
        Assert.Equal("EXPLORE", TITSGame.getMission().getCode());
        Assert.Equal(Position.from(1, 3, 0), TITSPlayer.getPosition());
        // the database is back, holding this level's checksum, and still the game scores nothing
        System.IO.File.WriteAllText(System.IO.Path.Combine(firebase, "database.json"), "{\"checksums\": {\"1\": {\"checksum\": \"" + LevelMap.getLevel().getChecksum() + "\"}}}");
        Die();
        EngineHost.Frames(3);
        // Even with the checksum present later, the game started unscored stays unscored and
        // writes no "scores" entry.
        Assert.False(GameState.retrb("mission:validscore"));
        Assert.DoesNotContain("scores", System.IO.File.ReadAllText(System.IO.Path.Combine(firebase, "database.json")));
    });

    [Fact]
    public void Each_level_map_counts_its_own_blocks_with_and_without_decor() => Isolated.Run(() => Do(() =>
    {
        // Makes an empty, prepared block with the given decor flag.
        TITSBlock Block(bool decor)
        {
            var b = new GameObject("b").AddComponent<TITSBlock>();
            b.clear();
            b.prepare();
            b.decor = decor;
            return b;
        }
        var one = new LevelMap(1, 1, 1);
        one.setBlock(Block(false), 0, 0, 0);
        var two = new LevelMap(3, 1, 1);
        two.setBlock(Block(false), 0, 0, 0);
        two.setBlock(Block(true), 1, 0, 0);
        // An empty slot is not counted, so map two holds two blocks and one of them is not decor.
        two.setBlock(null, 2, 0, 0);
        Assert.Equal(1, one.getBlockCount());
        Assert.Equal(2, two.getBlockCount());
        Assert.Equal(1, two.getBlockCountNoDecor());
        Assert.Equal(1, one.getBlockCountNoDecor());
    }));

    [Fact]
    public void A_game_starts_with_the_default_character_when_its_profile_is_missing() => Isolated.Run(() =>
    {
        Level(1, "nobody");
        Assert.Equal("Nobody", TITSGame.getPlayerProfile().getName());
        Assert.Equal("EXPLORE", TITSGame.getMission().getCode());
        Assert.True(Knob(DIRECTION.EAST, "door").gameObject.activeSelf);
    });

    [Fact]
    public void A_block_free_on_a_side_with_no_peers_listed_is_prepared() => Isolated.Run(() => Do(() =>
    {
        var b = new GameObject("b").AddComponent<TITSBlock>();
        b.n_constraint = TITSBlock.BLOCK_CONSTRAINT.ANY;
        b.prepare();
        // A free north side with no peers listed is copied to the south side when the block is
        // prepared.
        Assert.Equal(TITSBlock.BLOCK_CONSTRAINT.ANY, b.s_constraint);
    }));

    [Fact]
    public void Distances_on_a_level_map_count_the_steps_and_leave_blocks_out_of_reach_at_the_maximum() => Isolated.Run(() => Do(() =>
    {
        // two pairs of joined blocks along x, a wall between the pairs
        var map = new LevelMap(4, 1, 1);
        for (byte x = 0; x < 4; x++)
        {
            var b = new GameObject("b").AddComponent<TITSBlock>();
            b.clear();
            // Even x opens north and odd x opens south, joining blocks 0 and 1, and blocks 2 and
            // 3.
            if (x % 2 == 0) b.north = TITSBlock.BLOCK_NAV.OPEN; else b.south = TITSBlock.BLOCK_NAV.OPEN;
            b.prepare();
            map.setBlock(b, x, 0, 0);
        }
        Assert.Equal(1, map.realDistance(Position.from(0, 0, 0), Position.from(1, 0, 0)));
        // A block out of reach gets int.MaxValue rather than a step count.
        Assert.Equal(int.MaxValue, map.realDistance(Position.from(0, 0, 0), Position.from(2, 0, 0)));
        Assert.Equal(int.MaxValue, map.realDistance(Position.from(0, 0, 0), Position.from(3, 0, 0)));
    }));
}
