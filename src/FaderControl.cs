/*
 * Drives a full-screen fade renderer whose alpha eases toward a target each frame. fadeIn,
 * crossFade and fadeOut each set the target, then start a coroutine that waits _s seconds and runs
 * a single pending callback. crossFade also waits _d seconds and fades back out. Timing and alpha
 * are static, and one instance is kept in _this for the static API. Each entry point refuses,
 * returning false, while a fade runs or while a callback is still pending. While fading, it
 * reports the UI layer as disabled to Controller.
 */
using UnityEngine;
using System.Collections;

public class FaderControl : MonoBehaviour {

	static bool trace = false;

	/// <summary>
	/// Delay between the fade-in callback and the fade-out in a cross fade, set by setSpeed.
	/// </summary>
	static float _d = 0f; 
	static float _s = 1f; //speed

	static float _targetalpha = 0f;
	static float _alpha = 0f;
	static float _alpha_vel = 0f;

	static FaderControl _this;

	bool fading = false;
	bool crossfading = false;

	Renderer _r;

	System.Action _c;

	public static bool exists(){
		return _this != null;
	}

	void Awake(){
		if(_this){
            Debug.LogError(this+" should be a singleton!");
        }
		if( trace )
			Debug.Log("Initializing fader");
        // Static fields outlive the previous instance, so Awake resets all timing and alpha state
        // for the new one.
        _this = this;
		_r = GetComponent<Renderer>();
		crossfading = fading = false;

		crossfading = false;
		fading = false;
		
		_s = 1f;//speed
		_d = 0f;//delay

		_targetalpha = 0f;
		_alpha = 0f;
		_alpha_vel = 0f;

		_r.sortingOrder = 99;

		// While fading, this layer control returns DISABLED, otherwise UNDEFINED.
		Controller.addLayerControl( () => isFading() ? VRUI_LAYER.DISABLED : VRUI_LAYER.UNDEFINED );
	}

	/// <summary>
	/// Stops pending coroutines and drops the callback without running it, leaving the screen to
	/// snap clear because alpha is set straight to 0.
	/// </summary>
	public static void abort(){
		_this.StopAllCoroutines();
		_this._c = null;
		_this.crossfading = 
		_this.fading = false;

		_s = 1f;//speed
		_d = 0f;//delay

		_targetalpha = 0f;
		_alpha = 0f;
		_alpha_vel = 0f;
	}

	void Update(){

		// The smoothing time is half the fade duration, so alpha is close to the target by the
		// time the coroutine's _s wait ends.
		_alpha = Mathf.SmoothDamp(_alpha, _targetalpha, ref _alpha_vel, _s/2f);
		updatealpha(_alpha);
		// The renderer is switched off when nearly transparent, below 0.0001.
		_r.enabled = _alpha>=0.0001f;
	}

	void updatealpha(float a){
		_r.material.color = _r.material.color.cloneWithAlpha(a);
	}

	public static bool isFading(){
		return _this!=null && _this.fading;
	}

	public static void setSpeed(float f){
		setSpeed(f, 0f);
	}

	public static void setSpeed(float f, float d){
		_s = f;
		_d = d;
	}

	IEnumerator cross(){
		// Waits the full fade-in time before running the callback, so the callback runs with the
		// screen covered.
		yield return new WaitForSeconds(_s);
		if( trace )
			Debug.Log ("onFadeInOver");
		trigger();
		// Only a cross fade continues to the fade-out. A plain fade-in ends here with the screen
		// left opaque.
		if( crossfading ){
			yield return new WaitForSeconds(_d);
			_targetalpha = 0f;
			updatealpha(1f);
			if( trace )
				Debug.Log ("onCoroutine (cross-fadeout)");
			StartCoroutine(fout());
		} else {
			fading = false;
		}
	}

	IEnumerator fout(){
		yield return new WaitForSeconds(_s);
		if( trace )
			Debug.Log ("onFadeOutOver");
		trigger();
		fading = false;
	}

	/// <summary>
	/// Returns true when the fade started, false when it was refused.
	/// </summary>
	public static bool fadeIn(){
		return fadeIn(null);
	}

	public static bool fadeIn(System.Action c){
		if( trace )
			Debug.Log ("onFadeInStart");
		if( _this.fading ){
			if( trace )
				Debug.LogWarning("IN: Fade already in progress");
			return false;
		}
		if(_this._c != null){
			if( trace )
				Debug.LogWarning("Action pending. Aborting.");
			return false;
		}
		_this._c = c;
		_this._fadeIn();
		return true;
	}

	void _fadeIn(){
		fading = true;
		
		

		crossfading = false;

		_targetalpha = 1f;


		if( trace )
			Debug.Log ("onCoroutine (fadein-cross)");
		StartCoroutine(cross());
	}

	public static bool crossFade(System.Action c){
		if( trace )
			Debug.Log ("onCrossfadeStart");
		if( _this.fading ){
			if( trace )
				Debug.LogWarning("CROSS: Fade already in progress");
			return false;
		}
		if(_this._c != null){
			if( trace )
				Debug.LogWarning("Action pending. Aborting.");
			return false;
		}
		_this._c = c;
		_this._crossfade();
		return true;
	}

	void _crossfade(){
		fading = true;

		crossfading = true;

		_targetalpha = 1f;


		if( trace )
			Debug.Log ("onCoroutine (cross)");
		StartCoroutine(cross());
	}

	public static bool fadeOutFromBlack(System.Action a){
		// black is refused during a fade, but so is fadeOut, so the fade-out then returns false as
		// well.
		black();
		return fadeOut(a);
	}

	public static bool fadeOutFromBlack(){
		black();
		return fadeOut();
	}

	public static bool fadeOut(){
		return fadeOut(null);
	}

	public static bool fadeOut(System.Action c){
		if( trace )
			Debug.Log ("onFadeOutStart");
		if( _this.fading ){
			if( trace )
				Debug.LogWarning("OUT: Fade already in progress");
			return false;
		}
		if(_this._c != null){
			if( trace )
				Debug.LogWarning("Action pending. Aborting.");
			return false;
		}
		_this._c = c;
		_this._fadeOut();
		return true;
	}

	void _fadeOut(){
		fading = true;

		_targetalpha = 0f;


		if( trace )
			Debug.Log ("onCoroutine (fadeout)");
		StartCoroutine(fout());
	}

	/// <summary>
	/// Makes the screen opaque at once by setting both current and target alpha to 1, with no
	/// easing.
	/// </summary>
	public static bool black(){
		if( _this.fading ){
			if( trace )
				Debug.LogWarning("BLACK: Fade already in progress");
			return false;
		}
		_this._black();
		return true;
	}

	void _black(){
		updatealpha(1f);
		_alpha = _targetalpha = 1f;
	}

	void trigger(){
		if(_c!=null){
			// The callback runs before _c is cleared and while fading is still true, so starting
			// another fade from inside it is refused.
			_c();
			_this._c = null;
		}
	}

}
