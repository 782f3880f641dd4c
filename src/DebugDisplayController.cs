/*
 * Shows a debug overlay on a child TextMesh with frame rate and the three most recent log
 * messages, and only in builds where the "__alphabuild" flag is set. One instance is registered
 * statically so that the static setVisible and Switch can reach it. The log hook is attached only
 * while the overlay is active. The text is rebuilt every 0.2 seconds and skipped while hidden.
 */
using UnityEngine;
using System.Collections;

public class DebugDisplayController : MonoBehaviour {

	public string fps = "---";
	public string pps = "---";
	public string axs = "---";
	public string log0 = "---";
	public string log1 = "---";
	public string log2 = "---";

	private TextMesh tm;

	public bool enableAtStart;
	static bool active;

	/// <summary>
	/// Set in Awake; static calls go through it, so the component must be awake before setVisible
	/// or Switch is called.
	/// </summary>
	static DebugDisplayController _this = null;
    void Awake(){ 
        if(_this){
            Debug.LogError(this+" should be a singleton!");
        }
        _this = this;
    }

    void Start(){
    	// Without the flag the whole object is destroyed before the refresh loop or the log hook
    	// starts.
    	if( !GameState.retrb("__alphabuild") ){
    		Destroy(gameObject);
    		return;
    	}
    	tm = GetComponentInChildren<TextMesh>();
    	StartCoroutine( refresh() );
    	setVisible( enableAtStart );
    }

    void OnEnable()
    {
    	// The handler is added only when active, so enabling the component while hidden doesn't
    	// capture log messages.
    	if(active)
	        Application.logMessageReceived += HandleLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= HandleLog;
    }

    public static void setVisible(bool v){
    	active = v;
    	if(active)
    		_this.OnEnable();
    	else
	    	_this.OnDisable();
    	if( _this )
    		_this.tm.gameObject.SetActive( v );
    }

    public static void Switch(){
    	active = !active;
    	setVisible( active );
    }

    IEnumerator refresh(){

    	// Each pass waits 0.2 s and then starts a fresh copy of itself, which keeps the loop
    	// running without a while loop.
    	yield return new WaitForSeconds(0.2f);

    	if( active ){

	    	fps = FPSCalc.fps;
			pps = PPSCalc.pps;

			// Shows the FPS line first, then in smaller text log2, log1 and log0, so the oldest
			// message is on top.
			tm.text = string.Format(
				"{0}\n<size=16>{5}\n{4}\n{3}</size>", 
				fps, pps, Controller.getAxisProcessDebug(),
				log0, log1, log2
				);

	    }

    	StartCoroutine( refresh() );

    }

    void HandleLog(string message, string stackTrace, LogType type)
    {
    	// Shifts the three slots down before storing the new message, so only the last three
    	// survive.
    	log2 = log1;
    	log1 = log0;
        log0 = message;
    }

}
