/*
 * Close button of the item view: staring at it plays a sound, releases control and hides the shown
 * item.
 */
using UnityEngine;
using System;

public class ItemViewClose : InteractionManager {
  
  public AudioClip hover;
  public AudioClip activate;

  protected override void onAwake()
  {
    setlabel(String.Empty);
  }


  public override void onControl()
  {
    APIGateway.sfxplay(hover);
  }

  public override string getDirectHint()
  {
    return "Close";
  }

  public override void onStared()
  {
    APIGateway.sfxplay(activate);
    manager.forceRelease();
    AugmentedPlayerManager.hideItem();
  }
}
