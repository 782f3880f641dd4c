/*
 * Turns a renderer on or off from a tri-state setting stored under "PrefControlledBehaviour_" plus
 * key. enableByDefault applies when the setting is DEFAULT, and enable writes the choice back to
 * the settings.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[System.Obsolete]
public class PrefControlledRenderer : MonoBehaviour {

	static bool trace = true;

	public Renderer component;

	public string key;

	public bool enableByDefault = true;

	public void enable(bool b){
		// Saves the choice as YES or NO, so the same state is read back in Start next time.
		GameSettings.setProperty("PrefControlledBehaviour_"+key, b?BOOL3.YES:BOOL3.NO);
		component.enabled = b;
	}

	public bool isEnabled(){
		return component.enabled;
	}

	void Awake(){
		if(component == null)
			component = GetComponent<Renderer>();
	}

	void Start(){
		string pk = "PrefControlledBehaviour_"+key;
		BOOL3 k = GameSettings.getProperty(pk);
		if(trace)
			Debug.Log(pk+"."+k);

		// Any BOOL3 value other than the three cases leaves the renderer as it is.
		switch( k ){
			case BOOL3.NO: component.enabled = false;
				break;
			case BOOL3.YES: component.enabled = true;
				break;
			case BOOL3.DEFAULT: component.enabled = enableByDefault;
				break;
		}
	}

}
