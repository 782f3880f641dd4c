/*
 * Holds a monster type's prefab and stats. A hit lands when its value reaches constitution, and
 * damage downs the monster when it reaches stamina. A weapon can kill a monster only if its hit
 * and damage counts meet both thresholds.
 */
using UnityEngine;

public class TITSMonsterProfile : ScriptableObject
{
    public static class CONF
    {
        public static readonly string PROFILE0 = "undead-profile0";
        public static readonly string PROFILE1 = "undead-profile1";
        public static readonly string PROFILE2 = "undead-profile2";

        public static readonly float OSCILLATION_RATE = 0.5f;
    } // CONF

    protected static readonly bool DEBUG = false;

    [SerializeField]
    protected GameObject prefab;
    [SerializeField]
    [Range(0, 5)]
    protected byte priority = 1;
    [SerializeField]
    protected byte constitution = 1;
    [SerializeField]
    protected byte stamina = 1;
    [Range(0, 1)]
    [SerializeField]
    protected float climbchance = 0.1f;
    [Range(0, 1)]
    [SerializeField]
    protected float doorchance = 0.1f;


    public GameObject getPrefab()
    {
        return prefab;
    }

    public bool canKill(TITSItem item)
    {
        if (!item.isWeapon()) return false;

        // Both weapon counts must reach the profile's thresholds; for example, constitution 2 and
        // stamina 3 need HIT >= 2 and DMG >= 3.
        if (item.HITCount() < constitution) return false;

        if (item.DMGCount() < stamina) return false;

        return true;
    }

    public int killBonus()
    {
        // The bytes are promoted to int, so 3 * 4 gives 12 and the largest possible product,
        // 65025, cannot overflow.
        return stamina * constitution;
    }

    public bool hit(byte hit)
    {
        // Equality counts: a hit of 2 against constitution 2 lands.
        if (hit >= constitution)
        {
            if (DEBUG)
                Debug.Log(name + " hit (" + hit + ">=" + constitution + ")");
            return true;
        }

        if (DEBUG)
            Debug.Log(name + " miss (" + hit + "<" + constitution + ")");
        return false;
    }

    public bool dmg(byte dmg)
    {
        if (dmg >= stamina)
        {
            if (DEBUG)
                Debug.Log(name + " down (" + dmg + ">=" + stamina + ")");
            return true;
        }

        if (DEBUG)
            Debug.Log(name + " resists (" + dmg + "<" + stamina + ")");
        return false;
    }

    public byte getPriority()
    {
        return priority;
    }

    public float getClimbChance()
    {
        return climbchance;
    }

    public float getPassDoorChance()
    {
        return doorchance;
    }
}
