/*
 * Typed string enumeration of moods, built like CHAR: the constructor registers each instance in a
 * shared dictionary, and Key returns the matching instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 기분열거체
/// </summary>
public sealed class MOOD
{
    static Dictionary<string, MOOD> index = new Dictionary<string, MOOD>();

    /// <summary>
    /// 평상심
    /// </summary>
    public static readonly MOOD NEUTRAL = new MOOD("neutral");
    public static readonly MOOD SMILE = new MOOD("smile");
    public static readonly MOOD SLEEP = new MOOD("sleep");
    public static readonly MOOD FEAR = new MOOD("fear");
    public static readonly MOOD DOUBT = new MOOD("doubt");
    public static readonly MOOD SLEEPY = new MOOD("sleepy");
    public static readonly MOOD SAD = new MOOD("sad");

    MOOD(string value)
    {
        this.Value = value;
        index.Add(value, this);
    }

    public static MOOD Key(string s)
    {
        // An unregistered string starting with "extra" builds a new MOOD, which the constructor
        // registers so later lookups return that same instance; any other unknown string throws
        // KeyNotFoundException.
        if (!index.ContainsKey(s)&&s.StartsWith("extra"))
        {
            return new MOOD(s);
        }
        return index[s];
    }
    public string Value { get; private set; }
}
