/*
 * Acts as a single scene controller that, each frame, copies head-gesture flags from the
 * AxisProcessor into statics and turns tilt axis, cardboard trigger and on-screen buttons into
 * InteractiveObject calls. It also drives walking speed from a static Status, recomputes the UI
 * layer, and runs registered DeferredBehaviours every DEFERRED_RATIO frames. Awake must run first:
 * it caches the object tagged Player, its camera-root (or camera) and its CharacterMotor, and
 * nearly every static helper dereferences these. Instance state is reached from static methods
 * through _this. triggerUpdate, when called every frame, writes head and body rotation from
 * AxisManager onto the camera and its parent.
 */
using UnityEngine;

/**
 * This script is in charge of centralizing the access to mechanism of interactions and motion of the player.
 */
public class Controller:MonoBehaviour
{
	/*
	 *  FIELDS
	 */
	//Position of the camera on the avatar
	public Vector3 cameraOffset = new Vector3(0f, 0.85f, 0f);
	//avatar
	private static Vector3 camera_offset=new Vector3();
	/// <summary>
	/// Set by Awake from the object tagged Player; getPosition, getPlayerTransform and the teleport
	/// and mark helpers all dereference it, so they need Awake to have run.
	/// </summary>
	private static GameObject player;
	//camera
	private static GameObject playercamera;
	//Axis manager
	private static AxisProcessor aproc;
	private static Transform head;
	//Input system
	private static WEFPSController playerInput;
	private static CharacterMotor cm;    

	[Tooltip("Is the scene navigable?")]
	public bool walkmode=true;
	
	private static bool islookinghorizonstrictly;
	private static Vector3 velocity=new Vector3();
	//input
	private bool onsbtn_r;
	private bool onsbtn_l;
	private bool trig;
	private bool flicktrig;
	private long lasttilt;
	private long ms;
	public static bool freehead=false;
	
	/*
	 * to avoid tediously call methods through Update, a list of behaviours able to avoid update issues: they call in best moments 
	 */
	private static System.Collections.Generic.List<DeferredBehaviour> dfs=new System.Collections.Generic.List<DeferredBehaviour>();
	/// <summary>
	/// Update increments iframe and compares it with this value, so with 3 the deferred pass runs
	/// on every third Update (iframe 1, 2, 3, then reset to 0).
	/// </summary>
	private static int DEFERRED_RATIO=3;
	private int iframe=0;
	private static Controller _this= null;

	public enum FLICK_SENS
	{
		VLOW=-2,
		LOW=-1,
		MED=0,
		HIGH=1
	};


	/// <summary>
	/// Start runs after every Awake, so the startup logic item sees a wired controller.
	/// </summary>
	private void Start(){    
		startlogic();
	}

	public static void startlogic(){
		LogicItem.process(LogicItem.at("%system:startup"));
	}

	/*
	* precompute and update utils: head, accelerometer and input devices
	*/
	void Update () {
		// Snapshot of this frame's AxisProcessor flags, so the static queries below answer
		// consistently for the rest of the frame.
		hgazing = aproc.islookinghorizon;
		islookinghorizonstrictly=aproc.islookinghorizonstrictly;
		rtilt=aproc.isrighttilt;
		ltilt=aproc.islefttilt;
		
		// World velocity is the motor's own velocity plus the moving platform's velocity.
		velocity=cm.movement.velocity+cm.movingPlatform.platformVelocity;

		/*TRIGGER INPUTS*/
		if(APIGateway.CardboardTriggered ()){
			magnet=true;
		}

		// trig latches after one trigger and LateUpdate clears it 400 ms later. Only the first
		// matching source fires per frame, in this order: left tilt, right tilt, cardboard magnet,
		// left button, right button. Magnet and button flags stay set until consumed, so one
		// arriving during the latch fires after it clears.
		if(!trig){
			if(Input.GetAxis("Tilting")<0){
				trig=true;
				lasttilt=UTILS.getMS();
				InteractiveObject.leftTrig ();
			}else if(Input.GetAxis("Tilting")>0){
				trig=true;
				lasttilt=UTILS.getMS();
				InteractiveObject.rightTrig ();
			}else if(magnet){
				trig=true;
				lasttilt=UTILS.getMS();
				magnet = false;
				InteractiveObject.Trigger();
			}else if(onsbtn_l){
				trig=true;
				onsbtn_l=false;
				lasttilt=UTILS.getMS();
				InteractiveObject.leftTrig ();
			}else if(onsbtn_r){
				trig=true;
				onsbtn_r=false;
				lasttilt=UTILS.getMS();
				InteractiveObject.rightTrig ();
			}
		}
		// flicktrig makes a flick fire once per tilt episode; LateUpdate clears it only when both
		// tilt flags are false. With stereo rendering off, flicks are only logged.
		if(ltilt||rtilt){
			if(!flicktrig){
				flicktrig=true;
				if(!GameParameter.GFX_VR.isEnabled()){
					if(ltilt){
						Debug.LogWarning("Left-Flick detected but stereo rendering is disabled");
					}
					if(rtilt){
						Debug.LogWarning("Right-Flick detected but stereo rendering is disabled");
					}
				}else{
					if(ltilt){
						InteractiveObject.leftFlick();
					}
					if(rtilt){
						InteractiveObject.rightFlick();
					}
				}
				
			}
		}
		/*HEADTILT INPUTS*/
		staring=aproc.isstaring;
		lhead=aproc.islhead;
		rhead=aproc.isrhead;
		
		/*BODY MOVEMENTS*/
		/*Was already on horizon and not looking now? Stop the player*/
		if(!hgazing){
			halt();
		}
		
		
		if(playerInput){
			// Speed factor passed to the input controller: 0.6 walking, 0.95 walking fast, 0 when
			// still.
			playerInput.walk(status==Status.WALKING?0.6f:status==Status.WALKING_FAST?0.95f:0f);
		}
		refreshUILayer();
		/*
		 * check for status changes and apply to subscribed elements
		 */
		iframe++;
		// Null or unregistered entries are removed in place; i-- keeps the loop from skipping the
		// element that slides into the freed slot. Active objects get DeferredUpdate and inactive
		// ones DisabledUpdate.
		if(iframe>=DEFERRED_RATIO){
			for(int i=0;i<dfs.Count;i++){
				DeferredBehaviour db=dfs[i];
				if(db==null || db.unregistered ()){
					dfs.RemoveAt (i);
					i--;
				}else if(db.gameObject.activeInHierarchy){
					db.DeferredUpdate();
				}else{
					db.DisabledUpdate();
				}
			}
			iframe=0;
		}
	}

	/*
	 * configure vars of this class before second update() that can use the outcome to evaluate its logic.
	 */
	void Awake(){

		// A second instance only logs; it still replaces _this, so the statics follow the last
		// Awake.
		if(_this!=null){
			Debug.LogError(this+" should be a singleton!");
		}
		_this=this;
		
		aproc=GetComponent<AxisProcessor>();
		
		player=GameObject.FindWithTag("Player");
		playerInput=player.GetComponent<WEFPSController>();
		// The camera-root child is preferred; otherwise the first Camera among the children
		// becomes the transform that triggerUpdate rotates.
		if(player.transform.FindChild("camera-root")){
			playercamera=player.transform.FindChild("camera-root").gameObject;
		}else{
			playercamera=player.GetComponentInChildren<Camera>().gameObject;
			Debug.LogWarning("No neck model!");
		}
		cm=player.GetComponent<CharacterMotor>();

		if(trace){
			Debug.Log("Connected controller to "+player+"."+playercamera);
		}
		
		transform.position=Vector3.zero;
		camera_offset=cameraOffset;
		// With walkmode false, lockAvatar disables walking whatever its argument is.
		lockAvatar(!walkmode);
		InteractiveObject.setDefaultIO(GetComponent<InteractiveObject>());

	}

	void LateUpdate(){
		// Ends the trigger latch 400 ms after the last trigger.
		if(trig && UTILS.getMS()-lasttilt>400){
			trig=false;//long pressed
		}
		if(flicktrig && !ltilt && !rtilt){
			flicktrig=false;
		}
	}
	private static bool rtilt;
	private static bool ltilt;
	/// <summary>
	/// Static lists and the ratio persist across scene loads, so a new scene resets them here.
	/// </summary>
	public static void onSceneAwake(){
		setDeferredRatio(3);
		layercontrols.Clear();
	}

	/*     Executes logic to calculate the deffered UI layer change	*/
	public static void EvaluateUILayer(){
		_this.refreshUILayer();
	}
	
	/**
	 *  returns true if the position is in the player/camera range
	 */
	public static bool isInPlayerRange(Vector3 position,float max){
		// Distance is measured from the camera transform, not the player body.
		return UTILS.isinrange(position, Controller.getCameraTransform().position, max);
	}
	
	
	
	/*
	 * to avoid tediously call methods through Update
	 * DefferredBehaviours are called in best moments 
	 */
	
	public static void register(DeferredBehaviour db){
		// List.Add accepts duplicates, so a behaviour registered twice is updated twice per pass;
		// unregister removes one occurrence.
		dfs.Add(db);
	}
	public static void unregister(DeferredBehaviour db){
		dfs.Remove(db);
	}
	public static Vector3 getWorldVelocity(){
		return velocity;
	}
	public static string getAxisProcessDebug(){
		return aproc.getDebug();
	}
	/// <summary>
	/// The flag is consumed by the next Update that is not latched, and until then isPrimaryTrigger
	/// reads it.
	/// </summary>
	public static void btnL(){
		_this.onsbtn_l=true;
	}
	public static void btnR(){
		_this.onsbtn_r=true;
	}
	
	/// <summary>
	/// Folds head yaw into the body first, then resets the cardboard and UnityControl orientation.
	/// </summary>
	public static void Recenter(){
		alignBodyToHead();
		APIGateway.CardboardRecenter();
		UnityControl.Recenter();
	}
	
	
	//HUD
	
	private static System.Collections.Generic.List<System.Func<VRUI_LAYER>> layercontrols=new System.Collections.Generic.List<System.Func<VRUI_LAYER>>();
	private static VRUI_LAYER currentuilayer=VRUI_LAYER.DEFAULT;

	public static void addLayerControl(System.Func<VRUI_LAYER> f){
		layercontrols.Add (f);
	}

	/// <summary>
	/// Takes the smallest layer any control returns, starting from DEFAULT, so controls can only
	/// lower the result below DEFAULT. Registered controls are evaluated every frame.
	/// </summary>
	private void refreshUILayer(){
		VRUI_LAYER l=VRUI_LAYER.DEFAULT;
		for(int i=0;i<layercontrols.Count;i++){
			VRUI_LAYER c=layercontrols[i]();
			if(c<l){
				l=c;
			}
		}
		if(l!=currentuilayer){
			if(tracelayer) Debug.Log("Switching VRUI Layer: "+l);
			currentuilayer=l;
		}
	}
	
	/// <summary>
	/// A layer counts as visible when it is at or below the current layer;
	/// hasPriorityOverCurrentLayer requires strictly below.
	/// </summary>
	public static bool isInLayer(VRUI_LAYER layer){
		return layer<=currentuilayer;
	}
	public static bool hasPriorityOverCurrentLayer(VRUI_LAYER layer){
		return layer<currentuilayer;
	}


	public static bool isVRUIAllowed(){
		return currentuilayer>=0;
	}
	
	private static Status status=Status.STILL;
	/*
	 * FADED TELEPORT
	 */
	public static void fadedteleport(Vector3 t){
		// The teleport runs inside the crossFade callback rather than immediately.
		FaderControl.crossFade(delegate(){
			teleport(t);
		});
	}
	public static void fadedteleport(Transform t){
		FaderControl.crossFade(delegate(){
			teleport(t,0);
		});
	}
	/*
     * STATUS change
	 */
	private static void setStatus(Status s){
		status=s;
	}
	 
	/*
	 * MARKS
	 */
	public static void mark(int i){
		if(trace) Debug.Log("setting mark"+i);
		_mark_parent[i]=getPlayerTransform().parent;
		_mark_pos[i]=getPlayerTransform().localPosition;
		_mark_qtr[i]=getPlayerTransform().localEulerAngles;
	}
	public static void restore(int i){
		restore(i,_mark_qtr[i].y);
	}
	
	/// <summary>
	/// Rotation is restored through Recenter and RotateView to the given yaw, not by writing Euler
	/// angles. An unmarked slot unparents the player and puts it at local zero with azimuth 0.
	/// </summary>
	public static void restore(int i,float azimuth){
		if(trace) Debug.Log("restore to mark"+i);
		getPlayerTransform().SetParent(_mark_parent[i]);
		getPlayerTransform().localPosition=_mark_pos[i];
		Recenter();
		RotateView(0,azimuth);
	}
	
	
	private static Vector3[] _mark_pos=new Vector3[10];
	private static Vector3[] _mark_qtr=new Vector3[10];
	private static Transform[] _mark_parent=new Transform[10];
	/**
	 * TELEPORT
	 */
	public static void teleport(Vector3 t){
		if(trace) Debug.Log("Teleport to:"+t);	
		getPlayerTransform().position=t;
	}
	public static void teleport(Vector3 t,float y){
		if(trace) Debug.LogFormat("Teleport to {0} with az {1}",t,y);
		getPlayerTransform().position=t;
		Recenter();
		RotateView(0f,y);
	}
	/// <summary>
	/// The player's parent rig is moved under the target's parent and its local rotation reset. The
	/// view is then turned to the target's yaw plus yoffset, and the player is positioned last.
	/// </summary>
	public static void teleport(Transform t,float yoffset=0f){
		Debug.LogWarning("(deprecated) Teleport to:"+t.name+"/"+yoffset);	
		
		getPlayerTransform().parent.SetParent(t.parent);
		getPlayerTransform().parent.localRotation=Quaternion.identity;
		Recenter();
		RotateView(0f,t.localEulerAngles.y+yoffset);
		getPlayerTransform().position=t.position;
	}
	
	
	/*
	 * CAMERA TRANSFORMATIONS
	 */
	[System.Obsolete]
	public static bool moveCamera(string transform){
		GameObject o=GameObject.Find(transform);
		return moveCamera(o==null?null:o.transform);
	}
	
	[System.Obsolete]
	public static bool moveCamera(Transform t){
		if(t==null){
			Debug.LogWarning("moveCamera:null transform");
			return false;
		}
		Controller.getCameraTransform().SetParent(t);
		Controller.getCameraTransform().localPosition=Vector3.zero;
		Controller.getCameraTransform().localRotation=Quaternion.identity;
		return true;
	}
	
	public static void restoreCamera(){
		Controller.getCameraTransform().SetParent(getPlayerTransform());
		Controller.getCameraTransform().localRotation=Quaternion.identity;
		Controller.getCameraTransform().localPosition=camera_offset;
	}
	
	/// <summary>
	/// Stores the height in camera_offset, so restoreCamera and triggerUpdate keep it.
	/// </summary>
	public static void adjustCameraVOffset(float y){
		camera_offset.y=y;
		Controller.getCameraTransform().localPosition=camera_offset;
	}
	
	/*
	 * LOCK
	 */
	public static bool isAvatarLocked(){
		return WEFPSController.isLocked();
	}

	/// <summary>
	/// Always halts first. Walking is allowed only when walkmode is on and b is false.
	/// </summary>
	public static void lockAvatar(bool b){
		if(trace) Debug.Log("lockAvatar:"+b);	
		halt();
		if(!playerInput){
			if(_this.enabled){
				Debug.LogWarning("No FPSInput");
			}
			return;
		}
		if(_this.walkmode){
			playerInput.canwalk(!b);
		}else{
			playerInput.canwalk(false);
		}
	}



	/*
	 * MOVEMENT ACTIONS
	 */
	public static void halt(){
		// Only walking states drop to STILL; StopRush instead drops WALKING_FAST to WALKING.
		if(status==Status.WALKING || status==Status.WALKING_FAST){
			status=Status.STILL;
		}
	}
	
	/// <summary>
	/// Both angles are scaled by 0.25 and pitch is negated before reaching UnityControl.
	/// </summary>
	public static void RotateView(float down,float right){
		UnityControl.dx(-down*0.25f);
		UnityControl.dy(right*0.25f);
	}

	public static void StopRush(){
		if(status==Status.WALKING_FAST){
			status=Status.WALKING;
		}
	}
	
	/*
	 * CONDITIONS
	 */
	public enum Status{WALKING=1,
		STILL=0,WALKING_FAST=2};
	
	public static bool isInstanciated(){
		return _this!=null;
	}
	public static bool isMoving(){
		return WEFPSController.isMoving();
	}
	public static bool isStill(){
		return status==Status.STILL && !WEFPSController.isMoving();
	}
	public static bool isWalking(){
		return status==Status.WALKING;
	}
	public static bool isWalkingFast(){
		return status==Status.WALKING_FAST;
	}
	[System.Obsolete]
	public static bool isCameraOnHead(){
		return getCameraParent() == getPlayerTransform();
	}
	public static bool isTiltAvailable(){
		return hgazing;
	}
    private static bool staring=false;
    private static bool lhead=false;
    private static bool rhead=false;
    private static bool hgazing=false;
    public static bool isStaring(){
        return staring;
    }
    public static bool isTilted(){
        return lhead || rhead;
    }
    public static bool isLHead(){
        return lhead;
    }
    public static bool isRHead(){
        return rhead;
    }
    public static bool isLookH(){
        return hgazing;
    }
    /// <summary>
    /// True on a right head tilt or a right button press not yet consumed by Update.
    /// </summary>
    public static bool isSecondaryTrigger(){
        return rhead || _this.onsbtn_r;
    }
    public static bool isPrimaryTrigger(){
        return lhead || _this.onsbtn_l;
    }
	public static bool isLookingHorizonStrictly(){
		return islookinghorizonstrictly;
	}



	/*
	 * ORIENTATION
	 */
	private static bool trace=false;
	
	private static bool tracelayer=false;

    /// <summary>
    /// Set by the cardboard trigger and cleared when Update fires it.
    /// </summary>
    private static bool magnet = false;
    public static float zsensitivity = 10f;
    public static float zback = 9.9f;
    public static int tiltlatency = 600; //ms
    public static int tiltlatencymin = 200; //ms


	protected static void setDeferredRatio(int r){
		if(trace) Debug.LogWarning("Setting deffered VRUI ratio to  1/"+r);
		DEFERRED_RATIO=r;
	}
    
	private static float xcamrot;
	private static float zcamrot;
	private static float ycamrot;


	/*
	 * GET CAMERA/FRAME POSITION AND ROTATION 
	 */	
	public static Vector3 getPosition(){
		return player.transform.position;
	}





	private static Vector3 _headv=default(Vector3);
	private static Vector3 _playerv=default(Vector3);
	
	private static readonly float _MAX_Y=70;
	private static readonly float _HARD_Y=60;
	private static float _compensate=0;
	private static float _head_delta=0;
	
	

	/// <summary>
	/// The head's yaw is folded into the body and cleared on the head, which keeps its pitch and
	/// roll, so the world orientation holds and the body faces where the head looked; the
	/// compensation resets to match.
	/// </summary>
	private static void alignBodyToHead(){
		// Does nothing unless freehead is on and the player exists.
		if(freehead && playerExists()){ 
			Vector3 ynulled=playercamera.transform.localEulerAngles;
			ynulled.y=0;
			playercamera.transform.parent.localEulerAngles+=Vector3.up*playercamera.transform.localEulerAngles.y;
			playercamera.transform.localEulerAngles=ynulled;
			_compensate=0;
		}
	}

	
	public static float getPlayerAzimuth(){
		if(freehead){
			// Local Euler angles lie in [0,360), so the sum wraps, e.g. body 350 plus head 20
			// gives 10.
			return (getPlayerTransform().localEulerAngles.y+getCameraTransform().localEulerAngles.y)%360;
		}else{
			return getPlayerTransform().localEulerAngles.y;
		}
	}
	

	//GVR wrappers
	private static float getHeadAzimuth(){
		return AxisManager.getHeadAzimuth();
	}
	
	private static float getExtraAzimuth(){
		return AxisManager.getExtraAzimuth();
	}

	private static float getAzimuth(){
		return AxisManager.getAzimuth();
	}

	private static float getElevation(){
		return AxisManager.getElevation();
	}
	
	private static float getTilt(){
		return AxisManager.getTilt();
	}

	/* *******
	 * Framed settings: forcing recenter to keep always the user interacting with the 
	 * screen not with the totality of headvr, which is "world-free"
	 * If used then this method must be called in every Update()
	 */
	
	public static void triggerUpdate(){
		// Pitch and roll go to the head. In freehead mode _head_delta reduces to
		// DeltaAngle(headAzimuth, -_compensate), so compensation pulls head yaw toward zero as the
		// body turns. Example still, head 30, c 0: delta -30, c -5; next delta -25, c about -9.2.
		_headv.z=getTilt();
		_headv.x=getElevation();
		
		
		
		if(freehead)
		{
			_headv.y=getHeadAzimuth()+_compensate;
			_playerv.y=getExtraAzimuth()-_compensate;
			_head_delta=Mathf.DeltaAngle(_headv.y-_compensate,-_compensate);
			
			if(!isMoving()){
				_compensate+=_head_delta/6f;
			}else if(Mathf.Abs(_head_delta)>_MAX_Y){
				_compensate+=(_head_delta/6f);
			}else if(Mathf.Abs(_head_delta)>_HARD_Y){
				_compensate+=_head_delta/Mathf.Lerp(300,6,(Mathf.Abs(_head_delta)-_HARD_Y)/(_MAX_Y-_HARD_Y));
			}
		}else {
			_headv.y=0;
			_playerv.y=getAzimuth();
		}
		// C# % keeps the sign, so compensation stays within (-360, 360).
		_compensate%=360;
		// Only y of _playerv is ever set, so the body keeps zero pitch and roll. The camera offset
		// is reapplied every call.
		playercamera.transform.parent.localEulerAngles=_playerv;
		playercamera.transform.localEulerAngles=_headv;
		playercamera.transform.localPosition=camera_offset;
	}
	
	
	// CONTROL WALKING POSITION
	public static void Walk(){
		
		// Ignored when the scene is not navigable, so status stays as it was.
		if(_this.walkmode==false){return;}
		setStatus(Status.WALKING);
	}
	
	// CONTROL WALKING FAST
	
	public static void WalkFast(){
		
		if(_this.walkmode==false){return;}
		setStatus(Status.WALKING_FAST);
	}
	//GIVE ACCESS TO PLAYER OBJ
	
	public static bool playerExists(){
		return player!=null;
		
	}
	
	
	public static Transform getPlayerTransform(){
		
		return player.transform;
		
	}
	
	
	public static Transform getCameraTransform(){
		
		return playercamera.transform;
		
	}

	
	
	public static Transform getCameraParent(){
		return getCameraTransform().parent;
	}

	public static float getTransformAngleFromCamera(Transform target){
		return UTILS.getTransformsAngle (getCameraTransform(),target);
	}

	public static bool isWalkEnabled(){
		return _this.walkmode;
	}
}
