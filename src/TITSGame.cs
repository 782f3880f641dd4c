using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using Firebase.Analytics;

// GAME RULES
// one beast per block - eliminating a large number of weak beasts to clear a small group
// items => melee weapons, ranged weapons, guns, shields, wearable, general items
// items can be equipped or used, equiped items provide an AP, HP, HIT, TGT, complex
// effects like stun or shock or any other effects
// some blocks are only reachable if some item has been used to unlock them
// items may be objective for a given mission
// items can be found *in* an object (must place search action to determine if an object
// hides an item)
// there are objects BREAKABLE LOCKED DOOR, BREAKABLE LOCKED OBJECTS, PICKABLE DOOR
// BREAKABLE DOOR, UNBREAKABLE TRAPS (they have HIT, DMG attributes), UNBREAKABLE LOCKED OBJECTS
//
// Game evolves per turn
// per turn *, beasts will play first
// if player is killed, the game is over
// player plays his X AP (Actions per turn)
// an action can be:
//   1x wait - add 1 AP
//   2x ending turn - the rest of the AP are wasted and turn ends
//   1x moving to an adjacent block is the same as waiting
//   2x search a destroyed object to find items
//   2x pick a destructible locked door (burn noise)
//   1x break a destructible locked object (burn noise)
//   0x break a destructible locked object (not reachable and not equipped melee weapon)
//   0x pick a destructible locked object (not reachable and no ability)
//   1x use an item (use it or equip it, unequip it)
//
// how to move:
//   - A beasts gives a destination (=> player position)
//   - A pilot (player is a human pilot) computes a path in the room graph
//   - Each room can have a full path ++ PATH if needed
//
// Missions (random selectable)
//   - kill all beasts in the zone
//   - explore the level by searching blocks
//   - get the item (gun for instance) in the level

/**
 * Main class for game interaction, should be built in order to remove concurrency
 **/
public class TITSGame
{
    public static readonly byte MAX_ITEMS = 7;

    protected static TITSPlayerProfile profile;
    protected static List<string> messages = new List<string>();
    protected static TITSIMMonster monsterbuffer;
    private static List<TITSIMMonster> dirtybeasts = new List<TITSIMMonster>();

    protected static bool canscore;
    protected static bool newlevel;

    protected static int turn = 0;
    protected static int actions = 0;
    protected static int life = 0;
    protected static int dmg = 0;
    protected static int kill_bonus = 0;
    protected static bool kill_bonus_active = true;

    protected static List<TITSItem> items = new List<TITSItem>();
    protected static List<TITSItem> equipeditems = new List<TITSItem>();
    protected static TITSMission mission = null;

    private static long tickstart = 0;

    protected static int totalkill = 0;
    protected static int totalatk = 0;
    protected static int totalcombo = 0;
    protected static int totalmoves = 0;


    public static class CONF // TWEAKS
    {
        public static readonly float SCORE_MULT_NEWLEVEL = 1.2f;
        public static readonly float LISTEN_SUCCESS_RATE = 0.50f; // percentage chance of success
        public static readonly float PICK_SUCCESS_RATE = 0.50f; // percentage chance of success
        public static readonly byte CAMOUFLAGE_LEVEL_LOW = 5; // below X noise level, noise level is ignored
        public static readonly byte CAMOUFLAGE_LEVEL_HIGH = 10; // above X noise level, noise level is divided by 2
        public static readonly byte FLASHLIGHT_NOISE = 5; // flashlight noise level (constant)
        public static readonly float FLASHLIGHT_POW = 1.66f; // flashlight brightness boost
        public static readonly byte PICK_LOCK_NOISE = 2; // pick noise level (x2 times)
        public static readonly byte BREAK_LOCK_NOISE = 10; // pick noise level
        public static readonly byte ITEM_SEARCH_NOISE = 1; // searching noise level
        public static readonly byte DOOR_NOISE = 1; // noise added when player opens a door
        public static readonly byte MIN_SEEK_DISTANCE = 10; // seek immediately if the player is approximately at less than 10 blocks
        public static readonly byte KILL_BONUS = 5; // bonus per beast
    }


    /** send a game log **/
    protected static void onlineTrace(FirebaseTITSDBAccess.GameLogData gld)
    {
        if (FGateway.FirebaseManager.isOnline())
        {
            FirebaseTITSDBAccess.store(
                "log/" + FGateway.FirebaseManager.getUserId(),
                gld,
                delegate (bool ok)
                {
                    if (!ok)
                    {
                        Debug.LogWarning("[ENGINE] DB update failed");
                    }
                });
        }
    }

    /**
     * Create a new game with the current level configutation
     **/
    public static void newgame(bool canscore, bool newlevel)
    {
        // Instantiate works on a copy of the profile asset, so levelup changes in this game do not
        // alter the asset; a missing asset leaves profile null for the default below.
        profile = APIGateway.UnityLoadScriptableObject<TITSPlayerProfile>(GameState.retr("#player-profile"));
        if (profile != null)
            profile = GameObject.Instantiate(profile);

        if (profile == null)
        {
            profile = ScriptableObject.CreateInstance<TITSPlayerProfile>(); // default
            Debug.LogError("profile not found: " + GameState.retr("#player-profile"));
            log("! using default profile !");
        }

        TITSGame.canscore = canscore;
        TITSGame.newlevel = newlevel;

        FGateway.FirebaseManager.logEvent(
            "game_start",
            new Parameter(FirebaseAnalytics.ParameterLevel, RandomManager.getseed()),
            new Parameter(FirebaseAnalytics.ParameterCharacter, getPlayerProfile().getName())
        );

        FGateway.FirebaseManager.setScreen($"{RandomManager.getseed()}","GAME");

        log("New game starts w/ " + profile.getName());
        // The player must be set up before the level hooks and mission selection, which read the
        // player position.
        TITSPlayer.init(); // player must be initialized before level

        TITSGameBlock.onBeforeStartGame();
        messages.Clear();
        items.Clear();
        equipeditems.Clear();
        turn = 0;

        // The seed must be fixed before the mission is chosen, since the pick comes from
        // RandomManager.
        RandomManager.randomize(); // makes DB request
        RandomManager.reseed();

        missionselect();
        if (mission == null)
        {
            Debug.LogError("No mission could be selected");
            FGateway.FirebaseManager.logEvent(
                "admin_level_err",
                new Parameter(FirebaseAnalytics.ParameterLevel, RandomManager.getseed()),
                new Parameter("error", "mission selection failed for level " + RandomManager.getseed())
            );

            LogicItem.process("%load>gameselection");
            // Returns to game selection with the rest of the game state left unset, life and turn
            // included.
            return;
        }

        log("level mission: " + GameState.retrl(mission.getCode()));

        // update mission in DB
        if (FGateway.FirebaseManager.isOnlineAndAuthentified())
        {
            FirebaseTITSDBAccess.storeRaw(
                "levels/" + RandomManager.getseed() + "/mission",
                mission.getCode(),
                delegate (bool ok)
                {
                    if (!ok)
                    {
                        Debug.LogWarning("[ENGINE] DB update mission failed");
                    }
                });
        }

        life = profile.getLifePoints();
        tickstart = System.DateTime.Now.Ticks;

        totalkill = 0;
        totalatk = 0;
        totalcombo = 0;
        totalmoves = 0;
        dmg = 0;
        kill_bonus = 0;
        kill_bonus_active = true;

        // Starting items are capped at MAX_ITEMS; extra profile items are ignored.
        foreach (TITSItem item in profile.getItems())
        {
            if (items.Count >= MAX_ITEMS)
            {
                break;
            }

            items.Add(item);
            if (canEquip(item))
            {
                // not automatically equip the lamp if any
                // not all items need to be equipped
                if (item.canLight() && !TITSLevelArchitect.isDark())
                {
                    continue;
                }

                // Starting gear is equipped without spending points, since no turn has begun yet.
                equipOrUseItem(item, false);
            }
        }

        // The game opens with a fixed noise of 10 at the start position, filtered by playernoise
        // like any other noise.
        playernoise(10);

        // newturn must run after life is set, or pending damage and the death test would act on
        // stale values.
        newturn();

        GameState.store("mission:seed", RandomManager.getseed());
        GameState.store("mission:player", profile.getName());

        GameState.store("__mission", mission.getCode());
        if (mission.getObjective() != null)
        {
            GameState.store("__mission_item", mission.getObjective().name);
        }

        GameState.store("__fullinventory", items.Count >= MAX_ITEMS);

        GameState.store("__levelstats", LevelMap.getLevel().getlevelstats());
    }

    /**
     * Guess the type of mission for the current level
     **/
    private static void missionselect()
    {
        List<TITSMission> missions = new List<TITSMission>();

        if (TITSMission.objectiveExists())
        {
            missions.Add(new TITSMission_Objective());
        }
        else
        {
            missions.Add(new TITSMission_Explore());
            missions.Add(new TITSMission_Killall());
        }

        // Each failed pick is removed from the list, so the loop ends with no mission once every
        // candidate has failed its precheck.
        while (true)
        {
            if (missions.Count < 1)
            {
                mission = null; // failure
                break;
            }

            /*
             * Randomly pick up a mission
             * providing it does not interfere w/ level check
             */
            mission = RandomManager.fetch(missions);
            // precheck returning true means the mission suits the level and is kept.
            if (mission.precheck()) // level not OK
            {
                break;
            }

            Debug.Log("Mission discarded " + mission.getCode());
            missions.Remove(mission);
            mission = null;
        }
    }

    /**
     * start new turn
     **/
    public static void newturn()
    {
        turn++;
        // The action budget is reset, not increased; unspent points from the last turn are lost.
        actions = getTotalActions();

        TITSGameBlock.onNewTurn();

        // Damage collected during the beasts' turn is applied at the start of the next turn;
        // reaching zero or below ends the game before the turn message is shown.
        if (dmg > 0)
        {
            life -= dmg;
            if (life > 0)
            {
                TITSItemDisplay.displaymessage("death", "" + dmg + " " + GameState.retr("$damage"));
            }
            else
            {
                life = 0; // sanity
                TITSItemDisplay.displaymessage("death", GameState.retr("$failure"));
                log("Player died");
                // Returns at once so no turn message is shown after the game is over.
                gameover(false);
                return;
            }
        }

        dmg = 0;

        log("Beginning turn " + turn);

        if (turn == 1)
        {
            TITSItemDisplay.displaymessage("game-start", GameState.retrl(mission.getCode()));
        }
        else
        {
            TITSItemDisplay.displaymessage("game-turn", GameState.retr("$turn") + " " + turn);
        }
    }

    /**
     * (x1 AP) wait
     **/
    public static void wait1()
    {
        log("Player waits");
        profile.levelup(0, 0, 1);
        actionperformed();
    }

    /**
     * (x0 AP) End turn without performing actions
     * @note may be obsolete...
     **/
    public static void endturn()
    {
        log("Player waits (" + getRemainingActions() + ")");
        profile.levelup(0, 0, (byte)getRemainingActions());
        newturn();
    }

    /**
     * control whether or not an item can be used
     **/
    public static bool canUse(TITSItem it)
    {
        if (!it.canBeUsed())
        {
            return false;
        }

        if (it.restoresHP() && isMaxHP())
        {
            return false;
        }

        return true; // for other items
    }


    /**
     * Listen to a door
     **/
    public static bool listenDraw(Position p)
    {
        log(p + " " + "Player listens to door");
        actionperformed();

        // vision allows to automatically understand it
        if (
            getPlayerProfile().hasSpecial(TITSPlayerProfile.PLAYER_SPECIAL.VISION) ||
            getPlayerProfile().hasSpecial(TITSPlayerProfile.PLAYER_SPECIAL.OMNI)
            )
        {
            return true;
        }

        return RandomManager.fetchbool(CONF.LISTEN_SUCCESS_RATE);
    }

    /**
     * is player life at maximum ?
     **/
    public static bool isMaxHP()
    {
        return life >= profile.getLifePoints();
    }

    /**
     * Can an item be equipped/used now
     **/
    public static bool canEquip(TITSItem it)
    {
        // The new item's hands are counted first, then each equipped item's, and the total is
        // checked against the profile hands.
        int hcount = it.getRequiredHands(profile);

        if (!it.canBeEquipped())
        {
            return false;
        }

        for (int i = 0; i < equipeditems.Count; i++)
        {
            hcount += equipeditems[i].getRequiredHands(profile);

            // restrict number of equipped weapons
            if (equipeditems[i].isWeapon() && it.isWeapon() && !profile.hasSpecial(TITSPlayerProfile.PLAYER_SPECIAL.WARRIOR))
            {
                return false;
            }
        }

        if (hcount > profile.getHandCount())
        {
            return false;
        }

        return true;
    }

    /**
     * Equip/drop/use an object
     * caller MUST check if hands are available
     **/
    private static void drop(TITSItem i)
    {
        // Equipped items must be unequipped before they can be dropped.
        if (equipeditems.Contains(i))
        {
            Debug.LogError("cannot drop equipped item");
            return;
        }

        items.Remove(i);
        // The dropped item is placed on the player's current block so it can be found again.
        LevelMap.getLevel().getTITSBlock(TITSPlayer.getPosition()).add(i);

        GameState.store("__fullinventory", items.Count >= MAX_ITEMS);

        log(string.Format("player drops ({0})", i.name));
        actionperformed();
    }

    /** equip or use an item or remove it from equipment **/
    private static void equipOrUseItem(TITSItem i, bool consumeAP = true)
    {
        if (i.canBeEquipped())
        {
            if (equipeditems.Contains(i))
            {
                equipeditems.Remove(i);
                log(string.Format("player removes ({0})", i.name));
                if(consumeAP)
                {
                    actionperformed();
                }
            }
            else if (canEquip(i))
            {
                equipeditems.Add(i);
                // consumeAP false means the item is held from the start without spending a point.
                log(string.Format("player ({1}) ({0})", i.name, consumeAP ? "equips" : "holds"));
                if (consumeAP)
                {
                    actionperformed();
                }
            }
            else
            {
                Debug.LogError("Cannot equip more items");
            }
        }
        else if (i.canBeUsed() && canUse(i))
        {
            log(string.Format("player uses ({0})", i.name));
            items.Remove(i);
            // The item is removed from the inventory before it is used, so use cannot see it in
            // the list.
            i.use();
            GameState.store("__fullinventory", items.Count >= MAX_ITEMS);
            if (consumeAP)
            {
                actionperformed();
            }
        }
        else
        {
            Debug.LogError("Unknown item type.");
        }

        // The flashlight state follows whether any equipped item gives light, after every equip,
        // unequip or use.
        flashlight(canlight());
    }

    /**
     * Finishes a game
     **/
    private static void gameover(bool success)
    {
        string time;
        DateTime t2;
        DateTime t1 = System.DateTime.Now;

        // The elapsed ticks become a DateTime from year 1, so "HH:mm:ss" shows the duration; a
        // game longer than 24 hours wraps around.
        t2 = new DateTime(t1.Ticks - getTickStart());

        time = t2.ToString("HH:mm:ss");

        // The score uses the kill bonus of the last kill only, as kept in kill_bonus.
        int score = mission.getScore() + getKillBonus();

        if (newlevel)
        {
            // The new-level multiplier turns a score of 105 into 126.
            score = Mathf.FloorToInt(score * CONF.SCORE_MULT_NEWLEVEL);
        }

        FGateway.FirebaseManager.logEvent(
            success ? "game_won" : "game_lost",
            new Parameter(FirebaseAnalytics.ParameterLevel, RandomManager.getseed()),
            new Parameter(FirebaseAnalytics.ParameterCharacter, getPlayerProfile().getName()),
            new Parameter("duration", time),
            new Parameter("kills", totalkill),
            new Parameter("attacks", totalatk),
            new Parameter("combos", totalcombo),
            new Parameter("bonus", getKillBonus()),
            new Parameter("moves", totalmoves),
            new Parameter("life", life),
            new Parameter("newlevel", newlevel ? 1 : 0),
            new Parameter("turn", getTurn()),
            new Parameter("mission", GameState.retrl(mission.getCode()))
        );

        FGateway.FirebaseManager.logEvent("game_end");

        FGateway.FirebaseManager.setScreen($"{RandomManager.getseed()}", "END");

        FGateway.FirebaseManager.logEvent(
            FirebaseAnalytics.EventPostScore,
            new Parameter(FirebaseAnalytics.ParameterLevel, RandomManager.getseed()),
            new Parameter(FirebaseAnalytics.ParameterCharacter, getPlayerProfile().getName()),
            new Parameter(FirebaseAnalytics.ParameterScore, score)
        );

        GameState.store("mission:result", success);
        GameState.store("mission:turn", getTurn());
        GameState.store("mission:type", "$" + UTILS.toIdString(mission.getCode()));
        GameState.store("mission:time", time);
        GameState.store("mission:kills", totalkill);
        GameState.store("mission:atk", totalatk);
        GameState.store("mission:combo", totalcombo);
        GameState.store("mission:killbonus", kill_bonus);
        GameState.store("mission:moves", totalmoves);
        GameState.store("mission:life", life);
        GameState.store("mission:score", score);
        // Both flags start false and are set true only inside the online callbacks, so readers see
        // false until the database confirms.
        GameState.store("mission:validscore", false);
        GameState.store("mission:newlevel", newlevel);
        GameState.store("mission:highscore", false);

        log(success ? "Won" : "Lost");

        if(canscore)
        {
            // The score hash is taken from the current time string, and the same hash is sent with
            // the checksum record and with the score record.
            string score_hash = UTILS.SH1Hash(FirebaseTITSDBAccess.asString(DateTime.Now));
            FirebaseTITSDBAccess.store(
                "score-checksums/" + RandomManager.getseed(),
                new FirebaseTITSDBAccess.ScoreChecksumData()
                {
                    level_checksum = LevelMap.getLevel().getChecksum(),
                    score_checksum = score_hash
                },
                delegate(bool chksum_ok)
            {
                // The score itself is sent only after the checksum write succeeds; every branch
                // ends by raising the levelcomplete event exactly once.
                if (chksum_ok)
                {
                    GameState.store("mission:validscore", true);
                    FirebaseTITSDBAccess.store(
                    "scores/" + RandomManager.getseed(),
                    new FirebaseTITSDBAccess.ScoreData()
                    {
                        nickname = GameState.retr("#nickname"),
                        score = score,
                        scoredate = FirebaseTITSDBAccess.asString(DateTime.Now),
                        score_checksum = score_hash
                    },
                    delegate (bool score_ok)
                    {
                        if (score_ok)
                        {
                            Debug.Log("[ENGINE] New high score");
                            GameState.store("mission:highscore", true);
                        } else
                        {
                            Debug.Log("[ENGINE] Score not stored");
                        }

                        LogicItem.process(new LogicItem("%event:levelcomplete"));
                    });

                    } else
                {
                    Debug.LogWarning("[ENGINE] Score refused. local hash: " + LevelMap.getLevel().getChecksum());

                    FGateway.FirebaseManager.logEvent(
                        "admin_level_err",
                        new Parameter(FirebaseAnalytics.ParameterLevel, RandomManager.getseed()),
                        new Parameter("error", "hash mismatch. score refused.")
                    );

                    LogicItem.process(new LogicItem("%event:levelcomplete"));
                }
            });
        }
        else
        {
            LogicItem.process(new LogicItem("%event:levelcomplete"));
        }
    }

    
    /**
     * get all (N max) equipped items
     **/
    public static List<TITSItem> getEquippedItems()
    {
        return equipeditems;
    }

    /**
     * check if there is any light source among items
     **/
    private static bool canlight()
    {
        bool light = false;

        for (int i = 0; i < equipeditems.Count; i++)
        {
            if (equipeditems[i].canLight())
            {
                light = true;
                break;
            }
        }

        return light;
    }

    public static void refreshlight()
    {
        // The last test relies on the Unity object bool conversion, which is false for a destroyed
        // object.
        if (LevelMap.getLevel() != null && LevelMap.getLevel().getRoot() != null && LevelMap.getLevel().getRoot())
        {
            flashlight(canlight());
        }
    }

    private static void flashlight(bool on)
    {
        float boost = on ? CONF.FLASHLIGHT_POW : 1.0f;

        TITSLevelArchitect.applyAmbiance(boost);
        TITSPlayer.applyAmbiance(boost);

        UTILS.GlobalFind("flashlight").gameObject.SetActive(on);
    }

    /**
     * Equip/use the ith item
     */
    public static void equipOrUse(int i)
    {
        equipOrUseItem(items[i]);
    }

    /**
     * Get the ith item of the player
     **/
    public static string getItemName(int i)
    {
        return GameState.retr("$" + items[i].name.ToLower());
    }

    /**
     * Get the item description...
     **/
    public static string getItemDescription(int i)
    {
        TITSItem item = items[i];

        StringBuilder sb = new StringBuilder();

        byte ap = item.APCount();
        byte hp = item.HPCount();
        byte hit = item.HITCount();
        byte tgt = item.TGTCount();
        byte dst = item.DSTCount();
        byte dmg = item.DMGCount();
        byte nos = item.ATKNoise();

        sb.Append(GameState.retr("$" + item.name.ToLower() + "-description"));
        sb.Append("\n\n");

        if (item.isWeapon())
        {
            sb.Append(String.Format(" {0} ", GameState.retr("$weapon")));
        }

        if (!item.isWeapon())
        {
            sb.Append(String.Format(" {0} ", GameState.retr("$ITEM")));
        }

        if (item.is2Hands())
        {
            sb.Append(String.Format(" {0} ", GameState.retr("$2hands")));
        }

        if (item.canSmashDoors())
        {
            sb.Append(String.Format(" {0} ", GameState.retr("$doorbreak")));
        }

        if (item.canLight())
        {
            sb.Append(String.Format(" {0} ", GameState.retr("$light")));
        }

        sb.Append("\n");

        if (ap > 0)
        {
            sb.Append(String.Format(" {0} +{1} ", GameState.retr("$ap"), ap));
        }

        if (hp > 0)
        {
            sb.Append(String.Format(" {0} +{1} ", GameState.retr("$hp"), hp));
        }

        // HIT, TGT and DMG have a base value of 1, so only the amount above it is shown; AP, HP,
        // DST and noise are shown in full.
        if (hit > 1)
        {
            sb.Append(String.Format(" {0} +{1} ", GameState.retr("$hit"), hit - 1));
        }

        if (tgt > 1)
        {
            sb.Append(String.Format(" {0} +{1} ", GameState.retr("$tgt"), tgt - 1));
        }

        if (dst > 0)
        {
            sb.Append(String.Format(" {0} +{1} ", GameState.retr("$dst"), dst));
        }

        if (dmg > 1)
        {
            sb.Append(String.Format(" {0} +{1} ", GameState.retr("$dmg"), dmg - 1));
        }

        if (nos > 0)
        {
            sb.Append(String.Format(" {0} +{1} ", GameState.retr("$nos"), nos));
        }

        sb.Replace("  ", "  ");
        return sb.ToString();
    }

    /**
     * drop ith item of the list
     **/
    public static void drop(int i)
    {
        drop(items[i]);
    }

    /**
     * is item equipped ?
     **/
    public static bool isEquipped(TITSItem i)
    {
        return equipeditems.Contains(i);
    }

    /**
     * generate noise
     **/
    public static void playernoise(byte lvl)
    {
        // VELVETGLOVE: noise below 5 is dropped and noise above 10 is halved, so 12 becomes 6
        // while 5 to 10 pass unchanged.
        if (profile.hasSpecial(TITSPlayerProfile.PLAYER_SPECIAL.VELVETGLOVE))
        {
            if (lvl < CONF.CAMOUFLAGE_LEVEL_LOW)
            {
                return;
            }

            if (lvl > CONF.CAMOUFLAGE_LEVEL_HIGH)
            {
                // Byte division truncates: 11 becomes 5.
                lvl = (byte)(lvl / 2);
            }
        }

        log(string.Format("player disturbs area ({0})", lvl));
        noise(TITSPlayer.getPosition(), lvl);
    }

    /** restore HP **/
    public static void restoreHP()
    {
        if (isMaxHP())
        {
            return;
        }

        log(string.Format("player gains 1 LP"));
        life++;
    }

    /** restore 1 AP **/
    public static void restoreAP()
    {
        log(string.Format("player gains 1 AP"));
        actions++;
    }

    /**
     * Noise generator te block
     **/
    public static void noise(Position p, byte lvl)
    {
        LevelMap.getLevel().getTITSBlock(p).addNoise(lvl);
    }

    public static void playerattacks(TITSGameBlock target, int x)
    {
        TITSItem w = equipeditems[x];
        byte tgt = w.TGTCount();
        byte hit = w.HITCount();
        byte dmg = w.DMGCount();
        byte prio = monsterbuffer.getProfilePriority();

        int count = 0;
        int hitcount = 0;
        int kill = 0;

        log(string.Format("{1} aimed at {0}", target.getPosition(), w.name));

        // Strikes at most TGT times and stops early once the block has no monsters left.
        for (int i = 0; i < tgt && target.getMonsters().Count > 0; i++)
        {
            TITSIMMonster monster = getBeastForAttack(target.getMonsters(), prio);

            count++;

            if (monster == null)
            {
                Debug.LogError("Error while getting monster", target.getTransform());
            }

            // The roll range grows with the weapon's HIT value; a weapon with HIT 2 rolls over 3
            // values.
            if (monster.hit(RandomManager.fetch((byte)(hit + 1))))
            {
                hitcount++;

                if (monster.dmg(dmg))
                {
                    // Assigned, not added: the bonus reflects only the latest kill. While every
                    // strike so far has hit and killed, the monster's bonus is squared, so a bonus
                    // of 3 gives 5*3*3 = 45; after a miss or a non-lethal hit it is 5*3*1 = 15.
                    kill_bonus = CONF.KILL_BONUS * monster.getMonsterProfileKillBonus() * (kill_bonus_active ? monster.getMonsterProfileKillBonus() : 1);
                    monster.clean();
                    kill++;
                }
                else
                {
                    // Any hit that fails to kill switches squaring off for the rest of the game;
                    // only newgame resets it.
                    kill_bonus_active = false;
                }
            }
            else
            {
                kill_bonus_active = false;
            }
        }

        // The buffered target is consumed by the first strike at most; clearing it here also drops
        // it if the loop never ran, so it cannot leak into the next attack.
        monsterbuffer = null;

        // vampire ability only works on killing not on dmg increase
        if (!isMaxHP() && kill > 0 && w.name.Equals("Katana") && getPlayerProfile().hasSpecial(TITSPlayerProfile.PLAYER_SPECIAL.VAMPIRE))
        {
            if (RandomManager.fetchbool())
            {
                log(string.Format("vampire: 1 LP stolen"));
                life++;
            }
            else
            {
                log(string.Format("vampire: failed"));
            }
        }

        log(string.Format("{0} strike(s), {1} hit, {2} down", count, hitcount, kill));

        profile.levelup((byte)kill, 1, 1);
        playernoise(w.ATKNoise());


        totalkill += kill;
        totalatk++;
        // A combo needs at least two strikes that all killed; n kills score the triangular number
        // n(n+1)/2, so 3 kills add 6.
        if (count > 1 && count == kill)
        {
            totalcombo += kill * (kill + 1) / 2;
        }

        if (kill > 0)
        {
            TITSItemDisplay.displaymessage("death", "" + kill + " " + GameState.retr("$kill") + "\n" + target.getMonsters().Count + " " + GameState.retr("$left"));
        }
        else
        {
            TITSItemDisplay.displaymessage("nothing-icon", GameState.retr("$miss"));
        }

        actionperformed();
    }

    /**
     * Get a beast for attack by priority
     **/
    private static TITSIMMonster getBeastForAttack(List<TITSIMMonster> list, byte priority)
    {
        // A buffered monster chosen through setMonsterBuffer takes precedence over priority
        // matching and is returned once.
        if (monsterbuffer != null)
        {
            TITSIMMonster m = monsterbuffer;
            monsterbuffer = null;
            return m;
        }

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].getProfilePriority() == priority)
            {
                return list[i];
            }
        }

        // can't find with given priority, get the highest priority monster
        TITSIMMonster mins = null;
        // Starts above any expected priority, so the lowest value wins; with an empty list the
        // result is null.
        byte minp = 99;

        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].getProfilePriority() < minp)
            {
                mins = list[i];
                minp = mins.getProfilePriority();
            }
        }

        return mins;
    }

    public static void setMonsterBuffer(TITSIMMonster m)
    {
        if (monsterbuffer != null)
        {
            Debug.LogWarning("TITSGame: Monster buffer was not empty");
        }

        monsterbuffer = m;
    }

    /**
     * Notification w/ OK to move the player
     **/
    public static void playermoves()
    {
        log(string.Format("player moves"));
        totalmoves++;

        // Moving with a light equipped makes fixed flashlight noise each step.
        if (canlight())
        {
            playernoise(CONF.FLASHLIGHT_NOISE);
        }

        actionperformed();

        // must be performed after because kill bonus is reset
        LogicItem.process(new LogicItem("%event:move"));
    }

    public static void actionperformed()
    {
        // Every action, including zero-cost callers, lowers the count by one; the mission is
        // checked after each action, so a winning action ends the game even if points remain.
        actions--;

        // discard cache if not already discarded
        AugmentedPlayerManager.discardMC();

        if (mission.check())
        {
            log("mission success!");
            TITSItemDisplay.displaymessage("game-success", GameState.retr("$success"));
            gameover(true);
        }
        else
        {
            TITSGameBlock.onPlayerPerformedAction();

            // Running out of points starts the next turn at once, which may kill the player
            // through pending damage.
            if (actions <= 0)
            {
                newturn();
            }
        }
    }

    /**
     * 2 actions at once e.g. pick lock
     **/
    public static void doubleactionperformed()
    {
        // Too few points only logs an error; both points are still spent, so actions can go
        // negative before newturn resets it.
        if (actions < 2)
        {
            Debug.LogError("not enough AP to perform 2x action");
        }

        actions--;

        actionperformed();
    }

    /** get number of performed moves **/
    public static int getTotalMoves()
    {
        return totalmoves;
    }

    /** get the number of killed beasts **/
    public static int getTotalKills()
    {
        return totalkill;
    }

    /**
     * get kill bonus
     **/
    public static int getKillBonus()
    {
        return kill_bonus;
    }

    /** get the number of played turns **/
    public static int getTurn()
    {
        return turn;
    }

    /** total combo achievements **/
    public static int getTotalCombos()
    {
        return totalcombo;
    }

    /**
     * Player picks a lock
     **/
    public static bool playerpicks()
    {
        if (profile.hasSpecial(TITSPlayerProfile.PLAYER_SPECIAL.THIEF))
        {
            log(string.Format("quickly picks lock (THIEF)"));
            profile.levelup(0, 1, 0);
            playernoise(CONF.PICK_LOCK_NOISE);
            actionperformed();
            return true;
        }

        if (profile.hasSpecial(TITSPlayerProfile.PLAYER_SPECIAL.LOCKSMITH))
        {
            log(string.Format("picks lock (LOCKSMITH)"));
            profile.levelup(0, 1, 0);
            playernoise(CONF.PICK_LOCK_NOISE);
            doubleactionperformed();
            return true;
        }

        if (RandomManager.fetchbool(CONF.PICK_SUCCESS_RATE))
        {
            log(string.Format("succeeds to pick lock"));
            profile.levelup(0, 1, 0);
            playernoise(CONF.PICK_LOCK_NOISE);
            doubleactionperformed();
            return true;
        }

        log(string.Format("fails to pick lock"));
        playernoise(CONF.PICK_LOCK_NOISE);
        // A failed pick still makes noise and costs two actions.
        doubleactionperformed();

        return false;
    }

    public static void itemsearched(TITSItem item = null)
    {
        playernoise(CONF.ITEM_SEARCH_NOISE);

        if (item == null)
        {
            TITSItemDisplay.display(null);
            log(string.Format("Found nothing"));
        }
        else if (item.canBeEquipped() && items.Contains(item))
        {
            Debug.Log("ignore !!!! " + item);
            TITSItemDisplay.display(null);
            log(string.Format("Found nothing interesting"));
        }
        else
        {
            // Found items are added without checking MAX_ITEMS.
            items.Add(item);
            GameState.store("__fullinventory", isInventoryFull());
            profile.levelup(0, 1, 0);
            TITSItemDisplay.display(item);
            log(string.Format("Found {0}", item.name));
        }

        actionperformed();
    }

    /**
     * check if player can store more items
     **/
    public static bool isInventoryFull()
    {
        return items.Count >= MAX_ITEMS;
    }

    /**
     * Player breaks a lock
     **/
    public static void playerbreakslock()
    {
        log(string.Format("breaks lock"));
        profile.levelup(1, 0, 0);
        playernoise(CONF.BREAK_LOCK_NOISE);
        actionperformed();
    }

    /**
     * Open a door lock
     **/
    public static void opendoorlock(DIRECTION direction)
    {
        LevelMap.getLevel().getTITSBlock(TITSPlayer.instance.position()).unlock(direction);
        // A lock has two sides, so both blocks must unlock their shared side to keep the door open
        // in both directions.
        LevelMap.getLevel().getTITSBlock(TITSPlayer.instance.position() + direction).unlock(direction.reverse());
    }

    /**
     * Have AP to pick lock ?
     **/
    public static bool isAbleToPick()
    {
        // THIEF picks cost a single action, so one remaining point is enough.
        return actions >= 2 || profile.hasSpecial(TITSPlayerProfile.PLAYER_SPECIAL.THIEF);
    }

    /**
     * Does player has tools to smash doors
     **/
    public static bool isAbleToSmash()
    {
        foreach (TITSItem i in equipeditems)
        {
            if (i.canSmashDoors())
            {
                return true;
            }
        }

        return false;
    }

    /**
     * Player items...
     **/
    public static List<TITSItem> allItems()
    {
        return items;
    }

    /**
     * How many actions left this turn ?
     **/
    public static int getRemainingActions()
    {
        return actions;
    }

    /**
     * how many actions per turn (player profile dependant)
     **/
    public static int getTotalActions()
    {
        return profile.getActionsPerTurn();
    }

    /**
     * Amount of life points remaining
     **/
    public static int getRemainingLifePoints()
    {
        return life;
    }

    /** hit player **/
    public static void hitplayer()
    {
        log("Player was hit");
        // Hits only add up here; life is lowered once when the next turn starts.
        dmg++;
    }

    /** get internal reference of the player **/
    public static TITSPlayerProfile getPlayerProfile()
    {
        return profile;
    }

    /** save a log message + debug message **/
    public static void log(string message)
    {
        sbyte x = 0;
        sbyte y = 0;
        sbyte z = 0;

        if (TITSPlayer.instance != null)
        {
            x = TITSPlayer.instance.position().X();
            y = TITSPlayer.instance.position().Y();
            z = TITSPlayer.instance.position().Z();
        }

        string msg = string.Format(
            "<color=#c1#>[{3:HH:mm:ss}] [{7}] [{4}.{5}] [{0},{1},{2}]</color> <color=#c2#>{6}</color>",
            x, y, z, System.DateTime.Now, turn, actions, message, RandomManager.getseed()
        );

        messages.Add(msg.Replace("#c1#", "grey").Replace("#c2#", "lightblue"));

        // Logging failures, analytics included, are caught so a log call never stops the game
        // flow.
        try
        {
            FGateway.FirebaseManager.logEvent(
            "game_log",
            new Parameter(FirebaseAnalytics.ParameterLevel, RandomManager.getseed()),
            new Parameter("level", RandomManager.getseed()),
            new Parameter(FirebaseAnalytics.ParameterCharacter, getPlayerProfile().getName()),
            new Parameter("level_position", string.Format("[{0},{1},{2}]", x, y, z)),
            new Parameter("level_turn", string.Format("[{0}.{1}]", turn, actions)),
            new Parameter("message", message)
            );

            onlineTrace(new FirebaseTITSDBAccess.GameLogData()
            {
                last_levelid = RandomManager.getseed(),
                profile = profile != null ? profile.getName() : string.Empty,
                nickname = GameState.retr("#nickname"),
                last_game = FirebaseTITSDBAccess.asString(System.DateTime.Now),
                score = getMission() != null ? getMission().getScore().ToString() : "0",
                turn = string.Format("[{0}.{1}]", turn, actions),
                status = message
            });
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /** last N messages **/
    public static string last(int n)
    {
        string s = string.Empty;

        // Walks backwards from the newest message, so the result lists the latest first; n larger
        // than the count stops at index 0. With no messages or n of zero the string stays empty
        // and Substring(0, -1) throws.
        for (int i = messages.Count - 1; i >= 0 && i >= messages.Count - n; i--)
        {
            s = s + messages[i] + '\n';
        }

        // Removes the trailing newline added after the last message appended.
        return s.Substring(0, s.Length - 1);
    }

    /**
     * Monsters should be played again after all koa
     **/
    public static void setDirty(TITSIMMonster m)
    {
        dirtybeasts.Add(m);
    }

    /**
     * Play the dirty beasts
     **/
    public static void processDirtyBeasts()
    {
        int loop = 0;

        while (dirtybeasts.Count > 0)
        {
            for (int i = 0; i < dirtybeasts.Count; i++)
            {
                TITSIMMonster monster = dirtybeasts[i];
                // Removing while indexing forward shifts the next beast into slot i, which is then
                // skipped by i++; skipped beasts stay in the list and are played on the next pass
                // of the while loop.
                dirtybeasts.Remove(monster);

                // A played beast may call setDirty again and re-enter the list, which is why the
                // outer loop repeats until the list is empty.
                monster.play(nostun: true);
            }

            // Caps the passes at 100; beyond that the remaining dirty beasts are dropped unplayed.
            if (loop >= 99)
            {
                Debug.LogError("Loop colision detected...");
                dirtybeasts.Clear();
                break;
            }

            loop++;
        }
    }

    /** Ticket tickstart **/
    public static long getTickStart()
    {
        return tickstart;
    }


    /** ffs... **/
    public static TITSMission getMission()
    {
        return mission;
    }
}
