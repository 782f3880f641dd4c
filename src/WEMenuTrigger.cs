/*
 * A menu button activated by gaze. Looking at it shows the two stare cubes beside it, and gaining
 * control plays the hover sound. Releasing hides the cubes. A completed stare plays the activate
 * sound, releases control and runs the action set by WEMenuItem.draw.
 */
using UnityEngine;

/// <summary>
/// Trigger showed within WEMenu. It is an interactive object (IO) with specific appearance whilst
/// being gazed upon.
/// </summary>
public class WEMenuTrigger : InteractiveObject
{
	private System.Action c;
	public AudioClip hover;
	public AudioClip activate;
	
	private Renderer c1r;
	private Renderer c2r;
	
	public void setAction (System.Action action)
	{
		c = action;
	}

    #region InteractiveObject
    public override string getIOId()
    {
        return ToString();
    }

    protected override void ioStart()
	{
		// The stare cubes are optional, but when Cube-stare1 exists, Cube-stare2 must exist beside
		// it.
		if(transform.parent.FindChild ("Cube-stare1") != null)
		{
			c1r = transform.parent.FindChild ("Cube-stare1").GetComponent<Renderer>();
			c2r = transform.parent.FindChild ("Cube-stare2").GetComponent<Renderer>();
		}
		
		setDistance (1.5f);
		setStareTime (STARE_TIME.FAST);
		// GAME_MENU matches the layer that WEMenuControl reports while a screen is shown.
		vruiLayer = VRUI_LAYER.GAME_MENU;
	}

	protected override void onRelease()
	{
		if(c1r != null) 
		{
			c1r.enabled = false;
		}
		if(c2r != null) 
		{
			c2r.enabled = false;
		}
	}

	protected override void onControl ()
	{		
		APIGateway.sfxplay(hover);
	}

	protected override void onLook (long ms)
	{
		if(c1r != null) 
		{
			c1r.enabled = true;
		}
		if(c2r != null) 
		{
			c2r.enabled = true;
		}
	}
	
	protected override void onStared()
	{		
		trigger();
	}
	
	public void trigger()
	{		
		APIGateway.sfxplay(activate);
		InteractiveObject.releaseControl (this);
		c();
	}
	
	//Destroy
	void OnDestroy()
	{
		// Removes this trigger from the interactive object registry when its panel is destroyed.
		unregister();
	}
    #endregion

    #region Hints
    public override string getLeftHint()
    {
        return null;
    }

    public override string getRightHint()
    {
        return null;
    }

    public override string getTopHint()
    {
        return null;
    }

    public override string getDirectHint()
    {
        return null;
    }

    public override string getSightHint()
    {
        return null;
    }
    #endregion
}
