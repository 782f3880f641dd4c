using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Character asset. The game plays on a copy (TITSGame.newgame), so levelup only changes the copy.
/// </summary>
[CreateAssetMenu(menuName = "Player Profile", fileName = "PlayerProfile_000")]
public class TITSPlayerProfile : ScriptableObject
{
    public enum PLAYER_SPECIAL
    {
        VISION,      // listening at a door always succeeds
        OMNI,        // listening at a door always succeeds
        WARRIOR,     // may equip more than one weapon
        VELVETGLOVE, // noise below 5 ignored, above 10 halved
        VAMPIRE,     // a kill with the Katana may steal a life point
        THIEF,       // picks a lock for one action, always succeeds
        LOCKSMITH,   // picks a lock for two actions, always succeeds
        NEO          // door knobs do not report the beasts of its block
    }

    public static class CONF
    {
        public static readonly int LEVEL_XP = 10; // experience needed per level
    }

    [SerializeField]
    protected string playername = "Nobody";
    [SerializeField]
    protected string description = string.Empty;
    [SerializeField]
    protected GameObject prefab;
    [SerializeField]
    protected byte lifepoints = 3;
    [SerializeField]
    protected byte actions = 3;
    [SerializeField]
    protected byte hands = 2;
    [SerializeField]
    protected float height = 1.7f;
    [SerializeField]
    protected List<TITSItem> items = new List<TITSItem>();
    [SerializeField]
    protected List<PLAYER_SPECIAL> specials = new List<PLAYER_SPECIAL>();

    // experience of this game
    private int strength, skill, stamina;


    public string getName()
    {
        return playername;
    }

    public string getDescription()
    {
        return description;
    }

    public GameObject getPrefab()
    {
        return prefab;
    }

    public float getHeight()
    {
        return height;
    }

    public int getHandCount()
    {
        return hands;
    }

    public List<TITSItem> getItems()
    {
        return items;
    }

    public bool hasSpecial(PLAYER_SPECIAL s)
    {
        return specials.Contains(s);
    }

    /**
     * life points, with the HP of the equipped items
     **/
    public int getLifePoints()
    {
        int n = lifepoints;
        foreach (TITSItem i in TITSGame.getEquippedItems())
            n += i.HPCount();
        return n;
    }

    /**
     * actions per turn, with the AP of the equipped items
     **/
    public int getActionsPerTurn()
    {
        int n = actions;
        foreach (TITSItem i in TITSGame.getEquippedItems())
            n += i.APCount();
        return n;
    }

    /**
     * gain experience; each LEVEL_XP of strength gives a life point, of skill an action per turn,
     * of stamina restores a life point
     **/
    public void levelup(byte strength, byte skill, byte stamina)
    {
        lifepoints += levels(ref this.strength, strength);
        actions += levels(ref this.skill, skill);

        for (int i = levels(ref this.stamina, stamina); i > 0; i--)
            TITSGame.restoreHP();
    }

    private byte levels(ref int xp, byte gain)
    {
        int l = xp / CONF.LEVEL_XP;
        xp += gain;
        l = xp / CONF.LEVEL_XP - l;

        if (l > 0)
            TITSGame.log(string.Format("{0} levels up", playername));

        return (byte)l;
    }
}
