using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// ExGameSate - Enregistre les variables du jeu pendant la session de jeu.
/// </summary>
public class GameState
{
    /// <summary>
    /// SAVED_SCENE has no prefix; mapname returns such keys unchanged.
    /// </summary>
    public enum SCOPE
    {
        TRANSIENT = 0, SAVED_GLOBAL = 1, SAVED_SCENE = 2, PARAMETER = 3
    }

    /// <summary>
    /// Active la trace pour cette classe uniquement.
    /// </summary>
    public static readonly bool trace = false;

    /// <summary>
    /// Prefixe pour les variables de save
    /// </summary>
    private static readonly string PREFIX = "_GAMESAVE0_";


    /// <summary>
    /// Store the last scene loaded to check whether to keep
    /// variable storage on scene init.
    /// </summary>
    private static readonly string LAST_SCENE_KEY = "#GAMESAVE_SCENE_";

    /// <summary>
    /// Store the last scene hash loaded to check whether to keep
    /// variable storage on scene init.
    /// </summary>
    private static readonly string LAST_HASH_KEY = "#GAMESAVE_HASH_";

    /// <summary>
    /// Prefix used to declare transient variables that do not persist for the session
    /// </summary>
    public static readonly string TRANSIENT = "_";

    /// <summary>
    /// prefix used to declare client parameter variable (saved globally)
    /// </summary>
    public static readonly string PARAMETER = "$";

    /// <summary>
    /// Prefix used to declare storage variables (saved globally)
    /// </summary>
    public static readonly string STORE = "#";

    /// <summary>
    /// Liste des variables de jeux.
    /// </summary>
    private static Dictionary<string, string> vars = new Dictionary<string, string>();

    /// <summary>
    /// Indique si la position dans la scene a changée. 
    /// Conserve les variables si faux.
    /// </summary>
    private static bool _scene_changed = false;

    /// <summary>
    /// Set by newscene and keepscene. Until then, retr warns when it reads a scene-scoped key from
    /// the preferences.
    /// </summary>
    private static bool _scene_checked = false;

    /// <summary>
    /// Hash for the current scene
    /// </summary>
    private static string _scene_hash = string.Empty;


    /// <summary>
    /// Alls the keys.
    /// </summary>
    /// <returns>The keys.</returns>
    public static Dictionary<string, string>.KeyCollection allKeys()
    {
        // Live view of the dictionary. A store, a reset or a first-time retr during enumeration
        // changes it and makes the enumeration throw.
        return vars.Keys;
    }

    /// <summary>
    /// Initialisation d'un gamestate
    /// </summary>
    public static void newscene(bool force = false)
    {
        // we keep the parameters
        if (trace)
        {
            if (!force)
            {
                Debug.Log("gamestate>Initializing gamestate system.");
            }
            else
            {
                Debug.Log("gamestate>Initializing gamestate system (scene reset).");
            }
        }

        List<String> todel = new List<string>();
        // Only "$" parameters and "__" keys survive in memory. Other keys, "#" ones included, are
        // dropped; "#" values are reloaded from the preferences on the next retr.
        foreach (string var in vars.Keys)
        {
            if (!var.StartsWith(GameState.PARAMETER))
            {
                if (!var.StartsWith("__"))
                {
                    todel.Add(var);
                }
            }
        }
        foreach (String del in todel)
        {
            vars.Remove(del);
        }


        // A new scene hash starts a fresh scene-scoped save. Calling with force or entering a
        // different level leaves the earlier scene values unreachable, while reloading the same
        // level reuses the stored hash.
        _scene_changed = force || !APIGateway.UnityLevelName().Equals(retr(LAST_SCENE_KEY));
        _scene_checked = true;
        if (_scene_changed)
        {
            // 24 hex digits of the UTC ticks plus an underscore: ticks 255 give
            // "0000000000000000000000FF_".
            _scene_hash = DateTime.UtcNow.Ticks.ToString("X24") + "_";
            // LAST_SCENE_KEY and LAST_HASH_KEY start with "#", so they are saved globally and not
            // under the hash they record.
            store(LAST_SCENE_KEY, APIGateway.UnityLevelName());
            store(LAST_HASH_KEY, _scene_hash);
        }
        else
        {
            _scene_hash = retr(LAST_HASH_KEY);
        }

        if (trace)
        {
            Debug.LogFormat("gamestate>scene hash = {0}", _scene_hash);
        }
    }



    /// <summary>
    /// Keeps the scene settings as session settings (debug)
    /// </summary>
    public static void keepscene()
    {
        // debug
        _scene_hash = retr(LAST_HASH_KEY);
        // Does not clear memory or change _scene_changed.
        _scene_checked = true;
    }

    /// <summary>
    /// Indique si une variable existe
    /// </summary>
    /// <param name="key">Identifier.</param>
    public static bool exists(string key)
    {
        return vars.ContainsKey(key);
    }

    /// <summary>
    /// Stockes la variable.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="val">Value.</param>
    public static void store(string key, string val)
    {
        // A value containing "{" must start with "{" and end with "}". Otherwise an error is
        // logged, but the value is still stored: "{a}" passes, "x{a}" is logged.
        if (!String.IsNullOrEmpty(val) && val.Contains("{"))
        {
            if (!val.StartsWith("{") || !val.EndsWith("}"))
            {
                Debug.LogErrorFormat("Forbiden char for {0}={1}", key, val);
            }
        }


        if (exists(key))
        {
            if (trace)
            {
                Debug.LogFormat("gamestate>override {0}={2} (prev={1})", key, vars[key], val);
            }
            vars[key] = val;
        }
        else
        {
            if (trace)
            {
                Debug.LogFormat("gamestate>set {0}={1}", key, val);
            }
            vars.Add(key, val);
        }



        // Persisting vars are stored in file
        if (!key.StartsWith(TRANSIENT) && !key.StartsWith(PARAMETER))
        {

            // Keys starting with "_" or "$" stay in memory only. "#" keys are saved as PREFIX +
            // key and all others as PREFIX + scene hash + key, so "door" under hash "…FF_" becomes
            // "_GAMESAVE0_…FF_door".
            string realkey = PREFIX;
            if (!key.StartsWith(GameState.STORE))
            {
                realkey += _scene_hash; // make variable scene-dependent
            }

            if (trace)
            {
                Debug.LogFormat("gamestate>Store {0}={1} ({2})", key, val, realkey + key);
            }
            GameSettings.setProperty(realkey + key, val);
        }
    }



    /// <summary>
    /// Stockes la variable.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="val">Value.</param>
    public static void store(string key, float val)
    {
        store(key, val.ToString());
    }

    /// <summary>
    /// Stockes la variable.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="val">Value.</param>
    public static void store(string key, int val)
    {
        store(key, val.ToString());
    }

    public static void store(string key, bool b)
    {
        // Booleans are stored as "1" or "0", which retrb and retr3b read back.
        store(key, b ? 1 : 0);
    }

    /// <summary>
    /// Incrémente la valeur de f2 d'une variable.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="f2">F2.</param>
    public static void add(string key, float f2)
    {
        // A missing or non-numeric variable counts as 0, so add on an unset key stores f2 itself
        // and incr on it stores 1.
        store(key, retrf(key) + f2);
    }

    /// <summary>
    /// Incrémente la valeur de f2 d'une variable.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="f2">F2.</param>
    public static void add(string key, int f2)
    {
        store(key, retrn(key) + f2);
    }

    /// <summary>
    /// Restitue la valeur d'une variable sous la forme d'une chaine.
    /// </summary>
    /// <returns>The retr.</returns>
    /// <param name="key">Key.</param>
    public static string retr(string key)
    {
        if (trace)
        {
            Debug.LogFormat("gamestate>retr ({0})", key);
        }

        bool inmemory = false;
        string res = null;
        // Lookup order: memory first, then "#" keys from the global save, then scene keys from the
        // save only while the scene is unchanged. Anything else yields null.
        if (vars.ContainsKey(key))
        {
            res = vars[key];
            inmemory = true;
            if (trace)
            {
                Debug.LogFormat("gamestate>Retr (mem) {0}={1}", key, res);
            }
        }
        else if (key.StartsWith(GameState.STORE))
        {
            res = GameSettings.getStringProperty(PREFIX + key);
            if (trace)
            {
                Debug.LogFormat("gamestate>Retr (game) {0}={1}", key, res);
            }
        }
        else if (!key.StartsWith(TRANSIENT) && !key.StartsWith(PARAMETER) && !_scene_changed)
        {
            res = GameSettings.getStringProperty(PREFIX + _scene_hash + key);
            if (!_scene_checked)
            {
                Debug.LogWarningFormat("gamestate>Retr (dirty) {0}={1} ({2})", key, res, PREFIX + _scene_hash + key);
            }
            else if (trace)
            {
                Debug.LogFormat("gamestate>Retr (scene) {0}={1}  ({2})", key, res, PREFIX + _scene_hash + key);
            }
        }
        else
        {
            if (trace)
            {
                Debug.LogFormat("gamestate>Retr (reset) {0}", key);
            }
        }

        // Whatever was found, null included, is cached. Later reads of the key never touch the
        // preferences, and exists(key) becomes true.
        if (!inmemory)
        {
            // We store the value if we got it from file
            vars.Add(key, res);
        }

        // Used by choices
        if (res == null && key.StartsWith(PARAMETER))
        {
            if (trace) Debug.LogWarningFormat("gamestate>Retr {0} not found", key);
        }


        return res;
    }

    public static bool isSceneScope(string varname)
    {
        // Must match the rule in store so that reset removes the same preference key store wrote.
        return !varname.StartsWith(TRANSIENT) && !varname.StartsWith(PARAMETER) && !varname.StartsWith(STORE);
    }

    public static string mapname(string key, SCOPE s)
    {
        // Null or empty keys come back unchanged. A prefix is added only when missing: "x" with
        // SAVED_GLOBAL gives "#x", and "#x" stays "#x".
        if (String.IsNullOrEmpty(key))
        {
            return key;
        }
        switch (s)
        {
            case SCOPE.PARAMETER:
                return key.StartsWith(PARAMETER) ? key : PARAMETER + key;
            case SCOPE.SAVED_GLOBAL:
                return key.StartsWith(STORE) ? key : STORE + key;
            case SCOPE.TRANSIENT:
                return key.StartsWith(TRANSIENT) ? key : TRANSIENT + key;
            default:
                return key;
        }
    }

    /// <summary>
    /// Restitue la valeur d'une variable sous la forme d'un entier.
    /// Zero si non trouvée ou non nummerique.
    /// </summary>
    /// <returns>The retr n.</returns>
    /// <param name="key">Key.</param>
    public static int retrn(string key)
    {
        return atoi(retr(key));
    }

    /// <summary>
    /// Retrieves a variable as a floating point number.
    /// If the variable is not set, return 0. 
    /// </summary>
    /// <returns>A float</returns>
    /// <param name="key">Key.</param>
    public static float retrf(string key)
    {
        return UTILS.atof(retr(key));
    }

    /// <summary>
    /// Sets a storage value to its previous value +1
    /// </summary>
    /// <param name="key">Key.</param>
    public static int incr(string key)
    {
        int res = 1 + retrn(key);
        GameState.store(key, res);
        return res;
    }

    /// <summary>
    /// Sets a storage value to its previous value -1
    /// </summary>
    /// <param name="key">Key.</param>
    public static int decr(string key)
    {
        int res = -1 + retrn(key);
        GameState.store(key, res);
        return res;
    }

    /// <summary>
    /// Check whether a variable is non-zero
    /// </summary>
    /// <returns>if variable is non zero</returns>
    /// <param name="key">Key.</param>
    public static bool retrb(string key)
    {
        // Null or empty is false, non-numeric text is true, and a number is true unless it is 0:
        // "abc" and "2" give true, "0" gives false.
        string res = retr(key);
        if (String.IsNullOrEmpty(res))
        {
            return false;
        }
        else
        {
            int y;
            if (!Int32.TryParse(res, out y))
            {
                return true;
            }
            return !(y == 0);
        }

    }

    public static BOOL3 retr3b(string key)
    {
        string res = retr(key);
        if (String.IsNullOrEmpty(res))
        {
            return BOOL3.DEFAULT;
        }
        else
        {
            int y;
            // Non-numeric text reads as YES. A number is cast to BOOL3 as it is, with no range
            // check.
            if (!Int32.TryParse(res, out y))
            {
                return BOOL3.YES;
            }
            return (BOOL3)y;
        }
    }

    public static bool equals(string key, string val)
    {
        // A null val matches only a variable with no value.
        if (val == null)
        {
            return retr(key) == null;
        }
        return val.Equals(retr(key));
    }

    public static bool greater(string key, string val)
    {
        if (String.IsNullOrEmpty(val))
        {
            return false;
        }

        return greater(key, UTILS.atof(val));
    }

    /// <summary>
    /// Returns whether the value of the variable is greater than a value.
    /// If the variable is not set, returns false.
    /// </summary>
    /// <returns>if variable value is greater than argument</returns>
    /// <param name="key">Key.</param>
    /// <param name="val">Value.</param>
    public static bool greater(string key, float val)
    {
        // An unset variable is never greater, even than a negative value.
        if (retr(key) == null)
        {
            return false;
        }
        return retrf(key) > val;
    }

    /// <summary>
    /// Sets the storage to a reandom value to or zero.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="val">Value.</param>
    [Obsolete]
    public static void random(string key, float val)
    {
        // val is a percentage: 30 gives 0.7. A true draw from fetchbool stores 0, otherwise 1.
        float prop_null = (100f - val) / 100f;
        store(key, RandomManager.fetchbool(prop_null) ? 0 : 1);
    }

    /// <summary>
    /// Sets the random.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="val">Value.</param>
    [Obsolete]
    public static void irandom(string key, float val, float ceil)
    {
        store(key, (UTILS.randomrange(val) + ceil).ToString());
    }

    /// <summary>
    /// Resets the specified variable value
    /// </summary>
    public static void reset(string key)
    {
        // Removes the key from both memory and the save, using the same scope rule as store.
        vars.Remove(key);

        string realkey = PREFIX;
        if (isSceneScope(key))
        {
            realkey += _scene_hash;
        }

        if (trace)
        {
            Debug.LogFormat("gamestate>reset {0} ({1})", key, realkey + key);
        }

        GameSettings.removeProperty(realkey + key);
    }

    /// <summary>
    /// Converts the specified label to its variable localization value.
    /// </summary>
    /// <returns>The convert.</returns>
    /// <param name="label">Label.</param>
    /// <param name="scope">Scope.</param>
    public static string convert(string label, SCOPE scope)
    {
        return retrl(mapname(label, scope));
    }

    /// <summary>
    /// Retrieves a localized variable
    /// </summary>
    public static string retrl(string label)
    {

        if (String.IsNullOrEmpty(label))
        {
            return label;
        }

        // Falls back once to the "$" form of the id, so there are at most two lookups. If both are
        // empty, the label itself is returned.
        string the_string = retr(UTILS.toIdString(label));
        if (String.IsNullOrEmpty(the_string))
        {
            if (!UTILS.toIdString(label).StartsWith("$"))
            {
                return retrl("$" + UTILS.toIdString(label));
            }
            else
            {
                Debug.LogWarning("gamestate>No langage entry for " + UTILS.toIdString(label));
                return label;
            }
        }
        else
        {
            return the_string;
        }
    }

    private static int atoi(string s)
    {
        return UTILS.atoi(s);
    }
}
