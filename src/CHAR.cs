/*
 * Typed string enumeration of characters: each static instance adds its string value to a shared
 * dictionary as it is built, and Key maps a string back to that instance.
 */
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// 캐릭터열거체
/// </summary>
public sealed class CHAR
{
    /// <summary>
    /// This must stay above the instance fields, because static initializers run in textual order
    /// and the constructors write into it.
    /// </summary>
    static Dictionary<string, CHAR> index = new Dictionary<string, CHAR>();

    /// <summary>
    /// 자기
    /// </summary>
    public static readonly CHAR SELF= new CHAR("self"); 
    public static readonly CHAR EDEN = new CHAR("eden");
    public static readonly CHAR MICK = new CHAR("ms");
    public static readonly CHAR REI = new CHAR("rei");
    public static readonly CHAR DEAN = new CHAR("dean");
    public static readonly CHAR MELUKSON = new CHAR("melukson");
    public static readonly CHAR MONICA = new CHAR("monica");
    
    CHAR(string value)
    {
        this.Value = value;
        // Dictionary.Add throws on a repeated value, so no two instances can share a string.
        index.Add(value, this);
    }

    public static CHAR Key(string s)
    {
        // An unknown key logs an error and returns null rather than throwing.
        if (!index.ContainsKey(s)){
            Debug.LogError("CHAR key is missing:"+s);
            return null;
        }
        return index[s];
    }

    public string Value { get; private set; }
}
