/*
 * Defines a menu screen as a title plus a column of items, linked to the screen beneath it. Also
 * defines an item whose active cube follows a boolean test, and a title that can't be activated.
 * WEMenuScreen.draw takes the menu root from WEMenuControl, then lays the items out centred
 * vertically. clear removes every drawn object, while refresh updates only the items.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A stack of elements to view in the menu.
/// </summary>
[System.Obsolete]
public class WEMenuScreen {
	
	private WEMenuScreen _p;
	
	//Elements
	private WEMenuTitle mt;
	private WEMenuItem[] mi;

	private Transform sc;
	
	public WEMenuScreen(WEMenuTitle menutitle, WEMenuItem[] items)
    {
		mt = menutitle;
		mi = items;
	}


    /// <summary>
    /// Links the given screen as the one below and returns this screen as the new top.
    /// </summary>
    public WEMenuScreen stack (WEMenuScreen ms)
	{
		_p = ms;
		return this;
	}
	
	//Offsets
	private static Vector3 tt_offset = new Vector3(-0.3f, 0, 0.8f);
	private static Vector3 offset = new Vector3(0, 0, 0.8f);
	private static Vector3 dyn_offset = Vector3.up;
	
	private static float c_offset = 0.12f;
	//Draw the element of this screen
	public void draw(WEMenuControl control)
	{
		sc = control.getMenuRoot ();
		mt.draw(this, tt_offset);
		for (int i=0; i<mi.Length; i++)
        {
			WEMenuItem me = mi[i];
			// Items sit 0.12 apart, centred on offset: with three items, index 0 gets factor -1
			// and moves up 0.12, index 1 stays put, and index 2 moves down 0.12.
			me.draw(this, offset - dyn_offset * c_offset*(-0.5f*(mi.Length-1)+i));
		}
	}
	
	//Stack it
	public WEMenuScreen previous()
	{
		return _p;
	}
	
	//Remove elements
	public void clear()
	{
		mt.remove();
		for (int i=0; i<mi.Length; i++)
        {
			WEMenuItem me = mi[i];
			me.remove();
		}
		
		sc = null;
	}
	
	public Transform getScreenRoot()
	{
		return sc;
	}
	
	public void refresh()
	{
		for (int i=0; i<mi.Length; i++)
        {
			mi[i].refresh();
		}
	}	
}

[System.Obsolete]
public class WEMenuSelectableItem : WEMenuItem {
	private GameObject litcube;
	private System.Func<bool> _test;
	
	public WEMenuSelectableItem (string title, string description, System.Action action, System.Func<bool> isactive) : base (title, description, action) 
	{	
		_test = isactive;
	}
	
	/// <summary>
	/// The action toggles the parameter, and the active cube shows its enabled state.
	/// </summary>
	public WEMenuSelectableItem (string title, string description, GameParameter.BoolGameParameter p) : base (title, description) 
	{	
		_test = p.isEnabled;
        a = ()=> {p.switchValue (); return;};
	}

	/// <summary>
	/// Toggles the parameter first, then runs the extra action.
	/// </summary>
	public WEMenuSelectableItem (string title, string description, System.Action action, GameParameter.BoolGameParameter p) : base (title, description) 
	{	
		_test = p.isEnabled;
		a = ()=>{
			p.switchValue();
			action();
		};
	}
	
	public override void draw (WEMenuScreen screen, Vector3 offset) 
	{
		base.draw (screen, offset);
		
		// Cube-active is lit exactly when the test returns true, and it is rechecked on each
		// refresh.
		go.transform.FindChild("Cube-active").GetComponent<MeshRenderer>().enabled = _test ();
	}
	
	public override void refresh ()
	{
		go.transform.FindChild("Cube-active").GetComponent<MeshRenderer>().enabled = _test ();
	}
}

/// <summary>
/// The title of the screen.
/// It is not interactive.
/// </summary>
[System.Obsolete]
public class WEMenuTitle : WEMenuItem {	
	protected static Vector3 rot = new Vector3(0, 0, 90);
	
	public WEMenuTitle (string title, string description) : base (title, description, (System.Action)null)
	{
	}
	
	public override void draw(WEMenuScreen screen, Vector3 offset) 
	{
		//Draw Base panel
		base.draw(screen, offset);
			
		//The rotation change the orientation of the text
		go.transform.Rotate(rot);
		// The trigger is disabled and the Activator hidden, so the title can't be activated.
		go.GetComponentInChildren<WEMenuTrigger>().enabled = false;		
		go.transform.FindChild("Activator").GetComponent<Renderer>().enabled = false;
	}
}
