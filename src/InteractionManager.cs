using UnityEngine;

/// <summary>
/// Base for scripted behaviours; the bridge on the same object forwards every event here.
/// </summary>
[RequireComponent(typeof(InteractionManagerBridge))]
public abstract class InteractionManager : MonoBehaviour {


    [Header("Interation Manager", order = 0)]
    [Header("Properties", order = 1)]
    public string id;
    public string label;
    public bool nolabel=false;
    private string _label;
    protected InteractiveObject manager;

    public bool showcube=true;
    public InteractiveObject.STARE_TIME staretime=InteractiveObject.STARE_TIME.MED;

    /// <summary>
    /// Lazily attaches through the bridge when asked before the bridge has started.
    /// </summary>
    public InteractiveObject getManager()
        {
        if (manager == null)
            GetComponent<InteractionManagerBridge>().init();
        return manager;
        }

    /// <summary>
    /// Applies stare time and cube display to the object, then picks the label: empty if nolabel,
    /// else the label field, else the id.
    /// </summary>
    public void attach(InteractiveObject io)
        {
        manager = io;
        manager.setStareTime(staretime);
        manager.setDisplayCube(showcube);
        

        if (string.IsNullOrEmpty(id))
            id = manager.transform.name;
        if (nolabel)
            {
            _label = string.Empty;
            }
        else if (!string.IsNullOrEmpty(label))
            {
            _label = label;
            }
        else if (string.IsNullOrEmpty(_label))
          _label = id;

        // Subclass setup runs last, so manager and id are set by then.
        onAwake();
        }

    /// <summary>
    /// Ignored while nolabel is set.
    /// </summary>
    protected void setlabel(string l)
        {
        if (nolabel) return;
        _label = l;
        }

    protected virtual void onAwake()
        {
        }

    // Like onStared, but called each updateinteraction
     public virtual void onLook(long ms)
        {
        
        }

    // Called on first stared
    public virtual void onVisible()
        {
        
        }
    // Called on control triggered
    public virtual void onControl()
        {
        }
    // Called on control off
    public virtual void onRelease()
        {
        }

    // Called on each stared
    public virtual void onStared()
        {
        }

    // Called on left tilt
    public virtual void onLeftTilt()
        {
        }

    // Called on right tilt
    public virtual void onRightTilt()
        {
        }

    // Hint display on left hint
    public virtual string getLeftHint()
        {
        return null;
        }

    // Hint display on right hint
    public virtual string getRightHint()
        {
        return null;
        }

    // Hint display on premier plan
    public virtual string getDirectHint()
        {
        return null;
        }

    // Nom de l'objet que l'on regarde
    public virtual string getName()
        {
        return _label;
        }


    public string getid()
        {
        return UTILS.toIdString(id);
        }
    }
