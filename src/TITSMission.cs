/*
 * Defines the mission kinds a game can run: seek one objective item, kill every monster, or
 * explore two thirds of the map. Each mission reports its status and its progress in the menu.
 * precheck says whether the mission fits the current level, and check tests for a win. A run is
 * scored both during play and at the end, where a win adds 1500. The objective bag is static and
 * shared by all missions; launchgame clears it, after which only the first item set is kept.
 */
using System.Collections.Generic;
using UnityEngine;


public abstract class TITSMission
{


    public abstract string getStatus();
    public abstract string getStatusForMenu();
    public abstract bool precheck();
    public abstract bool check();
    public abstract string getCode();
    public abstract int getScore();
    public abstract int getScoreInGame();

    protected static TITSItemBag objective = null;

    /// <summary>
    /// Only the first objective set after clearObjective is kept; later calls are logged and
    /// ignored.
    /// </summary>
    public static void setObjective(TITSItemBag item)
    {
        if (objective != null)
        {
            Debug.LogWarningFormat(item, "[ENGINE] Mission item already set: {0}. Cannot add {1}.", objective, item);
            return;
        }
        objective = item;
    }

    public static void clearObjective()
    {
        objective = null;
    }

    public static bool objectiveExists()
    {
        return objective != null;
    }

    public virtual TITSItem getObjective()
    {
        return null;
    }

    /// <summary>
    /// With no objective, the default position is the origin.
    /// </summary>
    public virtual Position getObjectivePosition()
    {
        return Position.from(0, 0, 0);
    }
}


class TITSMission_Objective : TITSMission
{
    /// <summary>
    /// Distance to the objective, measured in check; -1 means it has not been measured yet.
    /// </summary>
    int distance = -1;

    public override string getStatus()
    {
        if (!objectiveExists())
            return "Found !!!";

        return objective.name + "@" + getObjectivePosition() + " not found (" + distance + ")";
    }

    public override string getStatusForMenu()
    {
        // The first menu request measures the distance.
        if (distance < 0) check();
        if (distance > 20)
        {
            return " (0.00%)";
        }
        // Worked example: a distance of 5 shows (20 - 5) * 5 = 75%; a distance of 20 shows 0%.
        return string.Format(" ({0:F2}%)", ((20 - distance) * 5f));
    }

    public override string getCode()
    {
        return "SEEK";
    }
    public override bool precheck()
    {
        if (objective == null)
        {
            return false;
        }

        return true;
    }
    public override bool check()
    {
        if (GameState.retrb("_win"))
        {
            return true;
        }

        if (objectiveExists())
        {
            // The distance is measured along the level from the player to the objective's parent
            // position; the mission stays open while the objective still exists.
            distance = LevelMap.getLevel().realDistance(TITSPlayer.getPosition(), TITSGame.getMission().getObjectivePosition());
            return false;
        }
        return true;
    }

    public override TITSItem getObjective()
    {
        return objective.getMissionItem();
    }

    public override Position getObjectivePosition()
    {
        return objective.getParent().getPosition();
    }

    public override int getScoreInGame()
    {
        // Worked example: turn 3 gives 105 - 15 = 90, and at distance 4 it gains 16 * 25 = 400,
        // for a total of 490. The turn part never drops below 0.
        int score = 105 - 5 * TITSGame.getTurn();
        if (score < 0) { score = 0; }
        if (distance < 20)
        {
            score += (20 - distance) * 25;
        }
        return score;
    }

    public override int getScore()
    {
        int score = 105 - 5 * TITSGame.getTurn();
        if (score < 0) { score = 0; }
        // A win, or an objective that no longer exists, adds 1500 in place of the distance bonus.
        if (check())
        {
            score += 1500;
        }
        else if (distance < 20)
        {
            score += (20 - distance) * 25;
        }
        return score;
    }
}

class TITSMission_Killall : TITSMission
{
    /// <summary>
    /// Monster count captured the first time the menu asks; it is the base for the percentage.
    /// </summary>
    int nb = -1;

    public override string getStatus()
    {
        return "" + TITSIMMonster.getCount() + " beast remain";
    }

    public override string getStatusForMenu()
    {
        if (nb < 0 && TITSIMMonster.getCount() < int.MaxValue) nb = TITSIMMonster.getCount();
        if (nb < 0)
        {
            return " (0.00%)";
        }
        // Worked example: 10 monsters at the start with 4 left gives (1 - 0.4) * 100 = 60%.
        return string.Format(" ({0:F2}%)", ((1 - (float)TITSIMMonster.getCount() / (float)nb) * 100));
    }

    public override string getCode()
    {
        return "KILL'EM ALL";
    }
    public override bool precheck()
    {
        if (objective != null)
        {
            return false;
        }

        return true;
    }
    public override bool check()
    {
        if (GameState.retrb("_win"))
        {
            return true;
        }

        if (TITSIMMonster.getCount() > 0)
        {
            return false;
        }
        return true;
    }


    public override int getScoreInGame()
    {
        // Every kill and every combo is worth 25.
        int score = 25 * TITSGame.getTotalKills();
        score += 25 * TITSGame.getTotalCombos();
        return score;
    }

    public override int getScore()
    {
        int score = 25 * TITSGame.getTotalKills();
        score += 25 * TITSGame.getTotalCombos();
        if (check())
        {
            score += 1500;
        }
        return score;
    }
}

class TITSMission_Explore : TITSMission
{
    int target = -1;
    List<Position> history = new List<Position>();

    public override string getCode()
    {
        return "EXPLORE";
    }

    public override string getStatus()
    {
        return "" + history.Count+"/"+target+" blocks visited";
    }

    public override string getStatusForMenu()
    {
        return string.Format(" ({0:F2}%)", ((float)history.Count/(float)target*100));
    }

    public override bool precheck()
    {
        if (objective != null)
        {
            return false;
        }

        //level must be large enough
        if(LevelMap.getLevel().getBlockCount() < 33)
        {
            return false;
        }

        // Worked example: 50 blocks give a target of floor(33.0) = 33 visited blocks. Levels under
        // 33 blocks reject this mission.
        target = Mathf.FloorToInt(LevelMap.getLevel().getBlockCount() * 0.66f);

        return true;
    }

    public override bool check()
    {
        // Each call to check records the player's current position, so visits are counted through
        // check.
        if (!history.Contains(TITSPlayer.getPosition()))
        {
            history.Add(TITSPlayer.getPosition());
        }

        if (GameState.retrb("_win"))
        {
            return true;
        }

        return (target <= history.Count);
    }

    public override int getScoreInGame()
    {
        int score = 55 * history.Count;
        // Each move costs 5 against the 55 earned per visited block, and the score is floored at
        // 0.
        score -= 5 * TITSGame.getTotalMoves();

        if (score < 0)
        {
            score = 0;
        }

        return score;
    }

    public override int getScore()
    {
        int score = 55 * history.Count;
        score -= 5 * TITSGame.getTotalMoves();

        if (score < 0)
        {
            score = 0;
        }

        // check also records the current position before the win test.
        if (check())
        {
            score += 1500;
        }
        return score;
    }
}
