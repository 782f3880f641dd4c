/*
 * A menu entry with a title, a description and an action. It is drawn as a prefab instance under
 * its screen's root, and the WEMenuTrigger child receives the action. remove destroys that
 * instance.
 */
using UnityEngine;

/// <summary>
/// An element composing WEMenuScreen.
/// </summary>
[System.Obsolete]
public class WEMenuItem : WEMenuElement
{
	public string t;
	protected string d;
	
	protected System.Action a;
	
	private TextMesh tm;
	private WEMenuScreen _s;
	
	protected GameObject go;
	
	//Constructors
	public WEMenuItem(string title, string description, System.Action action){
		t = title;
		a = action;
		d = description;
	}	
	
	[System.Obsolete]
	public WEMenuItem(string title, string description, Callable action){
		t = title;
		// Only the delegate held in action.a is kept.
		a = action.a;
		d = description;
	}

	/// <summary>
	/// Leaves the action null for subclasses to assign before draw.
	/// </summary>
	protected WEMenuItem(string title, string description)
	{
		t = title;
		d = description;
	}
	
	//Draw bricket and label/action at given point in current space
	protected virtual void draw(string prefab, WEMenuScreen screen, Vector3 offset)
	{
		_s = screen;
		
		go = APIGateway.UnityGetInstance(prefab);
        // The screen root must already be set, which WEMenuScreen.draw does before drawing any
        // element.
        go.transform.SetParent(_s.getScreenRoot());

		go.transform.localPosition = offset;
		go.transform.localRotation = Quaternion.identity;
		go.transform.FindChild("Text-title").GetComponent<TextMesh>().text = t;
		go.transform.FindChild("Text-description").GetComponent<TextMesh>().text = d;
		go.GetComponentInChildren<WEMenuTrigger>().setAction (a);
	}
	
	public virtual void draw(WEMenuScreen screen, Vector3 offset)
	{
		draw ("MenuPanel", screen, offset);
	}
	
	public void remove()
	{
		GameObject.Destroy (go);
		_s = null;
		go = null;
	}
}
