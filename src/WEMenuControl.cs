/*
 * Keeps a single static stack of WEMenuScreen objects and shows its top screen under a root
 * parented to the player. stack, unstack and clear queue their changes through SceneUtils.runIn
 * with a 0.2 delay and play the 360 animation when a screen is already shown. Init builds the
 * objects on the first stack. Update refreshes the top screen and counter-rotates the menu so it
 * keeps the yaw recorded when it was anchored.
 */
using UnityEngine;

/// <summary>
/// Control of elements composing the menu.
/// It is a game object with a MonoBehaviour uniquely existing under the camera to 
/// facilitate managing it
/// </summary>
[System.Obsolete]
public class WEMenuControl : MonoBehaviour{
	private static WEMenuControl _this = null;
	private static Animation _anim = null;
	
	private static WEMenuScreen _c = null;
	
	private static GameObject go = null;
	private static GameObject menuroot = null;
	
	/// <summary>
	/// Replaces the top screen by popping it, when one is shown, and pushing the new one.
	/// </summary>
	public static void restack(WEMenuScreen ms)
	{
		unstack ();
		stack (ms);
	}
	
	public static void stack (WEMenuScreen ms)
	{
		if (_this == null) 
		{
			WEMenuControl.Init();
		}
		
		// Anchoring happens only for the first screen: the menu is parented to the player at the
		// camera's local position lowered by 0.08, and the player's yaw is recorded.
		if(Controller.isInstanciated() && _c == null)
		{
			go.transform.SetParent(Controller.getPlayerTransform());
			go.transform.localRotation = Quaternion.identity;		
			go.transform.localPosition = Controller.getCameraTransform().localPosition + offset;
			_y = Controller.getPlayerTransform().localEulerAngles.y;
		}
		
		SceneUtils.instance.runIn(0.2f, () =>
        {
            // Only the top screen ever has drawn objects, because the one below is cleared before
            // each push.
            if (_c != null) _c.clear();
			_c = ms.stack (_c);
			_c.draw(_this);
            return;
        });
		
		if (_c != null) 
		{
			_anim.Play ("360");
		}
	}	
	
	[System.Obsolete]
	public static bool isActive(){
		return _c != null;
	}
	
	public static void unstack()
	{
		if (_c != null) 
		{
			SceneUtils.instance.runIn(0.2f, () =>
			{
				// An earlier pop or clear may have emptied the stack meanwhile.
				if (_c == null) return;
				_c.clear ();
				_c = _c.previous ();
				if(_c != null) _c.draw(_this);
				return;
			});
			
			_anim.Play ("360");
		}
	}
	
	public static void clear()
	{
		SceneUtils.instance.runIn(0.2f, () => 
		{
			clearFast();
		});
		if (_c != null)
		{ 
			_anim.Play("360"); 
		}
	}
	
	protected static void clearFast()
	{
		if (_c != null)
		{
			_c.clear ();			
			_c = null;
		}
	}
	
	public Transform getMenuRoot()
	{
		return menuroot.transform;
	}
	
	
	//Offset
	private static Vector3 offset = new Vector3(0,-0.08f,0);
	private static float _y;
	private static Vector3 rroot = Vector3.zero;

	private static void Init()
	{		
		if (_this != null) 
		{
			Debug.LogError(_this+" must be a singleton!");
			return;
		}
		
		go = new GameObject("wemenu");

		menuroot = new GameObject("root");
		menuroot.transform.SetParent(go.transform);
		
		
		_this = go.AddComponent<WEMenuControl>();
		_anim = menuroot.AddComponent<Animation>();
		
		_anim.AddClip(APIGateway.UnityGetObject("360") as AnimationClip, "360");
		_anim.playAutomatically = false;
		
		// The menu layer is reported only while a screen is shown.
		Controller.addLayerControl (() => _c != null ? VRUI_LAYER.GAME_MENU : VRUI_LAYER.NONE);
	}
	
	void OnDestroy()
	{
		clearFast ();
	}
	
	void Update ()
	{
		if (_c != null){
			_c.refresh ();

			//Orbit (only once anchored to the player)
			if (transform.parent == null) return;
			// Anchored at yaw 30 with the player turned to 90, the local yaw becomes -60 and the
			// menu stays at 30 in world space.
			rroot.y = _y-transform.parent.localEulerAngles.y;
			transform.localEulerAngles = rroot;
		}
	}
}
