using UnityEngine;

/// <summary>
/// A furniture that can be searched; its item bag is linked when the block is randomized.
/// </summary>
public class IMFurniture : InteractionManager
{
    private TITSItemBag bag;

    public void link(TITSItemBag bag)
    {
        this.bag = bag;
    }

    public TITSItemBag getItemBag()
    {
        return bag;
    }

    public override void onStared()
    {
        // Values read by the "%furniture-onstared" logic, as the game menu decides its search entry.
        GameState.store("__cansearch", !TITSGame.isInventoryFull() && !TITSPlayer.getBlock().hasMonsters());

        LogicItem.process(new LogicItem(transform, "%furniture-onstared"));
    }

    /**
     * search the player's block, this furniture first after the room bag
     **/
    public void search()
    {
        TITSPlayer.getBlock().search(this);
    }
}
