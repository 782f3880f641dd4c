/*
 * Runs an activation script when the camera looks within minangle..maxangle degrees of this
 * object, and a deactivation script when it leaves that cone. It can also require the paired
 * InteractionManagerBridge to be ready and in range. Awake builds both LogicItems and Start
 * registers for deferred updates. DeferredUpdate then recomputes the angle and fires a script only
 * when the state changes.
 */
using UnityEngine;

public class IMAngleBased : DeferredBehaviour {

    public float minangle;

    public float maxangle=15;

    public bool pairWithInteractionManager=true;

    [TextArea(2, 10)]
    public string activationscript;

    [TextArea(2, 10)]
    public string deactivationscript;

    private InteractionManagerBridge _imb;

    private bool _activated=false;

    private LogicItem on;
    private LogicItem off;

    private float _angle;
	
	void Awake()
        {
	    _imb =GetComponent<InteractionManagerBridge>();
        on = new LogicItem(this.transform, activationscript);
        off = new LogicItem(this.transform, deactivationscript);

        if (pairWithInteractionManager && ! _imb)
                Debug.LogWarning("Requested to pair but IM not found");
        }

    void Start()
        {
            register();
        }

    
 
    public override void DeferredUpdate()
        {
        bool check = true;

        if (pairWithInteractionManager&& _imb)
            {
            check &= _imb.isReady() && _imb.isInRange();
            }

        // The angle in degrees (0..180) between the camera-to-object direction and the camera's
        // forward. With the default maxangle of 15, an object 10 degrees off centre passes.
        _angle = Vector3.Angle(this.transform.position - Controller.getCameraTransform().position, Controller.getCameraTransform().forward);
        
        check &= (_angle >= minangle);
        check &= (_angle <= maxangle);

        // _activated starts false, so the deactivation script can only run after an activation.
        if (check != _activated)
            {
            if (check)
                LogicItem.process(on);
            else
                LogicItem.process(off);
            _activated=check;
            }
        }

}
