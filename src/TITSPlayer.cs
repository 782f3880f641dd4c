/*
 * Tracks the single player's grid position and keeps the player-span object and its avatar in step
 * with it. init places the player on a random span block. Each move method offsets the position by
 * one direction and goes through span, which moves the span object and tells the game a move
 * happened. The avatar is spawned lazily from the player profile and tinted with the level
 * ambiance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TITSPlayer
{
    /// <summary>
    /// The one instance, created eagerly; the private constructor prevents any other instance.
    /// </summary>
    public static TITSPlayer instance = new TITSPlayer();

    //! DEBUG LOG OBJECT
    static LogicItem LI_SPAN;

    protected Position _position;
    /// <summary>
    /// Static block under the player, refreshed by span; getWorldPosition relies on it, so span
    /// must run first.
    /// </summary>
    static TITSGameBlock block;
    /// <summary>
    /// Last ambiance multiplier, kept so an avatar spawned later gets the same tint.
    /// </summary>
    float ambiance_m = 1f;

    private TITSPlayer()
    {
        _position = Position.from(0, 0, 0);
    }

    //! STATIC CONSTRUCTOR
    static TITSPlayer()
    {
    }

    [Obsolete]
    public sbyte x
    {
        get { return _position.X(); }
    }

    [Obsolete]
    public sbyte y
    {
        get { return _position.Y(); }
    }

    [Obsolete]
    public sbyte z
    {
        get { return _position.Z(); }
    }

    public static void init()
    {
        //! snap choice between span (has mid)
        List<TITSGameBlock> spans = new List<TITSGameBlock>();
        LevelMap.getLevel().parseGameBlocks((b) =>
        {
            if (b.isSpan())
            {
                spans.Add(b);
            }
        });

        // Spawns on a random span block; this initial placement does not count as a move.
        TITSPlayer.instance._position = RandomManager.pick(spans).getPosition();
        instance.span(instance._position, false);

    }

    public void movenorth()
    {
        span(_position + DIRECTION.NORTH);
    }

    public void movesouth()
    {
        span(_position + DIRECTION.SOUTH);
    }

    public void moveeast()
    {
        span(_position + DIRECTION.EAST);
    }

    public void movewest()
    {
        span(_position + DIRECTION.WEST);
    }

    public void moveup()
    {
        span(_position + DIRECTION.UP);
    }

    public void movedown()
    {
        span(_position + DIRECTION.DOWN);
    }


    [Obsolete]
    public void span(byte x, byte y, byte z, bool ismove = true)
    {
        span(Position.from(x, y, z), ismove);
    }

    /// <summary>
    /// The avatar is detached before the span object moves, so it is not carried along. On initial
    /// placement, a wall to the north brings the avatar in and turns the view around by 180
    /// degrees.
    /// </summary>
    protected void span(Position p, bool ismove = true)
    {
        _position.set(p);
        block = LevelMap.getLevel().getTITSBlock(_position);


        GameObject spanGO = GameObject.Find("player-span");
        Transform child = spanGO.transform.FindChild("player-avatar");
        if (child)
        {
            child.SetParent(null);
        }
        spanGO.transform.position = getWorldPosition();

        if (!ismove && block.getNav(DIRECTION.NORTH).Equals(TITSBlock.BLOCK_NAV.WALL))
        {
            avatarMove();
            Controller.RotateView(0, 180);
        }

        if (ismove)
            TITSGame.playermoves();
    }

    /// <summary>
    /// Creates the avatar on first use, parents it and sets its damping target, then applies the
    /// stored ambiance and the camera height offset. On every call it snaps the avatar back onto
    /// the span with the controller's rotation.
    /// </summary>
    protected void avatarMove()
    {
        GameObject span = GameObject.Find("player-span");

        //! Spawn player avatar
        GameObject player = GameObject.Find("player-avatar");
        // The default profile has no prefab, so it plays without an avatar.
        if (!player && !TITSGame.getPlayerProfile().getPrefab())
            return;
        if (!player)
        {
            player = GameObject.Instantiate(TITSGame.getPlayerProfile().getPrefab(), Vector3.zero, Quaternion.identity);
            AutoDamping damping = player.GetComponent<AutoDamping>();
            player.transform.SetParent(span.transform);
            player.name = "player-avatar";
            damping.setTarget(Controller.getPlayerTransform());

            //! Update avatar light
            applyAmbiance(ambiance_m);

            //! Adjust camera vertical offset
            Controller.adjustCameraVOffset(TITSGame.getPlayerProfile().getHeight() - 0.1f);
        }
        player.transform.SetParent(span.transform);
        player.transform.localPosition = Vector3.zero;
        player.transform.localEulerAngles = Controller.getPlayerTransform().localEulerAngles;
    }

    public static void applyAmbiance(float m)
    {

        GameObject player_avatar = GameObject.Find("player-avatar");
        // Stored even when no avatar exists yet, so avatarMove can apply it on spawn.
        instance.ambiance_m = m;//record for future ref

        if (player_avatar)
        {
            TITSLevelArchitect.applyAmbiance(player_avatar.transform, m);
        }

    }

    public Vector3 getWorldPosition()
    {
        // The world position is the block's grid position plus that block's own span offset.
        return _position.toWorld() + block.getPlayerSpanPosition();
    }

    [Obsolete]
    public Vector3 getWorldPosition(float height)
    {
        return _position.toWorld() + block.getPlayerSpanPosition(height);
    }

    /// <summary>
    /// On each move, block reactions run first, then the avatar is placed, then visibility is
    /// recomputed.
    /// </summary>
    public void onPlayerMoved()
    {
        TITSGameBlock.onPlayerMove();
        avatarMove();
        IMKnob.computevisibilityAll();
    }

    [Obsolete]
    public Position position()
    {
        return _position;
    }

    public static Position getPosition()
    {
        return instance._position;
    }

    public static TITSGameBlock getBlock()
    {
        return LevelMap.getLevel().getTITSBlock(instance._position);
    }

    public static TITSGameBlock getBlock(DIRECTION dir)
    {
        return LevelMap.getLevel().getTITSBlock(instance._position + dir);
    }

    [Obsolete]
    public static Vector3 toWorld(byte x, byte y, byte z)
    {
        // The grid maps to Unity axes as x to x, z to up and y to negative z, then each axis is
        // scaled by the block step.
        Vector3 pos = new Vector3(x, z, -y);
        pos.Scale(TITSBlock.BLOCK_STEP_R);

        return pos;
    }

}
