/*
 * Keeps game options as named on/off parameters whose state lives in three places: the preference
 * store through GameSettings, the session variables in GameState, and the engine side effect each
 * one switches. Each BoolGameParameter is built as a static field. Its constructor wipes the
 * preferences once if the init marker key is missing, reads the saved value or writes the default,
 * then registers itself in a list and in an id lookup. Later, applyAll replays every registered
 * parameter's action, and apply by name pushes a GameState value back into preferences first.
 * Every change is logged to analytics and may fire a scripted logic hook.
 */
using System.Collections.Generic;
using System;
using Firebase.Analytics;
using UnityEngine;

public abstract class GameParameter
{
    /// <summary>
    /// Filled by _register in construction order and walked by applyAll; it is null until the first
    /// parameter field is built.
    /// </summary>
    private static List<GameParameter> _all;

    /// <summary>
    /// Marker key checked by resetCheck; when the preferences lack it, they are all deleted and the
    /// key is written back.
    /// </summary>
    private static readonly string WEINIT_KEY = "WE_CONFIG_KEY__20161022a";

    protected string id;

    /// <summary>
    /// Maps each id to its parameter for the static apply(string). This field and the other static
    /// fields above the parameter fields must keep their place, since static initializers run in
    /// textual order and the parameter constructors use them.
    /// </summary>
    protected static Dictionary<string, GameParameter> idproxy = new Dictionary<string, GameParameter>();

    private static readonly bool trace = false;

    protected GameParameter()
    {

    }

    /// <summary>
    /// Confirme a valeur dr la variable de jeu.
    /// </summary>
    public abstract void apply();

    /// <summary>
    /// Recupere la valeur depuis le fichier des préférences.
    /// </summary>
    internal abstract void read();

    /// <summary>
    /// Réinitialise la valeur depuis le fichier des préférences et l'applique, ou la set selon les defauts.
    /// </summary>
    internal abstract void readFromStore();

    /// <summary>
    /// Two-state parameter whose value is a BOOL3, so an unsaved preference can be told apart from
    /// an explicit yes or no.
    /// </summary>
    public class BoolGameParameter : GameParameter
    {

        /// <summary>
        /// Side effects run by enable and disable; either may be null, which only logs a warning.
        /// </summary>
        protected Action d, e;

        protected BOOL3 value;

        /// <summary>
        /// Order matters: resetCheck runs before read, so a wiped store is what gets read. The
        /// default is written with setEnabled or setDisabled, which persist without running an
        /// action; actions run later through apply.
        /// </summary>
        internal BoolGameParameter(string id, Action enable, Action disable, bool _default)
        {
            this.id = id;
            this.e = enable;
            this.d = disable;

            resetCheck();

            read();
            if (value == BOOL3.__NOT_SET__)
            {
                if (_default)
                {
                    this.value = BOOL3.YES;
                    setEnabled();
                }
                else
                {
                    this.value = BOOL3.NO;
                    setDisabled();
                }
                Debug.LogFormat("BoolGameParameter initialisation: {0}={1}", id, value);
            }

            GameParameter._register(this);

            if (GameParameter.trace)
            {
                Debug.LogFormat("BoolGameParameter {0}={1}", id, value);
            }
        }

        /// <summary>
        /// Restitue l'etat à partir du fichier de préférences.
        /// </summary>
        override internal void readFromStore()
        {
            // The GameState value, read as an int and cast, becomes the new preference; apply then
            // rereads it from preferences and runs the matching action.
            value = (BOOL3)GameState.retrn(id);
            GameSettings.setProperty(id, value);
            log(value.ToString());
            apply();
        }

        /// <summary>
        /// The chained constructor finishes first with null actions, which it never invokes; both
        /// wrappers are then set to call a with true or false.
        /// </summary>
        internal BoolGameParameter(string id, Action<bool> a, bool _default)
            : this(id, null, null, _default)
        {
            e = () =>
            {
                a(true);
            };

            d = () =>
            {
                a(false);
            };

        }

        [Obsolete]
        internal BoolGameParameter(string id, bool _default) : this(id, null, null, _default)
        {

        }

        /// <summary>
        /// Only a YES is mirrored into GameState as true; any other value leaves the session
        /// variable as it was.
        /// </summary>
        override internal void read()
        {
            this.value = GameSettings.getProperty(id);
            if (value.Equals(BOOL3.YES))
            {
                GameState.store(id, true);
            }
        }

        /// <summary>
        /// Rereads the preference and replays the action with persist off, so the stored value is
        /// not rewritten, but the parameter-change hook still fires.
        /// </summary>
        override public void apply()
        {
            if (GameParameter.trace)
            {
                Debug.LogFormat("BoolGameParameter {0}.apply() {1}", id, isEnabled());
            }
            read();
            if (isEnabled())
            {
                enable(false);
            }
            else
            {
                disable(false);
            }
        }

        public bool isEnabled()
        {
            return value.Equals(BOOL3.YES);
        }
        /// <summary>
        /// Anything other than YES, including an unsaved value, counts as off and flips to on; the
        /// change is persisted.
        /// </summary>
        public void switchValue()
        {
            if (value.Equals(BOOL3.YES))
            {
                disable();
            }
            else
            {
                enable();
            }
        }


        /// <summary>
        /// Runs the action and sets the session variable, and also the preference only when persist
        /// is true; with persist false, only memory and GameState change.
        /// </summary>
        public void enable(bool persist = true)
        {
            value = BOOL3.YES;
            if (e != null)
            {
                e();
            }
            else
            {
                Debug.LogWarning("param:" + id + ": no enable() action defined");
            }

            GameState.store(id, true);

            if (persist)
            {
                setEnabled();
            }

            onParameterChange();
        }

        public void disable(bool persist = true)
        {
            value = BOOL3.NO;

            if (d != null)
            {
                d();
            }
            else
            {
                Debug.LogWarning("param:" + id + ": no disable() action defined");
            }

            GameState.store(id, false);

            if (persist)
            {
                setDisabled();
            }

            onParameterChange();
        }

        /// <summary>
        /// Sets the enable.
        /// Ne lance pas de code
        /// </summary>
        public void setEnabled()
        {
            if (GameParameter.trace)
            {
                Debug.LogFormat("BoolGameParameter {0}.setEnabled()", id);
            }

            // Writes only the preference; the value logged is the field, which callers set before
            // calling.
            GameSettings.setProperty(id, BOOL3.YES);
            log(value.ToString());
        }

        /// <summary>
        /// Ne lance pas de code
        /// </summary>
        public void setDisabled()
        {
            if (GameParameter.trace)
            {
                Debug.LogFormat("BoolGameParameter {0}.setDisabled()", id);
            }
            GameSettings.setProperty(id, BOOL3.NO);
            log(value.ToString());
        }
    } // END BOOL

    #region BOOLS

    /// <summary>
    /// The parameters below are constructed when the class is first used, in this order, and each
    /// default applies only while its preference is unsaved. The Action&lt;bool&gt; forms pass the
    /// new state to a method; a no-op form keeps only the stored flag.
    /// </summary>
    public static readonly BoolGameParameter UI_FORCEENGLISH = new BoolGameParameter("UI_FORCEENGLISH",
     (b) => { /* noop*/ }, true);

    public static readonly BoolGameParameter GFX_VR = new BoolGameParameter("__vrenabled", GameSettings.enableStereo, false);
    public static readonly BoolGameParameter GFX_VR_CORRECTION = new BoolGameParameter("__GFX_VR_CORRECTION", GameSettings.CardboardDistCorrection, true);
    public static readonly BoolGameParameter GFX_VR_FIXDRIFT = new BoolGameParameter("__GFX_VR_FIXDRIFT", GameSettings.CardboardFixDrift, false);
    public static readonly BoolGameParameter GFX_VR_EE = new BoolGameParameter("__GFX_VR_EE", GameSettings.CardboardEE, false);
    public static readonly BoolGameParameter GFX_HD = new BoolGameParameter("__GFX_HD", GameSettings.CardboardHighres, false);

    public static readonly BoolGameParameter SOUND_BGMUSIC = new BoolGameParameter("__SOUND_BGMUSIC", MusicControl.enableBGMusic, true);

    public static readonly BoolGameParameter GFX_AA = new BoolGameParameter("__GFX_AA", GameSettings.enableAntiAliasing, true);

    public static readonly BoolGameParameter GFX_LOWTEX = new BoolGameParameter("__GFX_LOWTEX", (b) =>
    {
        APIGateway.UnityLowTexture(b);
    }, false);

    public static readonly BoolGameParameter INPUT_LOCK_YAXIS = new BoolGameParameter("__INPUT_LOCK_YAXIS",
            UnityControl.setYLock, false);

    public static readonly BoolGameParameter INTERACT_CROSSHAIR = new BoolGameParameter("__INTERACT_CROSSHAIR",
            ICubeGazeSrc.force, false);

    public static readonly BoolGameParameter INTERACT_FAST_TRIG = new BoolGameParameter("__INTERACT_FAST_TRIG",
            InteractiveObject.setFastStareSpeed, false);

    public static readonly BoolGameParameter INTERACT_LATELOCK = new BoolGameParameter("__INTERACT_LATELOCK",
            InteractiveObject.setLateLock, false);

    public static readonly BoolGameParameter INTERACT_USE_FLICK = new BoolGameParameter("__INTERACT_USE_FLICK",
            InteractiveObject.setUseFlick, false);

    public static readonly BoolGameParameter INPUT_USE_FLICK = new BoolGameParameter("__INPUT_USE_FLICK",
            AxisProcessor.setDetectflick, false);

    public static readonly BoolGameParameter INPUT_HIGHZ = new BoolGameParameter("__INPUT_HIGHZ",
            AxisProcessor.setHighZ, false);

    /// <summary>
    /// The flag is not passed on; switching either way only triggers a light refresh.
    /// </summary>
    public static readonly BoolGameParameter GFX_BOOSTLUM = new BoolGameParameter("__GFX_BOOSTLUM",
        (b) =>
    {
        TITSGame.refreshlight();
    }, false);

    public static readonly BoolGameParameter DIALOG_AUTO = new BoolGameParameter("__DIALOG_AUTO",
            (b) =>
    {
        // noop
    }, true);

    public static readonly BoolGameParameter DIALOG_SKIP = new BoolGameParameter("__DIALOG_SKIP",
            (b) =>
    {
        // noop
    }, false);

    /// <summary>
    /// Uses the two-action constructor: on sets the menu sound level to 0.6, off sets it to 0.12.
    /// </summary>
    public static readonly BoolGameParameter SOUND_MENU_SFX_LOUD = new BoolGameParameter("__SOUND_MENU_SFX_LOUD",
            () =>
    {
        GameSettings.setMenuSfxLevel(.6f);
    },
            () =>
    {
        GameSettings.setMenuSfxLevel(.12f);
    }, true);

    #endregion

    /// <summary>
    /// Set by resetCheck after its first check, so later constructors skip the marker test.
    /// </summary>
    private static bool _resetchecked = false;


    /// <summary>
    /// Applique la variable à la valeur enregistree dans le stockage du jeu.
    /// </summary>
    /// <param name="varname">Varname.</param>
    public static void apply(string varname)
    {
        // An unknown name is logged as an error and otherwise ignored.
        if (!idproxy.ContainsKey(varname))
        {
            Debug.LogErrorFormat("Linked var not found {0}", varname);
            return;
        }
        idproxy[varname].readFromStore();
    }

    /// <summary>
    /// Returns the session value from GameState, not the preference.
    /// </summary>
    internal string asString()
    {
        return GameState.retr(this.id);
    }


    /// <summary>
    /// Effectue tout traitement spécifique de la variable à sa mise à jour
    /// </summary>
    protected void onParameterChange()
    {
        // The hook runs only when a logic item with this id is defined; otherwise a change has no
        // scripted effect.
        if (LogicItem.exists("%" + "system:" + "parameterchange"))
        {
            LogicItem.process(LogicItem.at("%" + "system:" + "parameterchange"));
        }
    }


    /// <summary>
    /// Register the specified gp.
    /// </summary>
    /// <param name="gp">Gp.</param>
    protected static void _register(GameParameter gp)
    {
        if (_all == null)
        {
            _all = new List<GameParameter>();
        }
        // Adding before linking keeps every registered parameter in applyAll, even if its id is
        // later taken over in idproxy.
        _all.Add(gp);

        gp.linkToVar();
    }

    protected static void resetCheck()
    {
        if (_resetchecked)
        {
            return;
        }


        // The wipe happens only when the marker is missing, such as on a first launch; the marker
        // is then stored so the next launch keeps the preferences.
        if (!PlayerPrefs.HasKey(WEINIT_KEY))
        {
            Debug.LogWarning("Preferences reset requested");
            PlayerPrefs.DeleteAll();
            GameSettings.setProperty(WEINIT_KEY, true);

            FGateway.FirebaseManager.logEvent("admin_parameter_reset");
        }
        _resetchecked = true;
    }

    /// <summary>
    /// Applys all.
    /// </summary>
    public static void applyAll()
    {
        // Precondition: at least one parameter has been registered, since _all is created by the
        // first registration.
        foreach (GameParameter gp in _all)
        {
            gp.apply();
        }
    }

    public string getId()
    {
        return this.id;
    }

    internal void linkToVar()
    {
        // A second parameter with the same id replaces the first in the lookup.
        if (idproxy.ContainsKey(id))
        {
            idproxy[id] = this;
        }
        else
        {
            idproxy.Add(id, this);
        }

    }

    /// <summary>
    /// Log the specified val.
    /// </summary>
    /// <param name="val">Value.</param>
    protected void log(string val)
    {
        Debug.LogFormat("[ENGINE] parameter change {0}={1}", this.id, val);
        // Each change is also sent to Firebase Analytics as an event carrying the id and the value
        // string.
        FGateway.FirebaseManager.logEvent("admin_paramater_set",
       new Parameter("name", this.id), new Parameter("value", val));

    }

}
