/*
 * Links an interactable to its NPC's controller. Every few frames it checks whether the current
 * dialog speaker's value equals CharacterName and starts or ends talking on a change. Taking and
 * releasing control are passed on as being looked at.
 */
using UnityEngine;

public class NPCInteractionManager : IMScripted {
	[Header("NPC Properties", order = 10)]

    public string CharacterName;
    public Transform target;
    private NPCController controller;
    private byte _iframe= 0;

    protected override void onAwake()
    {
        base.onAwake();
        // The target needs an NPCController, or Update will fail when it uses controller.
        controller = target.GetComponent<NPCController>();    
    }
    private void Update()
    {
        // The counter resets after reaching 11, so the speaker check runs once per 11 Update
        // calls.
        this._iframe++;
        if (this._iframe > 10)
        {
            // A null speaker counts as nobody talking, and the name match is case-sensitive.
            bool talking = DialogControl.getWho() != null && DialogControl.getWho().Value.Equals(this.CharacterName);
            if(this.controller.isTalkOn())
            {
                if(!talking)
                    controller.onEndTalking();

            }
            else
            {
                if (talking)
                    controller.onStartTalking();

            }
            this._iframe = 0;
        }    

    }
    /**
     * name
     **/
    public override string getName()
    {
		return CharacterName;
	}
    /**
     * on control
     **/
    public override void onControl()
    {
        controller.islookedat(true);
    }

    public override void onRelease()
    {
        controller.islookedat(false);
    }
}
