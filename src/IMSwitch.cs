/*
 * Marks an InteractiveObject ready only while this object's renderer is visible to some camera. It
 * calls setReady just when visibility changes, not every frame.
 */
using UnityEngine;

public class IMSwitch : MonoBehaviour {

	public InteractiveObject target;
	Renderer _r;
	bool visible;

	static bool trace = true;

	void Awake(){
		// Starts not ready, so the target stays inactive until the first visible frame.
		target.setReady(false);
		_r = GetComponent<Renderer>();
	}

	void Update(){
		if( _r.isVisible && !visible ){
			visible = true;
			target.setReady(visible);
			if(trace)
				Debug.Log("enabling: "+target.name);
		} else if( !_r.isVisible && visible ){
			visible = false;
			target.setReady(false);
			if(trace)
				Debug.Log("disabling: "+target.name);
		}
	}
}
