/*
 * Mirrors the game's active item. Each frame it compares its item to the active one and, on a
 * change, relabels itself and takes the accepted event kind from the item. Left and right tilts
 * and their hints are delegated to that item.
 */
using UnityEngine;
using System;

public class ItemViewManager : InteractionManager
{
  
  protected GameItems.Item item;

  public AudioClip hover;
  private void Update()
  {
    if (item != GameItems.getActiveItem())
    {
      this.reset();
    }
  }

  protected void reset()
  {
    this.item = GameItems.getActiveItem();
    // With no active item nothing is accepted and the label is emptied.
    if (item == null)
    {
      this.manager.activeEvent = InteractiveObject.EVENT_ACCEPT.NONE;
      setlabel(String.Empty);
      return;
    }
    setlabel(item.getName());
    this.manager.activeEvent = item.kind();
  }


  public override void onControl()
  {
    APIGateway.sfxplay(hover);
    this.reset();
  }

  public override string getLeftHint()
  {
    return this.item.getPrimaryHint();
  }

  public override void onLeftTilt()
  {
    this.item.pprocess(manager);
  }

  public override string getRightHint()
  {
    return this.item.getSecondaryHint();
  }

  public override void onRightTilt()
  {
    this.item.sprocess(manager);
  }

}
