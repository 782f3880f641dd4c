/*
 * Drives one NPC's animator and eyes. It sets pose and talk flags, blinks at random, moves a stare
 * weight toward or away from the camera, and can steer the right hand by IK. FixedUpdate decides
 * whether to look and smooths starew toward 0 or 1. OnAnimatorIK feeds starew in as the look-at
 * weight. LateUpdate shifts the lids and hides the eye mesh while closeyes is set. Awake reads the
 * lid positions, so leftlid and rightlid must be assigned.
 */
using UnityEngine;

public class NPCController : MonoBehaviour {
    protected static readonly bool trace = false; 

    [System.Serializable]
    protected struct HandMovement
    {
        public Transform IKTarget;
        [Range(0f, 1.0f)]
        public float positionWeight;
        [Range(0f, 1.0f)]
        public float rotationWeight;
    }

	protected Animator animator;
    protected Vector3 startposition;

    public bool enforceposition;
    private bool closeyes;
    public  bool ready = true;
    public  Vector3 lidoffset = new Vector3(0f, 0.013f, 0.03f);

    public  Transform leftlid ;
    public  Transform rightlid;
    public  Transform eyemesh;
    
    [SerializeField]
    protected HandMovement rightHand;

    private Vector3 _lidsavel;
    private Vector3 _lidsaver;

    /// <summary>
    /// starep.x and starep.y are passed to RandomManager.fetchbool when choosing to look or look
    /// away, and starep.z is the SmoothDamp smoothing time.
    /// </summary>
    public Vector3 starep;
    private float starew;

    private bool lookat;
    private bool talk;

    private bool _forcelookat;
    private float _stare_speed;

    /// <summary>
    /// 서있는포즈
    /// </summary>
    public void pose_default()
    {
        animator.SetBool("STAND", true);
        animator.SetBool("LAID", false);
    }
    /// <summary>
    /// 누워있는포즈
    /// </summary>
    public void pose_lay()
    {
        animator.SetBool("STAND", false);
        animator.SetBool("LAID", true);
    }
    /// <summary>
    /// 잠을잠
    /// </summary>
    public void sleep()
    {
        // This doubles rather than sets the smoothing time, so two sleep calls without wakeup make
        // it four times longer.
        starep.z *= 2f;
        closeyes = true;
    }
    /// <summary>
    /// 잠을 깸
    /// </summary>
    public void wakeup()
    {
        // This halves the time and so undoes exactly one sleep.
        starep.z *= .5f;
        closeyes = false;
    }
    /// <summary>
    /// 바라보고있도 단언가?
    /// </summary>
    /// <param name="b">true:바라보여지고있음</param>
    public void islookedat(bool b)
    {
        if (b)
        {
            // The look is forced only when fetchbool returns true, so some calls leave the NPC
            // unforced.
            if (RandomManager.fetchbool(0.5f))
                forcelookat(true);
        }
        else
        {
            forcelookat(false);
        }
    }
    /// <summary>
    /// 바라볼지 말지 뒤집기
    /// </summary>
    public void lookedswitch()
    {
        forcelookat(!_forcelookat);
    }
    /// <summary>
    /// 말하기
    /// </summary>
    public void onStartTalking()
    {
        talk = true;
    }
    public void onEndTalking()
    {
        talk = false;
    }
    public bool isTalkOn()
    {
        return talk;
    }
    public void setRightHandIKTarget(Transform t)
    {
        rightHand.IKTarget = t;
    }
    void forcelookat(bool b)
    {
        _forcelookat = b;
    }

    void Awake()
    {
        animator = GetComponent<Animator>();
        startposition = transform.localPosition;
        this._lidsavel = leftlid.transform.localPosition;
        this._lidsaver = rightlid.transform.localPosition;
    }

    void FixedUpdate()
    {
        if (!ready)
            return;
        if (enforceposition)
        {
            transform.localPosition = startposition;
        }
        animator.SetBool("TALK", talk);

        // Blinks are skipped while closeyes is set, so a sleeping NPC is never woken by the 0.05 s
        // reset below.
        if (RandomManager.fetchbool(0.01f) && !closeyes)
        {
            closeyes = true;
            SceneUtils.instance.runIn(0.05f, () => { closeyes = false; });
        }
        // A new choice is made only when starew is near 0 or near 1, so each choice holds until
        // the smoothing nearly finishes. Talking enters this branch at any weight and keeps lookat
        // on.
        if (starew <= 0.01f || talk)
        {
            if (talk || _forcelookat || !RandomManager.fetchbool(starep.x))
            {
                lookat = true;
                if (NPCController.trace)
                    Debug.LogFormat("NPCController:FixedUpdate[{0}]:lookat={1}", this.transform.name, true);
            }
        }
        else if (starew >= 0.98f)
        {
            // Looking away happens only at full weight and never while forced. A talking NPC never
            // reaches this branch.
            if (!RandomManager.fetchbool(starep.y) && (!_forcelookat))
            {
                lookat = false;
                if (NPCController.trace)
                    Debug.LogFormat("NPCController:FixedUpdate[{0}]:lookat={1}", this.transform.name, false);
            }
        }
        // _stare_speed carries SmoothDamp's velocity between frames, and a larger starep.z makes
        // the turn slower.
        starew = Mathf.SmoothDamp(starew, lookat ? 1f : 0f, ref _stare_speed, starep.z);

    }
    void OnAnimatorIK()
    {
        if (!animator)
        {
            // Once set, ready stays false, which also stops FixedUpdate.
            ready = false;
        }
        if (!ready)
            return;

        animator.SetLookAtPosition(Controller.getCameraTransform().position);
        animator.SetLookAtWeight(starew);

        // Hand IK is applied only when a target is set, using the 0 to 1 weights set in the
        // inspector.
        if (rightHand.IKTarget != null)
        {
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, rightHand.positionWeight);
            animator.SetIKRotationWeight(AvatarIKGoal.RightHand, rightHand.rotationWeight);
            animator.SetIKPosition(AvatarIKGoal.RightHand, rightHand.IKTarget.position);
            animator.SetIKRotation(AvatarIKGoal.RightHand, rightHand.IKTarget.rotation);
        }
    }
    void LateUpdate()
    {
        // The eye mesh's active state records whether the lids are shut, so lids move once per
        // change. The offset is added to positions saved in Awake, so it never builds up.
        if (this.closeyes)
        {
            if (this.eyemesh.gameObject.activeSelf)
            {
                leftlid.localPosition = this._lidsavel+lidoffset;
                rightlid.localPosition = this._lidsaver+lidoffset;
                this.eyemesh.gameObject.SetActive(false);
            }
        }
        else
        {
            if(!this.eyemesh.gameObject.activeSelf )
            {
                leftlid.localPosition = this._lidsavel;
                rightlid.localPosition = this._lidsaver;
                this.eyemesh.gameObject.SetActive(true);
            }
        }
    }
}
