/*
 * Shows or hides one directional knob for moving, opening or probing toward the tile next to the
 * player, and runs its actions. computevisibilityAll moves the shared "knobs" object to the player
 * and re-evaluates every knob. computevisibility reads the navigation codes on both sides of the
 * boundary between the player's tile and the next tile, and calls setReady(true) only when the
 * knob's own nav kind fits that boundary. It also sets islocked, which onStared publishes to
 * GameState with other flags before it fires a logic item. pick and breaklock recompute visibility
 * after they act, and move sets the knob not ready before stepping.
 */
using UnityEngine;

public class IMKnob : InteractionManager {
    public DIRECTION direction;
    public TITSBlock.BLOCK_NAV nav;

    public Vector3 messageRootTranslastion;
    public Vector3 messageRootRotation;
    Renderer _renderer;

    Transform msgroot;
    bool islocked = false;
    /// <summary>
    /// The knob's own mesh is hidden from the start, and msgroot must be a sibling named
    /// "knob_msgroot", because onStared repositions it without a null check.
    /// </summary>
    void Awake() {
        _renderer = GetComponent<Renderer>();
        _renderer.enabled = false;
        msgroot = transform.parent.FindChild("knob_msgroot");
    }

    public static void computevisibilityAll() {
        var t = GameObject.Find("knobs");
        t.transform.position = TITSPlayer.getPosition().toWorld();
        t = t.transform.FindChild("knob-root").gameObject;
        // The true argument includes inactive knobs, so knobs not yet activated still get their
        // first activation pass here.
        foreach (var k in t.GetComponentsInChildren<IMKnob>(true)) {
            k.computevisibility();
        }
    }

    public void computevisibility() {
        //we have to delay the activation of children for the sake of
        // the aggregation of LevelMaps
        // meaning the initialization
        // so at the first pass, we activate all and the next pass
        // we will actively control the visibility
        if (gameObject.activeSelf == false) {
            // First call on an inactive knob only activates it and reschedules itself for the next
            // frame, and that second call finds activeSelf true and does the real check.
            gameObject.SetActive(true);
            SceneUtils.instance.nextFrame(computevisibility);
            return;
        }

        TITSBlock.BLOCK_NAV nav1 = TITSBlock.BLOCK_NAV.UNKNOWN;
        TITSBlock.BLOCK_NAV nav2 = TITSBlock.BLOCK_NAV.UNKNOWN;
        TITSGameBlock tb1;
        TITSGameBlock tb2;
        Position tileplayer = TITSPlayer.instance.position();
        Position tilenext = tileplayer + direction;
        // Cleared on every pass so a lock found on an earlier tile never reaches onStared.
        islocked = false;

        tb1 = LevelMap.getLevel().getTITSBlock(TITSPlayer.instance.position());
        // The boundary is checked from both sides, first the player's block toward direction and
        // then the neighbour toward the reverse direction, so OPEN on the player's side with
        // NOT_NAVIGABLE beyond still hides the knob.
        nav1 = tb1.getNav(direction);

        //IF THERE IS NOTHING THERE, NO VISIBILITY
        if (nav1 == TITSBlock.BLOCK_NAV.NOT_NAVIGABLE) {
            manager.setReady(false);
            return;
        }
        if (nav1 == TITSBlock.BLOCK_NAV.UNOCCLUDED_WALL) {
            manager.setReady(false);
            return;
        }

        //IF THERE IS NOTHING THERE, NO VISIBILITY
        if (LevelMap.getLevel().isInBounds(tilenext) == false) {
            manager.setReady(false);
            return;
        }
        tb2 = LevelMap.getLevel().getTITSBlock(tilenext);
        nav2 = tb2.getNav(direction.reverse());
        if (nav2 == TITSBlock.BLOCK_NAV.NOT_NAVIGABLE) {
            manager.setReady(false);
            return;
        }
        if (nav2 == TITSBlock.BLOCK_NAV.UNOCCLUDED_WALL) {
            manager.setReady(false);
            return;
        }

        //CHECK FOR LOCK ON DOORS;
        if (nav2 == TITSBlock.BLOCK_NAV.DOOR || nav1 == TITSBlock.BLOCK_NAV.DOOR) {
            islocked = tb1.isLocked(tb2);
            manager.setReady(nav == TITSBlock.BLOCK_NAV.DOOR);
            return;
        }

        // Otherwise only OPEN knobs are shown, so a DOOR knob stays hidden on a plain passage.
        manager.setReady(nav == TITSBlock.BLOCK_NAV.OPEN);
    }

    public override void onStared() {
        var troom = TITSPlayer.getBlock().getRoom();
        // A room icon override for this direction takes precedence over the knob's own position
        // plus its configured offset and rotation.
        if (troom!=null&& troom.iconOverrideExists(direction)) {
            msgroot.localPosition = troom.getPosition(direction);
            msgroot.localEulerAngles = troom.getRotation(direction);
        } else {
            msgroot.localPosition = transform.localPosition + messageRootTranslastion;
            msgroot.localEulerAngles = messageRootRotation;
        }

        GameState.store("__way", nav.ToString());
        GameState.store("__direction", direction.ToString());
        GameState.store("__locked", islocked);
        GameState.store("__canpick", TITSGame.isAbleToPick());
        GameState.store("__cansmash", TITSGame.isAbleToSmash());
        GameState.store("__monsters",
            TITSPlayer.getBlock().hasMonsters() && !TITSGame.getPlayerProfile().hasSpecial(TITSPlayerProfile.PLAYER_SPECIAL.NEO));

        LogicItem.process(new LogicItem(transform, "%knob-onstared"));
    }


    void opendoorlock() {
        TITSGame.opendoorlock(direction);
    }

    public void pick() {
        // The lock opens only when playerpicks returns true, but visibility is recomputed either
        // way.
        if (TITSGame.playerpicks())
            opendoorlock();
        computevisibility();
    }

    public void breaklock() {
        opendoorlock();
        TITSGame.playerbreakslock();
        computevisibility();
    }

    public void listentodoor() {
        Position tilenext = TITSPlayer.getPosition() + direction;
        var r = TITSGame.listenDraw(tilenext);
        // The success logic item fires only when listenDraw returns true and the target block
        // actually has monsters.
        if (r) {
            if (LevelMap.getLevel().getTITSBlock(tilenext).hasMonsters()) {
                LogicItem.process(new LogicItem(transform, "%listentodoor-success"));
            }
        }
    }

    public void move() {
        manager.setReady(false);
        if (nav == TITSBlock.BLOCK_NAV.DOOR) {
            TITSGame.playernoise(TITSGame.CONF.DOOR_NOISE);
        }

        // Picks one of six move delegates by direction and invokes it at once.
        direction.NSEWUDSwitch<System.Action>(
            TITSPlayer.instance.movenorth,
            TITSPlayer.instance.movesouth,
            TITSPlayer.instance.moveeast,
            TITSPlayer.instance.movewest,
            TITSPlayer.instance.moveup,
            TITSPlayer.instance.movedown
        )();
    }
}
