using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A beast on a game block. Its turn: hit the player when in the player's block, otherwise step one
/// block towards the player (when seen down a corridor) or towards the noisiest block, taking the
/// stairs when the target is on another floor. Staring at it offers the player an attack.
/// </summary>
public class TITSIMMonster : InteractionManager
{
    private static readonly bool TRACE = false;

    /// <summary>
    /// Beasts counted by the last ping round, less the ones killed since; int.MaxValue (unknown)
    /// from a spawn until the next round.
    /// </summary>
    private static int count = int.MaxValue;
    /// <summary>
    /// Moves made by all beasts, so a blocked beast knows whether room may have been freed.
    /// </summary>
    private static int moves = 0;

    private TITSMonsterProfile profile;
    private TITSGameBlock block;
    private int playedturn = -1;
    private int dirtymoves = -1;
    private bool stunned = false;


    /**
     * create a beast for a block, the block takes it in with monsterin
     **/
    public static TITSIMMonster span(TITSMonsterProfile profile, TITSGameBlock block, string name)
    {
        GameObject go = GameObject.Instantiate(profile.getPrefab());
        go.name = name;

        if (go.GetComponent<Collider>() == null)
            go.AddComponent<BoxCollider>();

        TITSIMMonster m = go.AddComponent<TITSIMMonster>();
        m.profile = profile;
        m.block = block;

        count = int.MaxValue;
        return m;
    }

    public static void resetcount()
    {
        count = 0;
    }

    public static int getCount()
    {
        return count;
    }

    /**
     * called for each living beast after each player action
     **/
    public void ping()
    {
        count++;
    }

    public Transform getRoot()
    {
        return transform;
    }

    public byte getProfilePriority()
    {
        return profile.getPriority();
    }

    public int getMonsterProfileKillBonus()
    {
        return profile.killBonus();
    }

    /** does a roll hit this beast **/
    public bool hit(byte roll)
    {
        return profile.hit(roll);
    }

    /** true if the damage kills the beast, which is otherwise stunned for its next turn **/
    public bool dmg(byte dmg)
    {
        if (profile.dmg(dmg))
            return true;

        stunned = true;
        return false;
    }

    /** remove a killed beast **/
    public void clean()
    {
        block.monsterdies(this);

        if (count != int.MaxValue)
            count--;

        GameObject.Destroy(gameObject);
    }

    public bool isTurnComplete()
    {
        return playedturn == TITSGame.getTurn();
    }

    /**
     * place the beast on its spot of the block, facing the player
     **/
    public void pose(Vector3 spot, Vector3 player, Vector3 forward)
    {
        transform.localPosition = spot;
        player.y = transform.position.y;

        transform.LookAt((player - transform.position).sqrMagnitude > 0.01f ? player : transform.position + forward);
    }

    public void onOcclude(byte wallcount, bool onplayerfloor, bool force)
    {
        gameObject.SetActive(force || (onplayerfloor && wallcount == 0));
    }

    /**
     * play the turn; nostun is set when a blocked beast is played again
     **/
    public void play(bool nostun)
    {
        if (isTurnComplete())
            return;

        if (stunned && !nostun)
        {
            stunned = false;
            done("is stunned");
            return;
        }

        Position me = block.getPosition();
        Position player = TITSPlayer.getPosition();

        if (me == player)
        {
            TITSGame.hitplayer();
            done("hits");
            return;
        }

        Position target = block.isAxisNavigable(player) ? player : TITSGameBlock.getNoisestPosition();
        bool passdoors = RandomManager.fetchbool(profile.getPassDoorChance());
        bool climb = RandomManager.fetchbool(profile.getClimbChance());

        if (target.Z() != me.Z())
        {
            DIRECTION ud = target.Z() > me.Z() ? DIRECTION.UP : DIRECTION.DOWN;
            if (canStep(block, ud, passdoors, climb))
            {
                moveto(ud, nostun);
                return;
            }
            target = getStairs(me, ud);
        }

        // the step that brings it nearest, if any brings it nearer
        int dist = me.sqdistance(target);
        int best = -1;
        for (int i = 0; i < DIRECTIONExt.ALL.Length; i++)
        {
            Position p = me + DIRECTIONExt.ALL[i];
            if (p.sqdistance(target) < dist && canStep(block, DIRECTIONExt.ALL[i], passdoors, climb))
            {
                dist = p.sqdistance(target);
                best = i;
            }
        }

        if (best < 0)
            done("waits");
        else
            moveto(DIRECTIONExt.ALL[best], nostun);
    }

    private void moveto(DIRECTION dir, bool replay)
    {
        TITSGameBlock to = LevelMap.getLevel().getTITSBlock(block.getPosition() + dir);

        if (!to.canaccept(this))
        {
            // full: played again after the others, as long as some beast has moved meanwhile
            if (!replay || dirtymoves != moves)
            {
                dirtymoves = moves;
                TITSGame.setDirty(this);
            }
            else
            {
                done("is blocked");
            }
            return;
        }

        block.monsterleaves(this);
        to.monsterin(this);
        block = to;
        moves++;
        done("moves " + dir);
    }

    private void done(string what)
    {
        playedturn = TITSGame.getTurn();

        if (TRACE)
            Debug.LogFormat("[ENGINE] {0} {1} at {2}", name, what, block.getPosition());
    }

    /** a move the level allows from a block (doors and stairs as rolled) **/
    private static bool canStep(TITSGameBlock from, DIRECTION dir, bool passdoors, bool climb, bool ignorelock = false)
    {
        return LevelMap.getLevel().getTITSBlock(from.getPosition() + dir) != null && from.canNavigateTo(dir, passdoors, climb, ignorelock);
    }

    /** nearest stairs of the floor going up or down (me if none) **/
    private static Position getStairs(Position me, DIRECTION ud)
    {
        Position best = me;
        int dist = int.MaxValue;

        foreach (Position p in TITSGameBlock.getStairsPositions(me.Z()))
        {
            if (p != me && me.sqdistance(p) < dist && canStep(LevelMap.getLevel().getTITSBlock(p), ud, true, true, true))
            {
                best = p;
                dist = me.sqdistance(p);
            }
        }

        return best;
    }

    /**
     * index of the first equipped weapon reaching this beast: any in the player's block, one with
     * enough DST down a corridor otherwise (-1 if none)
     **/
    private int getWeapon()
    {
        List<TITSItem> eq = TITSGame.getEquippedItems();
        int d = Mathf.RoundToInt(Mathf.Sqrt(TITSPlayer.getPosition().sqdistance(block.getPosition())));
        bool seen = d == 0 || TITSPlayer.getBlock().isAxisNavigable(block.getPosition(), false, false);

        for (int i = 0; i < eq.Count; i++)
        {
            if (seen && eq[i].isWeapon() && eq[i].DSTCount() >= d)
                return i;
        }

        return -1;
    }

    public override void onStared()
    {
        // Values read by the "%monster-onstared" logic to offer an attack.
        int w = getWeapon();
        GameState.store("__canattack", w >= 0);
        GameState.store("__weapon", w);

        LogicItem.process(new LogicItem(transform, "%monster-onstared"));
    }

    /**
     * the player attacks this beast with the ith equipped item
     **/
    public void attack(string i)
    {
        TITSGame.setMonsterBuffer(this);
        TITSGame.playerattacks(block, i.atoi());
    }
}
