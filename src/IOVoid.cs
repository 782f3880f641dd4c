/*
 * Obsolete interactive object with an empty id and empty hints throughout. On start it applies its
 * trigger distance, hides the cube and marks itself ready.
 */
using UnityEngine;

[System.Obsolete]
public class IOVoid : InteractiveObject
    {
    [Tooltip("Trigger distance")]
    public float _distance = 4f;
    public override string getIOId()
        {
        return string.Empty;
        }

    public override string getLeftHint()
        {
        return string.Empty;
        }

    public override string getRightHint()
        {
        return string.Empty;
        }

    public override string getTopHint()
        {
        return string.Empty;
        }

    public override string getDirectHint()
        {
        return string.Empty;
        }

    public override string getSightHint()
        {
        // The sight hint mirrors the id, so it is empty too.
        return getIOId();
        }

    protected override void ioStart()
        {
        setDistance(_distance);
        setDisplayCube(false);
        setReady(true);
        }
    }
