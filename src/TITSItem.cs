using UnityEngine;

/// <summary>
/// Item asset: gear and weapons are equipped (their AP and HP add to the profile while equipped),
/// consumables are used up (their AP and HP are restored once).
/// </summary>
[CreateAssetMenu(menuName = "Item", fileName = "Item_000")]
public class TITSItem : ScriptableObject
{
    public enum ITEM_KIND
    {
        GEAR = 0,
        WEAPON = 1,
        CONSUMABLE = 2
    }

    [SerializeField]
    protected ITEM_KIND kind = ITEM_KIND.GEAR;
    [SerializeField]
    [Range(0, 2)]
    protected byte hands = 1;
    [SerializeField]
    protected bool light = false;
    [SerializeField]
    protected bool smashdoors = false;

    // HIT, TGT and DMG start at 1 (one strike, roll 0..1, one damage)
    [SerializeField]
    protected byte ap = 0;
    [SerializeField]
    protected byte hp = 0;
    [SerializeField]
    protected byte hit = 1;
    [SerializeField]
    protected byte tgt = 1;
    [SerializeField]
    protected byte dst = 0;
    [SerializeField]
    protected byte dmg = 1;
    [SerializeField]
    protected byte noise = 0;

    [SerializeField]
    protected Sprite sprite;
    [SerializeField]
    protected Sprite activesprite;


    public bool canBeEquipped()
    {
        return kind != ITEM_KIND.CONSUMABLE;
    }

    public bool canBeUsed()
    {
        return kind == ITEM_KIND.CONSUMABLE;
    }

    public bool isWeapon()
    {
        return kind == ITEM_KIND.WEAPON;
    }

    public bool canLight()
    {
        return light;
    }

    public bool canSmashDoors()
    {
        return smashdoors;
    }

    public bool restoresHP()
    {
        return canBeUsed() && hp > 0;
    }

    public bool is2Hands()
    {
        return hands >= 2;
    }

    public int getRequiredHands(TITSPlayerProfile profile)
    {
        return hands;
    }

    public byte APCount() { return ap; }
    public byte HPCount() { return hp; }
    public byte HITCount() { return hit; }
    public byte TGTCount() { return tgt; }
    public byte DSTCount() { return dst; } // reach in blocks along a corridor, 0 is melee
    public byte DMGCount() { return dmg; }
    public byte ATKNoise() { return noise; }

    /**
     * consume the item: restores its HP and AP
     **/
    public void use()
    {
        for (int i = 0; i < hp; i++)
            TITSGame.restoreHP();

        for (int i = 0; i < ap; i++)
            TITSGame.restoreAP();
    }

    public Sprite getSprite()
    {
        return sprite;
    }

    public Sprite getActiveSprite()
    {
        return activesprite != null ? activesprite : sprite;
    }

    /**
     * set the inventory slot showing this item: label and hints
     **/
    public void setup(IMScripted slot)
    {
        bool equipped = TITSGame.isEquipped(this);

        slot.changeLabel("$" + name.ToLower());
        slot.lefthint = canBeEquipped() ? (equipped ? "$unequip" : "$equip") : "$use";
        slot.righthint = equipped ? null : "$drop";
    }
}
