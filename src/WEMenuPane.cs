/*
 * A panel whose action pops the current screen, drawn from the MenuPane prefab 0.1 higher.
 */
using UnityEngine;

[System.Obsolete]
public class WEMenuPane : WEMenuItem {
	public WEMenuPane (string title, string description) : base (title, description, ()=>{WEMenuControl.unstack ();})
	{
	}
	
	public override void draw (WEMenuScreen screen, Vector3 offset)
	{
		base.draw ("MenuPane", screen, offset + Vector3.up*0.1f);
	}
}
