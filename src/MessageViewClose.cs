/*
 * Close button of the message view: staring at it plays a sound and hides the message, without
 * releasing control.
 */
using UnityEngine;
using System;

public class MessageViewClose : InteractionManager {
  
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
    AugmentedPlayerManager.hideMessage();
  }
}
