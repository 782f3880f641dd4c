using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Items hidden in a room or a furniture. The asset is a template: each game block gets its own
/// copy through instanciateBag. A bag holding the mission item is the SEEK objective until the item
/// is found.
/// </summary>
[CreateAssetMenu(menuName = "Item Bag", fileName = "ItemBag_000")]
public class TITSItemBag : ScriptableObject
{
    [SerializeField]
    protected List<TITSItem> items = new List<TITSItem>();
    [Range(0, 1)]
    [SerializeField]
    protected float chance = 1f; // chance of each item to be in the copy
    [SerializeField]
    protected TITSItem missionitem; // found first

    private TITSGameBlock parent;


    /**
     * copy of the template (an empty bag if null) for a block of the level
     **/
    public static TITSItemBag instanciateBag(TITSGameBlock parent, TITSItemBag template)
    {
        TITSItemBag bag = template == null ? CreateInstance<TITSItemBag>() : Instantiate(template);

        bag.parent = parent;
        bag.items = bag.items.FindAll((TITSItem i) => RandomManager.fetchbool(bag.chance));

        // a single objective per level: other mission bags lose their mission item
        if (bag.isMission())
        {
            if (TITSMission.objectiveExists())
                bag.missionitem = null;
            else
                TITSMission.setObjective(bag);
        }

        return bag;
    }

    /**
     * take an item out of the bag (null if empty); taking the mission item fulfills the objective
     **/
    public TITSItem search()
    {
        TITSItem i = missionitem;

        if (i != null)
        {
            missionitem = null;
            TITSMission.clearObjective();
            return i;
        }

        if (items.Count < 1)
            return null;

        i = items[0];
        items.RemoveAt(0);
        return i;
    }

    public void add(TITSItem item)
    {
        items.Add(item);
    }

    public bool isMission()
    {
        return missionitem != null;
    }

    public TITSItem getMissionItem()
    {
        return missionitem;
    }

    public TITSGameBlock getParent()
    {
        return parent;
    }
}
