/*
 * Interaction manager whose events are string keys resolved into LogicItem arrays. onAwake is
 * called from attach once the interactive object is set. It resolves the stare, primary (left) and
 * secondary (right) keys only for the event kinds the object accepts, and the control and release
 * keys only when their catch flags are set. Empty keys get defaults built from the sanitized id.
 * The event overrides then process the cached arrays with the manager as context, and do nothing
 * for a key that was never resolved.
 */
using UnityEngine;

public class IMScripted : InteractionManager
    {
    [Header("Scripted Interation Manager", order = 5)]

    [Header("Trigger - Direct/Talk", order = 6)]
    public string directhint;
    public string onstare;


    [Header("Trigger - Primary/Inspect/Look")]
    public string lefthint;
    public string onstareleft;
    [Header("Trigger - Secondary/Take/Move/Go To")]
    public string righthint;
    public string onstareright;

    [Header("Trigger - Events")]
    public bool catch_controlevent;
    public string oncontrol;
    public bool catch_releaseevent;
    public string onrelease;

    LogicItem[] p;
    LogicItem[] s;
    LogicItem[] t;

    LogicItem[] c;
    LogicItem[] r;

    
    protected override void onAwake()
        {
        //setup the onstare logiccontext

        string id =  getid();

        // Stare is resolved only for ALL and DIRECT_ONLY.
        if (manager.getActiveEvent() == InteractiveObject.EVENT_ACCEPT.ALL || manager.getActiveEvent() == InteractiveObject.EVENT_ACCEPT.DIRECT_ONLY)
            {
            // The default is "%" plus the id, for example "%door".
            if (string.IsNullOrEmpty(onstare))
                onstare = "%" + id ;
            if (!string.IsNullOrEmpty(onstare))
                p = LogicItem.at(onstare);
            }

        // The primary side is resolved for P_LEFT_ONLY, DIRECT_OFF and ALL. DIRECT_ONLY therefore
        // leaves s null, and left tilts do nothing.
        if (manager.getActiveEvent() == InteractiveObject.EVENT_ACCEPT.P_LEFT_ONLY || manager.getActiveEvent() == InteractiveObject.EVENT_ACCEPT.DIRECT_OFF || manager.getActiveEvent() == InteractiveObject.EVENT_ACCEPT.ALL)
            {
            if (string.IsNullOrEmpty(onstareleft))
                onstareleft = "%" + id + ":primary";
            if (string.IsNullOrEmpty(lefthint))
                Debug.LogWarning("Left/Primary hint is missing for " + this, this);
            if (!string.IsNullOrEmpty(onstareleft))
                s = LogicItem.at(onstareleft);
            }

        // The secondary side is resolved for S_RIGHT_ONLY, DIRECT_OFF and ALL. DIRECT_OFF gets
        // both sides but no stare.
        if (manager.getActiveEvent() == InteractiveObject.EVENT_ACCEPT.S_RIGHT_ONLY || manager.getActiveEvent() == InteractiveObject.EVENT_ACCEPT.DIRECT_OFF || manager.getActiveEvent() == InteractiveObject.EVENT_ACCEPT.ALL)
            {
            if (string.IsNullOrEmpty(onstareright))
                onstareright = "%" + id + ":secondary";
            if (string.IsNullOrEmpty(righthint))
                Debug.LogWarning("Right/Secondary hint is missing for " + this, this);
            if (!string.IsNullOrEmpty(onstareright))
                t = LogicItem.at(onstareright);
            }

        // c and r stay null unless their catch flags are set, so onControl and onRelease become
        // no-ops.
        if (catch_controlevent)
            {
            if (string.IsNullOrEmpty(oncontrol))
                oncontrol = "%" + id + ":oncontrol";
            c = LogicItem.at(oncontrol);
            }
        if (catch_releaseevent)
            {
            if (string.IsNullOrEmpty(onrelease))
                onrelease = "%" + id + ":onrelease";
            r = LogicItem.at(onrelease);
            }
        
        }
    

    void Reset()
        {
        // In the editor, id defaults to the transform name before getid sanitizes it.
        if (string.IsNullOrEmpty(id))
            { id = transform.name; }
        string idname = getid();


        // Unlike the event keys, the label is overwritten every time, as "$" plus the id.
        label = "$" + idname;

        if (string.IsNullOrEmpty(onstareleft))
            onstareleft = "%" + idname + ":primary";

        if (string.IsNullOrEmpty(onstareright))
            onstareright = "%" + idname + ":secondary";

        if (string.IsNullOrEmpty(onstare))
            onstare = "%" + idname;

        if (string.IsNullOrEmpty(oncontrol))
            oncontrol = "%" + idname + ":oncontrol";

        if (string.IsNullOrEmpty(onrelease))
            onrelease = "%" + idname + ":onrelease";
        }


    /// <summary>
    /// Goes through setlabel, which ignores the call when nolabel is set.
    /// </summary>
    public void changeLabel(string l)
        {
        setlabel(l);
        }
    /// <summary>
    /// Hints are returned raw; the bridge converts them through GameState before they are
    /// displayed.
    /// </summary>
    public override string getLeftHint()
        {
        return lefthint;
        }

    public override string getRightHint()
        {
        return righthint;
        }
    public override string getDirectHint()
        {
        return directhint;
        }

    public override void onStared()
        {
        if (p != null)
            LogicItem.process(p,manager);
        }

    public override void onLeftTilt()
        {
        if (s != null)
            LogicItem.process(s,manager);
        }

    public override void onRightTilt()
        {
        if (t != null)
            LogicItem.process(t,manager);
        }


    public override void onControl()
        {
        if (c != null)
            LogicItem.process(c, manager);
        }

    public override void onRelease()
        {
        if (r != null)
            LogicItem.process(r, manager);
        }
    }
