/*
 * Obsolete manager that forwards stare and tilt events to ScriptAction components assigned in the
 * inspector. A side's hint is reported only when that side has an action, so a side without an
 * action shows no hint. onAwake only warns when an action exists but its hint is empty.
 */
using UnityEngine;
using System;


[System.Obsolete]
public class IMGeneric : InteractionManager
    {
    [Header("Generic Interation Manager", order = 1)]
    public ScriptAction onstare;
    [Header("Trigger - Secondary/Inspect/Look")]
    public string lefthint;
    public ScriptAction onstareleft;
    [Header("Trigger - Tertiary/Take")]
    public string righthint;
    public ScriptAction onstareright;

    protected override void onAwake()
        {
        if (string.IsNullOrEmpty(lefthint) & onstareleft != null)
            Debug.LogWarning("Left hint is missing.");
        if (string.IsNullOrEmpty(righthint) & onstareright != null)
            Debug.LogWarning("Right hint is missing.");
        }
    
    public override string getLeftHint()
        {
        // Returns null rather than an empty string when there is no action.
        return onstareleft != null ? lefthint : null;
        }

    public override string getRightHint()
        {
        return onstareright != null ? righthint : null;
        }

    public override void onStared()
        {
        if (onstare != null)
            onstare.Do();
        }

    public override void onLeftTilt()
        {
        if (onstareleft != null)
            onstareleft.Do();
        }

    public override void onRightTilt()
        {
        if (onstareright != null)
            onstareright.Do();
        }

    }
