/*
 * Base behaviour for objects the player activates by looking at them, or by tapping when VR is
 * off. Each frame DeferredUpdate checks the UI layer, range and a gaze raycast, then asks for
 * control through the static requestControl. Only one object at a time is the current holder
 * (cio). Releasing an object hands control back to a default object, which setDefaultIO must
 * install beforehand. While an object holds control, stare time builds up each frame; once it
 * reaches stareTime, a direct, left or right event fires once. The static trigger methods act on
 * whichever object currently holds control.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Interactive core behaviour
/// </summary>
public abstract class InteractiveObject : DeferredBehaviour {

   #region SERIALIZABLES
   /// <summary>
   /// When true, requestControl calls Controller.StopRush every time this object takes control.
   /// </summary>
   [Tooltip("Prevent the player from running when this is activated")]
   [Header("Interactive Behaviour")]
   public bool stoprush = true;
   /// <summary>
   /// When latelock is on, a looked-at object asks for control only while the player is staring,
   /// unless this flag is set.
   /// </summary>
   [Tooltip("Immediate VRUI activation")]
   public bool alwaysUI;
   [Tooltip("Run ioUpdate() even if not ready")]
   public bool alwaysUpdate;
   /// <summary>
   /// Checked member by member with ==; no code here combines these values as a bitmask.
   /// </summary>
   [Tooltip("Events detected/activated")]
   public InteractiveObject.EVENT_ACCEPT activeEvent = EVENT_ACCEPT.ALL;
   /// <summary>
   /// If still UNDEFINED at Start, it falls back to MENU or VIEWPORT_ANY depending on activeinmenu.
   /// </summary>
   [Tooltip("Active in which layer?")]
   public VRUI_LAYER vruiLayer = VRUI_LAYER.UNDEFINED;
   /// <summary>
   /// Awake clears this when there is no enabled renderer; otherwise DeferredUpdate enables or
   /// disables the renderer as the object enters or leaves the current layer.
   /// </summary>
   [Tooltip("Hide if not in current UI Layer?")]
   public bool autohide = true;
   [Tooltip("Add to index to make scriptable")]
   public bool indexed;
   /// <summary>
   /// processMessage broadcasts from here, or from this transform when it is unset.
   /// </summary>
   [Tooltip("Default is self")]
   public Transform msgreceiver;

   /// <summary>
   /// Read only when VR is off and VRUI_DEBUG is false. DISABLED, TAP_ONLY and TWO_PHASE skip the
   /// gaze logic in DeferredUpdate and refuse control requests that are not taps, so only FULL_MODE
   /// keeps gaze activation.
   /// </summary>
   [SerializeField]
   protected D3BRIDGE bridge_mode;
   #endregion

   [HideInInspector][SerializeField]
   private bool activeinmenu = false;

   /// <summary>
   /// The gaze raycast is limited to this length; the range test allows 10% more.
   /// </summary>
   public float distance = 3;
   public bool ready = true;
   private bool forceHUD = false;
   /// <summary>
   /// Gates every call into AugmentedPlayerManager that draws the cube, its hints and the progress.
   /// </summary>
   private bool displayCube = true;

   private GameObject _gazesrc;
   /// <summary>
   /// Stare time built up in sampdelay steps; an event fires when it reaches stareTime.
   /// </summary>
   private long msstared;
   /// <summary>
   /// Look time since control was gained; it is passed to onLook each frame.
   /// </summary>
   private long mslook;
   private bool isLookedAt;
   /// <summary>
   /// Threshold for msstared; at 20 or below, no progress is reported.
   /// </summary>
   private long stareTime = 3000;
   private bool control = false;
   /// <summary>
   /// Set when the event fires, so it fires only once until the stare breaks or control is
   /// released.
   /// </summary>
   private bool stared = false;
   private bool isinrange;
   /// <summary>
   /// Head tilt read at the end of the previous frame, kept only while that side is accepted.
   /// </summary>
   private bool lhead = false;
   private bool rhead = false;
   private Collider _collider;
   private Renderer _renderer;
   private Vector3 hitpoint;
   /// <summary>
   /// Filled by raycast; requestControl compares hit.distance to choose between competing objects.
   /// </summary>
   protected RaycastHit hit;

   /// <summary>
   /// Last object other than the default to be released; hasRepeatedControl compares against it.
   /// </summary>
   private static InteractiveObject _last_io;

   /// <summary>
   /// Static index shared by all instances, keyed by UTILS.toIdString(getIOId()); a later object
   /// with the same key replaces the earlier one.
   /// </summary>
   private static Dictionary<string , InteractiveObject> STORE = new Dictionary<string , InteractiveObject>();

   protected static readonly bool VRUI_DEBUG = false;
   protected static readonly bool tracecontrol = false;

   /// <summary>
   /// Turns frame time into stare units: sampdelay = deltaTime * speed. At deltaTime 0.016, 1000
   /// gives 16 per frame, so stareTime 666 needs 42 frames; 2000 gives 32 and needs 21.
   /// </summary>
   private static long _STARE_SPEED = 1000;
   /// <summary>
   /// Static and rewritten by every instance's DeferredUpdate, so all instances share the latest
   /// frame's value.
   /// </summary>
   private static long sampdelay = 15; // 60 ups =1/60 ~15ms
   private static bool latelock = false;
   private static bool useflick = false;
   /// <summary>
   /// Shared by all instances: the last value passed to progress, read by getStareProgress.
   /// </summary>
   private static float _progress;

   /// <summary>
   /// Fallback holder. It gets control whenever another object releases it, and forceRelease never
   /// takes control away from it.
   /// </summary>
   private static InteractiveObject _default=null;
   /// <summary>
   /// The single object currently in control; it can be null between a _release and the next
   /// assignment.
   /// </summary>
   private static InteractiveObject cio=null;
   private bool lastready=true;

   #region UNITY_METHODS
   /// <summary>
   /// Caches the collider and the renderer, falling back to a child renderer. Autohide is switched
   /// off when nothing visible is found, so the renderer toggling in DeferredUpdate is skipped for
   /// this object.
   /// </summary>
   private void Awake() {
      _collider = GetComponent<Collider>();
      _renderer = GetComponent<Renderer>();
      if (_renderer==null) {
         _renderer = GetComponentInChildren<Renderer>();
         if (tracecontrol && _renderer!=null) {
            Debug.LogFormat("[INTERACT] [{0}] uses child renderer [{1}]", transform.name , _renderer.name);
         }
      }
      if (autohide) {
         if (_renderer==null || !_renderer.enabled) {
            if (tracecontrol) {
               Debug.LogFormat("[INTERACT] [{0}] autohide disabled", transform.name);
            }
            autohide = false;
         }
      }
   }

   /// <summary>
   /// Registers, runs the subclass ioStart hook, fixes an undefined layer, optionally indexes this
   /// object, then applies the ready state.
   /// </summary>
   private void Start() {
      register();
      ioStart();

      if ( vruiLayer == VRUI_LAYER.UNDEFINED ) {
         Debug.LogWarning("[INTERACT] IO Layer is not defined" , this);
         vruiLayer = activeinmenu ? VRUI_LAYER.MENU : VRUI_LAYER.VIEWPORT_ANY;
      }

      if (indexed) {
         string k = UTILS.toIdString(getIOId());
         if (STORE.ContainsKey(k)) {
            STORE.Remove(k);
         }
         if ( tracecontrol ) {
            Debug.LogFormat("[INTERACT] Indexing IO {0} with id {1}", transform.name , k);
         }
         STORE.Add(k , this);
      }

      lastready = !ready;
      setReady(ready);
   }

   /// <summary>
   /// Runs while the behaviour is disabled; an object that still holds control gives it back to the
   /// default so cio does not stay on an inactive object.
   /// </summary>
   public override void DisabledUpdate() {
      if (hasControl()) {
         if ( tracecontrol ) {
            Debug.LogWarningFormat(this , "[INTERACT] [{1}] {0} IO has control but is disabled! releasing..." , getIOId() , Time.frameCount);
         }
         forceRelease();
      }

   }

   /// <summary>
   /// Per-frame pipeline. The order matters: each early return below ends the frame before range,
   /// gaze, control and stare logic. ioUpdate runs first, so subclasses update even when outside
   /// the layer or without a collider.
   /// </summary>
   public override void DeferredUpdate() {

      // UPDATE THE IO
      if ( ready || alwaysUpdate ) {
         ioUpdate();
      }

      // Outside the active layer the object gives up control, hides when autohide is set, and does
      // nothing else.
      if ( !Controller.isInLayer(vruiLayer) ) {
         if ( hasControl() ) {
            releaseControl(this);
         }
         if ( autohide && _renderer.enabled ) {
            _renderer.enabled = false;
         }
         return;
      }

      if ( autohide && !_renderer.enabled ) {
         _renderer.enabled = true;
      }

      // USER INTERFACE LAYER SWITCH
      if ( !VRUI_DEBUG && !GameSettings.isVRActive() ) {
         // Without VR only FULL_MODE goes on; the other modes are driven by taps through d3hit.
         switch ( bridge_mode ) {
            case D3BRIDGE.DISABLED:
            case D3BRIDGE.TAP_ONLY:
            case D3BRIDGE.TWO_PHASE:
            return;
         }
         if ( UIControls.mustImpedeIO() ) {
            if ( tracecontrol ) {
               Debug.LogFormat(this , "[INTERACT] [{1}] IO: {0} is impeded by 3DUI" , this , Time.frameCount);
            }
            return;
         }
      }

      // VALIDATE COLLIDER=============================================
      if ( _collider==null && (this!=_default) ) {
         if ( ready ) {
            _collider = GetComponent<Collider>();
            if ( _collider==null ) {
               _collider = GetComponentInChildren<Collider>();
            }
            if ( _collider==null ) {
               Debug.LogWarning("[INTERACT] " + this + ": IO without collider. setReady(false)." , this);
               setReady(false);
            }
         }
         return;
      }

      // IO IS INACTIVE ================================================
      if ( !ready  ) {
         if ( hasControl() ) {
            releaseControl(this);
         }
         return;
      }

      // Reports the stare before this frame's increment, e.g. msstared 333 of 666 shows 0.5.
      if ( hasControl() && Controller.isStaring() && isLookedAt && !stared && stareTime > 20 ) {
         progress( (float)msstared / stareTime );
      }

      sampdelay = (long)( Time.deltaTime * _STARE_SPEED );

      // EVALUATE=============================================
      if ( this==_default ) {
         // The default always counts as looked at, so it takes control back whenever nothing else
         // holds it.
         isLookedAt = true;
      } else if ( !(isinrange = Controller.isInPlayerRange(transform.position , distance * 1.1f )) ) {
         if ( hasControl() && tracecontrol ) {
            Debug.LogFormat("[INTERACT] {0} is too far ({1})" , cio.getIOId() , Vector3.Distance(Controller.getPlayerTransform().position , transform.position));
         }
         if ( hasControl() ) {
            releaseControl(this);
         }
         isLookedAt = false;
      } else {
         // With an enabled renderer the raycast runs only while some camera sees it; without a
         // renderer it runs every frame.
         if ( _renderer != null && _renderer.enabled ) {
            if ( _renderer.isVisible ) {
               isLookedAt = raycast();
               onVisible();
            } else {
               isLookedAt = false;
            }
         } else {
            isLookedAt = raycast();
         }
      }

      // FORCE CONTROL TO ON LOOK LOGIC IO (STRANGELOGIC3D)===
      if ( isLookedAt ) {
         if ( !latelock || Controller.isStaring() || alwaysUI ) {
            if ( !hasControl() ) {
               requestControl(this);
            }
         }
      } else {
         if ( hasControl() ) {
            releaseControl(this);
         }
      }

      if ( hasControl() ) {
         // A tilt carried over from the last frame survives only if that side is still accepted.
         lhead = lhead && acceptPrimary();
         rhead = rhead && acceptSecondary();

         // Stare builds up when direct events are accepted (ALL, DIRECT_ONLY) or the current tilt
         // matches an accepted side. Otherwise the counter, latch and progress reset, and the cube
         // is parked while the player stares.
         if ( Controller.isStaring() && ( activeEvent==EVENT_ACCEPT.ALL || activeEvent==EVENT_ACCEPT.DIRECT_ONLY || ( (Controller.isLHead() && lhead) || (Controller.isRHead() && rhead) ) ) ) {
            msstared += sampdelay;
            AugmentedPlayerManager.parkCube(false);
         } else {
            stared = false;
            msstared = 0;
            progress(0);
            if ( Controller.isStaring() ) {
               AugmentedPlayerManager.parkCube(true);
            }
         }

         // EVENT LOGIC=============================================
         mslook += sampdelay;
         onLook(mslook);

         if ( displayCube ) {
            // A tilt hint takes precedence over the direct hint, e.g. sight "Door" with left hint
            // "Open" gives "Door [Open]".
            string a = null;
            if ( lhead ) {
               a = composeHint(getSightHint() , getLeftHint());
            } else if ( rhead ) {
               a = composeHint(getSightHint() , getRightHint());
            } else if ( activeEvent==EVENT_ACCEPT.ALL || activeEvent==EVENT_ACCEPT.DIRECT_ONLY ) {
               a = composeHint(getSightHint() , getDirectHint());
            } else {
               a = getSightHint();
            }

            // Side hints are shown only for accepted sides; NONE matches no case, so no cube is
            // enabled.
            switch ( activeEvent ) {
               case EVENT_ACCEPT.ALL:
               case EVENT_ACCEPT.DIRECT_OFF:
               AugmentedPlayerManager.enableCube(a , getLeftHint() , getRightHint());
               break;
               case EVENT_ACCEPT.DIRECT_ONLY:
               AugmentedPlayerManager.enableCube(a , null , null);
               break;
               case EVENT_ACCEPT.P_LEFT_ONLY:
               AugmentedPlayerManager.enableCube(a , getLeftHint() , null);
               break;
               case EVENT_ACCEPT.S_RIGHT_ONLY:
               AugmentedPlayerManager.enableCube(a , null , getRightHint());
               break;
            }

         }

         if ( msstared >= stareTime && !stared ) {
            stared = true;
            msstared = 0;

            if ( tracecontrol ) {
               Debug.Log("[INTERACT] STR_ACTION::" + cio);
            }

            // Stored in the object's local space so event hooks can read it through getHitpoint.
            hitpoint = transform.InverseTransformPoint(AugmentedPlayerManager.getUITarget());
            if ( lhead ) {
               onLeftTilt();
            } else if ( rhead ) {
               onRightTilt();
            } else {
               onStared();
            }

            if ( displayCube ) {
               if ( stareTime > 20 ) {
                  progress(1);
               }
               AugmentedPlayerManager.parkCube(true);
            }

         }

         // Sampled last so that next frame's acceptance check and event choice use this frame's
         // tilt.
         lhead = Controller.isLHead();
         rhead = Controller.isRHead();
      }
   }

   /// <summary>
   /// Joins the sight text and an action hint: (null,null) gives null, (null,"Open") gives
   /// "[Open]", ("Door","") gives "Door", and ("Door","Open") gives "Door [Open]".
   /// </summary>
   private static string composeHint(string m , string a) {
      if ( string.IsNullOrEmpty(m) ) {
         if ( string.IsNullOrEmpty(a) ) {
            return null;
         }
         return string.Format("[{0}]" , a);
      } else {
         if ( string.IsNullOrEmpty(a) ) {
            return m;
         }
         return string.Format("{0} [{1}]" , m , a);
      }
   }

   #endregion

   /// <summary>
   /// Tests only this object's own collider along the camera gaze, up to distance, and fills hit.
   /// </summary>
   private bool raycast() {
      return _collider.Raycast(CameraGaze.instance().Gaze , out hit , distance);
   }

   /// <summary>
   /// Counters are reset after onControl, so any values set inside that hook are overwritten.
   /// </summary>
   private void _control() {
      if ( tracecontrol ) {
         Debug.LogFormat(this , "[INTERACT] [{0}] IO: {1} got control" , Time.frameCount, this);
      }
      if ( AugmentedPlayerManager.isAvailable() && displayCube ) {
         AugmentedPlayerManager.setTarget(transform);
      }
      control = true;
      onControl();
      mslook = 0;
      msstared = 0;
   }

   /// <summary>
   /// Sets cio to null, so every caller must assign the next holder afterwards. onRelease runs
   /// last, after the cube and the counters are cleared.
   /// </summary>
   private void _release() {
      if ( tracecontrol ) {
         Debug.LogFormat(this , "[INTERACT] [{0}] IO: {1} got released", Time.frameCount ,this);
      }
      control = false;
      if ( this!=_default ) {
         _last_io = this;
      }
      if ( displayCube ) {
         AugmentedPlayerManager.disableCube();
         AugmentedPlayerManager.clearTarget();
      }
      if ( stareTime > 20 ) {
         progress(0);
      }
      mslook = 0;
      msstared = 0;
      stared = false;
      cio = null;
      isinrange = false;
      onRelease();
   }

   /// <summary>
   /// Left, or primary, events are accepted under ALL, DIRECT_OFF and P_LEFT_ONLY; acceptSecondary
   /// mirrors this for the right side.
   /// </summary>
   private bool acceptPrimary() {
      return activeEvent == EVENT_ACCEPT.ALL || activeEvent == EVENT_ACCEPT.DIRECT_OFF || activeEvent == EVENT_ACCEPT.P_LEFT_ONLY;
   }

   private bool acceptSecondary() {
      return activeEvent == EVENT_ACCEPT.ALL || activeEvent == EVENT_ACCEPT.DIRECT_OFF || activeEvent == EVENT_ACCEPT.S_RIGHT_ONLY;
   }

   /// <summary>
   /// Notify IO of a progress underway
   /// </summary>
   private void progress(float f) {
      _progress = f;
      if ( displayCube ) {
         AugmentedPlayerManager.RProgress(f);
      }
   }

   #region PUBLIC_METHODS 

   /// <summary>
   /// Get is the IO it active (activation distance)
   /// </summary>
   /// <returns></returns>
   public bool isInRange() {
      return isinrange;
   }

   public Vector3 getHitpoint() {
      return hitpoint;
   }

   /// <summary>
   /// Option is a struct, so removeOption drops the first entry whose fields all compare equal; the
   /// array field compares by reference.
   /// </summary>
   public void addOption(string label , LogicItem[] lia , bool transient) {
      Option o;
      o.label = label;
      o.lia = lia;
      o.transient = transient;
      options.Add(o);
   }

   public void removeOption(Option o) {
      options.Remove(o);
   }

   public void clearOptions() {
      options.Clear();
   }

   /// <summary>
   /// Returns a copy, so changes to the array do not touch the list.
   /// </summary>
   public Option[] getOptions() {
      return options.ToArray();
   }

   /// <summary>
   /// RequireReceiver makes Unity log an error when no component under the receiver handles the
   /// message.
   /// </summary>
   public void processMessage(string message , string param) {
      Transform t = msgreceiver;
      if ( t==null ) {
         t = transform;
      }
      t.BroadcastMessage(message , param, SendMessageOptions.RequireReceiver);
   }

   public InteractiveObject.EVENT_ACCEPT getActiveEvent() {
      return activeEvent;
   }

   public void setEventAccept(InteractiveObject.EVENT_ACCEPT ea) {
      activeEvent = ea;
   }

   public void setDistance(float f) {
      this.distance = f;
   }

   /// <summary>
   /// lastready holds the last applied state, so the hooks and collider toggle run only on change.
   /// Start sets lastready to !ready so the first call always applies.
   /// </summary>
   public void setReady(bool b) {
      ready = b;
      if ( lastready!=ready ) {
         if ( tracecontrol ) {
            Debug.LogFormat(this , "[INTERACT] [{2}] IO: {0} state={1}" , this  , ready , Time.frameCount);
         }

         if ( ready ) {
            onReady();
         } else {
            onUnready();
         }

         if ( _collider ) {
            _collider.enabled = ready;
         }
      }
      lastready = ready;
   }

   public bool isReady() {
      return ready;
   }

   public void setDisplayCube(bool b) {
      this.displayCube = b;
   }

   public void setForceHUD(bool f) {
      forceHUD = f;
   }

   [Obsolete]
   public void setStareTilt(bool b) {
   }

   public void setStareTime(long i) {
      stareTime = i;
   }

   /// <summary>
   /// The enum value becomes the same kind of threshold as msstared; VFAST and IMMEDIATE are at or
   /// below 20, so they report no progress.
   /// </summary>
   public void setStareTime(STARE_TIME i) {
      setStareTime((int)i);
   }

   /// <summary>
   /// &amp;&amp; binds tighter than ||, so this is false when not ready or when all four hints are
   /// empty.
   /// </summary>
   public bool hasContent() {
      if ( !ready || string.IsNullOrEmpty(getTopHint()) && string.IsNullOrEmpty(getDirectHint()) && string.IsNullOrEmpty(getLeftHint()) && string.IsNullOrEmpty(getRightHint()) ) {
         return false;
      }
      return true;
   }

   public bool getForceHud() {
      return forceHUD;
   }

   /// <summary>
   /// Forcibly release IO control
   /// </summary>
   /// <returns></returns>
   public bool forceRelease() {
      if ( this==_default ) {
         if ( tracecontrol ) {
            Debug.LogWarningFormat(this , "[INTERACT] [{1}] {0} forceRelease() is forbiden" , cio , Time.frameCount);
         }
         return false;
      }
      _release();
      return requestControl(_default);
   }

   /// <summary>
   /// True if either the flag is set or this object is cio; _control and _release change both.
   /// </summary>
   public bool hasControl() {
      return control || cio == this;
   }

   public bool hasRepeatedControl() {
      return _last_io==this;
	}

	/// <summary>
	/// Doubles the per-frame stare increment, halving how long a stare takes.
	/// </summary>
	public static void setFastStareSpeed(bool b) {
		_STARE_SPEED = b ? 2000 : 1000;
	}

	#endregion

	#region STATIC_METHODS

	/// <summary>
	/// Release given IO, if is in control. command does not propagate to m_last_io on failure
	/// </summary>
	/// <returns></returns>
	public static bool releaseControl(InteractiveObject io) {
      // The default can never be released; the call is logged as an error and refused.
      if ( io==_default ) {
         Debug.LogErrorFormat(io.gameObject , "[INTERACT] cannot release default IO");
         return false;
      }

      // forceRelease hands control to the default through requestControl; only when that is refused
      // is the default assigned and controlled here, so its onControl runs once.
      if ( io.hasControl() ) {
         if ( !io.forceRelease() ) {
            cio = _default;
            _default._control();
         }
         return true;
      } else {
         Debug.LogErrorFormat(io.gameObject , "[INTERACT] cannot release {0}. {1} has control" , io , cio);
      }
      return false;

   }

   /// <summary>
   /// Unconditional handoff that skips the layer, bridge and distance checks; cio must not be null
   /// here.
   /// </summary>
   protected static bool dialogueControl(DialogControl io) {
      cio._release();
      cio = io;
      cio._control();
      return true;
   }

   /// <summary>
   /// Checks in order: bridge mode when VR is off (taps only, except in FULL_MODE), then the layer,
   /// then whether the holder can be displaced. A tap first re-evaluates the UI layer so the check
   /// sees the current one.
   /// </summary>
   protected static bool requestControl(InteractiveObject io , bool istap=false) {
      if ( !VRUI_DEBUG && !GameSettings.isVRActive() ) {
         // INTERACTIVE REDIRECT LOGIC===============================
         if ( io.bridge_mode==D3BRIDGE.DISABLED ) {
            return false;
         }
         if ( io.bridge_mode==D3BRIDGE.TAP_ONLY && !istap ) {
            return false;
         }
         if ( io.bridge_mode== D3BRIDGE.TWO_PHASE && !istap ) {
            return false;
         }
      }
      if ( istap ) {
         Controller.EvaluateUILayer();
      }

      if ( !Controller.isInLayer(io.vruiLayer) ) {
         return false;
      }

      // no CIO or CIO has no control
      if ( isDefaultIOActive() || cio==null || !cio.isActiveAndEnabled ) {

         // releases default io
         if ( isDefaultIOActive() ) {
            cio._release();
         }

         if ( io.stoprush ) {
            Controller.StopRush();
         }
         cio = io;
         cio._control();
         return true;
      } else if ( cio.hit.distance > io.hit.distance && io!=_default ) {

         // cio is too far
         if ( io.stoprush ) {
            Controller.StopRush();
         }
         cio._release();
         cio = io;
         cio._control();
         return true;
      } else if ( io.hasControl() ) {
         Debug.LogErrorFormat(io , "[INTERACT] [{1}] {0} IO has control already" , io , Time.frameCount);
         return true;
      } else {
         if ( tracecontrol ) {
            Debug.Log("[INTERACT] Cannot give control to " + io.getIOId() + " " + cio.getIOId() + " has control");
         }
      }
      return false;
   }

   /// <summary>
   /// The id must be in the UTILS.toIdString form used when it was indexed.
   /// </summary>
   public static InteractiveObject getIo(string id) {
      return STORE.ContainsKey(id) ? STORE[id] : null;
   }

   /// <summary>
   /// Set given IO as the default on (there can be only one)
   /// </summary>
   public static void setDefaultIO(InteractiveObject io) {
      if ( tracecontrol ) {
         Debug.Log("[INTERACT] Default IO set to " + io);
      }
      _default = io;
      _default._control();
      if ( cio==null ) {
         cio = _default;
      }
   } 

   /// <summary>
   /// Only warns when unset; with both fields null it still returns true.
   /// </summary>
   public static bool isDefaultIOActive() {
      if ( _default==null ) {
         Debug.LogWarning("[INTERACT] No default CIO set.");
      }
      return cio == _default;
   }

   public static InteractiveObject getDefaultIo() {
      return _default;
   }

   public static InteractiveObject getCio() {
      return cio;
   }

   public virtual bool getUseFlick() {
      return useflick;
   }

   public static void leftFlick() {
      // controller flick
      if ( cio!=null && cio.getUseFlick() ) {
         leftTrig();
      }
   }

   public static void rightFlick() {
      // controller flick
      if ( cio!=null && cio.getUseFlick() ) {
         rightTrig();
      }
   }

   /// <summary>
   /// Moves the stare counter up to the threshold, so the next DeferredUpdate fires the event. cio
   /// must be set.
   /// </summary>
   public static void Trigger() {
      // magnetic trigger
      if ( tracecontrol ) {
         Debug.Log("[INTERACT] One way (magnet/button/...) trigger fired");
      }
      if ( cio.msstared<cio.stareTime ) {
         cio.msstared = cio.stareTime;
      }
   }

   /// <summary>
   /// DIRECT_ONLY objects get onStared; otherwise the primary side must be accepted. rightTrig
   /// mirrors this with the secondary side.
   /// </summary>
   public static void leftTrig() {
      if ( cio != null ) {
         if ( cio.activeEvent == EVENT_ACCEPT.NONE ) {
            Debug.LogWarningFormat("[INTERACT] {0} trigger canceled. Object accepts no events" , cio);
            return;
         }
         if ( cio.ready ) {
            if ( cio.getActiveEvent() == EVENT_ACCEPT.DIRECT_ONLY ) {
               cio.onStared();
            } else if ( cio.acceptPrimary() ) {
               cio.onLeftTilt();
            } else {
               Debug.LogWarningFormat("[INTERACT] {0} trigger canceled. Event denied" , cio);
            }
         } else {
            Debug.LogWarningFormat("[INTERACT] {0} trigger canceled. Object is not ready anymore." , cio);
         }
      } else {
         Debug.LogWarningFormat("[INTERACT] Trigger canceled. Object has been released");
      }
   }

   public static void rightTrig() {
      if ( tracecontrol ) {
         Debug.Log("[INTERACT] RIGHT/SEC ACTION::" + cio);
      }
      if ( cio!=null ) {
         if ( cio.activeEvent==EVENT_ACCEPT.NONE ) {
            Debug.LogWarningFormat("[INTERACT] {0} trigger canceled. Object accepts no events" , cio);
            return;
         }

         if ( cio.ready ) {
            if ( cio.getActiveEvent() == EVENT_ACCEPT.DIRECT_ONLY ) {
               cio.onStared();
            } else if ( cio.acceptSecondary() ) {
               cio.onRightTilt();
            } else {
               Debug.LogWarningFormat("[INTERACT] {0} trigger canceled. Event denied" , cio);
            }
         } else {
            Debug.LogWarningFormat("[INTERACT] {0} trigger canceled. Object is not ready anymore." , cio);
         }
      } else {
         Debug.LogWarningFormat("[INTERACT] Trigger canceled. Object has been released");
      }
   }

   public static void setLateLock(bool b) {
      latelock = b;
   }

   public static void setUseFlick(bool b) {
      useflick = b;
   }

   /// <summary>
   /// Get IO stare progress the [0,1] range
   /// </summary>
   public static float getStareProgress() {
      return cio.stared ? 0 : _progress;
   }

   /// <summary>
   /// A lower enum value has priority.
   /// </summary>
   public static bool hasPriorityOver(VRUI_LAYER layera , VRUI_LAYER layerb) {
      return layera < layerb;
	}

	#endregion

	#region CYLINDER_ACTIVATION

   [Flags]
   public enum EVENT_ACCEPT { ALL=1, DIRECT_ONLY=1<<1 , DIRECT_OFF=1<<2 , P_LEFT_ONLY=1<<3 , S_RIGHT_ONLY=22 , NONE=50 }
   protected enum D3BRIDGE { DISABLED=-1 , TAP_ONLY=0 , FULL_MODE=1 , TWO_PHASE=2 }
   /// <summary>
   /// Thresholds compared with msstared in sampdelay units.
   /// </summary>
   public enum STARE_TIME { MED=666 , MED_FAST=500 , FAST=333 , VFAST=20 , LONG=3000 , IMMEDIATE=0 }

   #endregion

   #region STARE_ACTIVATION
   private List<Option> options = new List<Option>();
   public struct Option {
      public string label;
      public LogicItem[] lia;
      public bool transient;
   }

   /// <summary>
   /// In this mode the first d3hit only takes control, and a later tap while holding it fires the
   /// event.
   /// </summary>
   public void set2Phase3DMode() {
		this.bridge_mode = D3BRIDGE.TWO_PHASE;
	}

   /// <summary>
   /// Manual raycast hit
   /// </summary>
   public void d3hit() {
      if ( !isReady() ) {
         return;
      }
      bool t = hasControl();

      // Releases another non-default holder first, so requestControl takes its free-takeover
      // branch.
      if ( !t && !isDefaultIOActive() ) {
         if ( tracecontrol ) {
            Debug.LogFormat(this , "[INTERACT] Switching active IO to " + this);
         }
         releaseControl(getCio());
      }

      if ( !t ) {
         if ( !requestControl(this , true) ) {
            return;
         }
         if ( bridge_mode == D3BRIDGE.TWO_PHASE ) {
            return;
         }
      }

      if ( tracecontrol ) {
         Debug.Log("[INTERACT] 3D Event accepted for " + this);
      }
      // ALL and DIRECT_ONLY fire onStared directly; the side modes go through the static trig
      // methods, which act on cio, which is this object by now.
      switch ( getActiveEvent() ) {
         case EVENT_ACCEPT.DIRECT_ONLY:
         onStared();
         break;
         case EVENT_ACCEPT.P_LEFT_ONLY:
         leftTrig();
         break;
         case EVENT_ACCEPT.S_RIGHT_ONLY:
         rightTrig();
         break;
         case EVENT_ACCEPT.NONE:
         break;
         case EVENT_ACCEPT.ALL:
         onStared();
         break;
         case EVENT_ACCEPT.DIRECT_OFF:
         leftTrig();
         break;
      }
      // Releasing after the event makes each tap a single action and returns control to the
      // default.
      releaseControl(this);
      return;

   }

   public UnityEngine.Renderer getIORenderer() {
      return _renderer;
   }

   public UnityEngine.Collider getIOCollider() {
      return _collider;
   }
   #endregion
   #region UPDATE_METHODS
   protected virtual void ioStart() {
   }
   protected virtual void ioUpdate() {
   }
   #endregion

   #region ON_EVENT_METHODS
   protected virtual void onLeftTilt() {
      Debug.LogWarningFormat("[INTERACT] {0} Primary event fired but not defined." , gameObject.name);
   }
   /// <summary>
   /// With no override, secondary events fall back to the primary one, and onStared below does the
   /// same.
   /// </summary>
   protected virtual void onRightTilt() {
      Debug.LogWarningFormat("[INTERACT] {0} Secondary event fired but not defined. Firing primary event" , gameObject.name);
      onLeftTilt();
   }
   protected virtual void onLook(long ms) {
   }
   protected virtual void onReady() {
   }
   protected virtual void onUnready() {
   }
   protected virtual void onStared() {
      Debug.LogWarningFormat("[INTERACT] {0} direct event fired but not defined. Firing primary event" , gameObject.name);
      onLeftTilt();
   }
   protected virtual void onVisible() {
   }
   protected virtual void onControl() {
   }
   protected virtual void onRelease() {
   }

   #endregion

   #region BITS_RELATED
   /// <summary>
   /// Fires the direct event with no readiness, acceptance or control checks.
   /// </summary>
   public static void debugStare(InteractiveObject io) {
      io.onStared();
   }
   #endregion

   #region ABSTRACT_METHODS
   public abstract string getLeftHint();
   public abstract string getRightHint();
   [Obsolete]
   public abstract string getTopHint();
   public abstract string getDirectHint();
   public abstract string getSightHint();
   public abstract string getIOId();
   #endregion
}
/// <summary>
/// Fixed hints: direct and sight text show the id, right shows "Look", and the others are empty.
/// </summary>
[Obsolete]
public abstract class SimpleInteractiveObject : InteractiveObject {

   public override string getLeftHint() {
      return string.Empty;
   }

   public override string getRightHint() {
      return "Look";
   }

   public override string getTopHint() {
      return string.Empty;
   }

   public override string getDirectHint() {
      return getIOId();
   }

   public override string getSightHint() {
      return getIOId();
   }
}
