/*
 * Connects an InteractiveObject to the InteractionManager on the same GameObject. It attaches the
 * manager at start, or earlier through init, and forwards every event to it. It also turns the
 * manager's raw hint and name strings into display text through GameState.convert. Each of the
 * four hint slots caches its last raw key and the converted value, so a conversion reruns only
 * when the key changes or after onControl clears the cache. Without a manager, events are ignored
 * and hints are empty.
 */
using UnityEngine;

public class InteractionManagerBridge : InteractiveObject {

    protected InteractionManager _im;

    /// <summary>
    /// Slot order: 0 left, 1 right, 2 direct, 3 name.
    /// </summary>
    private string[] hintcache = new string[] { string.Empty, string.Empty, string.Empty,string.Empty };
    private string[] hintval = new string[] { string.Empty, string.Empty, string.Empty, string.Empty };

    private static readonly bool trace = false;

    protected override void ioStart()
        {
        // getManager may have attached the manager already; a second attach repeats its setup.
        if (!_im)
            init();
        alwaysUpdate = false;
        }

    /// <summary>
    /// Public so InteractionManager.getManager can attach the manager before ioStart runs.
    /// </summary>
    public void init()
        {
        _im = GetComponent<InteractionManager>();
        if (_im)
            _im.attach(this);
        else if (trace)
            Debug.LogWarning(name + " has no InteractionManager", this);
        }

    private string hintCacheCheck(string key, int idx)
        {
        // An empty or null key returns empty without touching the cache.
        if (string.IsNullOrEmpty(key))
            return string.Empty;
        // For example, left key "$take" is converted on the first call; the next frame the key
        // still matches and the stored value is returned.
        if (!hintcache[idx].Equals(key))
            {
            this.hintcache[idx] = key;
            this.hintval[idx] = GameState.convert(key, GameState.SCOPE.PARAMETER);
            }
        return this.hintval[idx];
        }

    /// <summary>
    /// Only the keys are cleared. Since empty keys return before the comparison, every cleared slot
    /// misses on its next non-empty key and is converted again.
    /// </summary>
    void resetcache()
        {
        for (int i = 0; i < hintcache.Length; i++)
            hintcache[i] = string.Empty;
        }

    public override string getLeftHint()
        {
        return _im ? hintCacheCheck(_im.getLeftHint(),0) : string.Empty;
        }

    public override string getRightHint()
        {
        return _im ? hintCacheCheck(_im.getRightHint(), 1) : string.Empty;
        }

    public override string getTopHint()
        {
        return string.Empty;
        }

    public override string getDirectHint()
        {
        return _im ? hintCacheCheck(_im.getDirectHint(), 2) : string.Empty;
        }

    public override string getSightHint()
        {
        return _im ? hintCacheCheck(_im.getName(), 3) : string.Empty;
        }
    protected override void onControl()
        {
            // Clearing first means hints are converted afresh on later lookups, even when their
            // keys are unchanged.
            resetcache();
            if (_im) _im.onControl();
        }

    protected override void onLook(long ms)
        {
        if (_im) _im.onLook(ms);
        }

    protected override void onRelease()
        {
        if (_im) _im.onRelease();
        }

    protected override void onVisible()
        {
        if (_im) _im.onVisible();
        }

    protected override void onStared()
        {
        if (_im) _im.onStared();
        }

    protected override void ioUpdate()
        {
        }

    protected override void onLeftTilt()
        {
        if (_im) _im.onLeftTilt();
        }

    protected override void onRightTilt()
        {
        if (_im) _im.onRightTilt();
        }

    /// <summary>
    /// Without a manager the object's own name serves as the id (and it has no hints or events).
    /// </summary>
    public override string getIOId()
        {
            if (!_im)
                return name;
        return _im.getid();
        }
    }
