/*
 * Base for actions run with a parameter array; Do() passes null.
 */
using System;
using UnityEngine;

[Obsolete]
public abstract class ScriptAction : MonoBehaviour
{
    public abstract void Do(object[] parameters);
    
    public void Do() {
        Do(null);
    }
}
