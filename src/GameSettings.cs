/*
 * Scene-level settings component plus static access to the preference store. On each scene's
 * Awake, it boots the VR SDK as configured in the inspector. It then replays all GameParameter
 * actions, sets engine variables in GameState, and starts dialog and logic loading in a language
 * chosen from those variables. The static _boot_SDK flag set there gates every Cardboard wrapper
 * the parameters call. The class also caches the online user's mail and nickname, records the last
 * start time, and maps Escape to the title screen or to exit.
 */
using UnityEngine;
using System;
using System.IO;

public class GameSettings : MonoBehaviour
{

    private static readonly bool trace = false;

    /// <summary>
    /// Copied from the instance field in Awake; the static wrappers called by parameters use it to
    /// decide whether the VR SDK may be touched in the current scene.
    /// </summary>
    private static bool _boot_SDK;

    public bool boot_SDK = true;

    public bool showMarker = true;

    /// <summary>
    /// /*!\brief Indicateur android
    /// </summary>
    private static bool android = Application.platform == RuntimePlatform.Android;

    /// <summary>
    /// the menu sfx level
    /// </summary>
    private static float menusfxlevel = .6f;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
        Debug.LogFormat("[ENGINE] Awakening level {0}", APIGateway.UnityLevelName());
        // _boot_SDK must be set before applyAll, because the VR, anti-aliasing and Cardboard
        // parameter actions check it.
        if (boot_SDK)
        {
            APIGateway.CardboardInit(false);
            APIGateway.CardboardMarker(showMarker);
            _boot_SDK = true;
        }
        else
        {
            _boot_SDK = false;
        }

        QualitySettings.pixelLightCount = 0;

        Controller.onSceneAwake();

        // Apply parameters
        GameParameter.applyAll();
        // Runs before the dialog init because getLanguage reads the alpha flag that setSpecialVars
        // stores.
        setSpecialVars();

        DialogReader.INIT(getLanguage(), false);

        LogicFileReader.INIT();
    }

    public static SystemLanguage getLanguage()
    {
        // With isLanguageTranslated returning false for every language, the result is the system
        // language only in an alpha build and English otherwise.
        if (GameState.retrb("__alphabuild"))
        {
            return Application.systemLanguage;
        }

        if (GameParameter.UI_FORCEENGLISH.isEnabled())
        {
            return SystemLanguage.English;
        }
        if (isLanguageTranslated(Application.systemLanguage))
        {
            return Application.systemLanguage;
        }
        return SystemLanguage.English;
    }

    public static bool isLanguageTranslated(SystemLanguage sl)
    {
        return false;
    }

    public static OnlineUser readOnlineUserCache()
    {
        OnlineUser ret = new OnlineUser();
        // The cache counts as present only through the flag key; mail and nickname may still be
        // stored after markOnlineuserCacheDirty removes the flag.
        ret.exists = GameSettings.hasProperty("_online_user_defined");
        if (ret.exists)
        {
            ret.mail = GameSettings.getStringProperty("_online_user_mail");
            // No password is kept on the device: the sign-in service keeps the session itself.
            ret.password = string.Empty;
            ret.nickname = GameSettings.getStringProperty("_online_user_nick");

            Debug.LogFormat("[ENGINE] user cache found {0} ({1}) ", ret.mail, ret.nickname);
        }
        return ret;
    }

    public static void markOnlineuserCacheDirty()
    {
        removeProperty("_online_user_defined");
    }
    public static void cache(OnlineUser u)
    {
        Debug.Log("[ENGINE] Caching user: " + u.mail);

        setProperty("_online_user_mail", u.mail);
        // Deleting the password key leaves no password in the preferences. The flag is written
        // last, so the cache reads as present only after mail and nickname are saved.
        removeProperty("_online_user_passwd");
        setProperty("_online_user_nick", u.nickname);

        setProperty("_online_user_defined", true);
    }
    /// <summary>
    /// Distortio correction for cardboard
    /// </summary>
    /// <param name="b">If set to <c>true</c> b.</param>
    public static void CardboardDistCorrection(bool b)
    {
        // Without the SDK in this scene, these wrappers do nothing, so the parameter value is
        // stored but has no effect until a scene that boots the SDK.
        if (!_boot_SDK)
        {
            return;
        }
        APIGateway.CardboardDistCorrection(b);
    }

    /// <summary>
    /// Drift fix for cardboard.
    /// </summary>
    /// <param name="b">If set to <c>true</c> b.</param>
    public static void CardboardFixDrift(bool b)
    {
        if (!_boot_SDK)
        {
            return;
        }
        APIGateway.CardboardFixDrift(b);
    }

    public static void CardboardEE(bool b)
    {
        if (!_boot_SDK)
        {
            return;
        }
        APIGateway.CardboardEE(b);
    }

    public static void CardboardHighres(bool b)
    {
        if (!_boot_SDK)
        {
            return;
        }
        APIGateway.CardboardHighres(b);
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        if (trace)
        {
            Debug.Log("Starting level " + APIGateway.UnityLevelName());
        }

        // Saved as a millisecond count in string form; getLastStart parses it back.
        PlayerPrefs.SetString("__laststart", UTILS.getRealWorldTimeMS() + "");

    }

    /// <summary>
    /// Sets the runtime vars.
    /// </summary>
    public static void setSpecialVars()
    {

        string androidMagicFile = "/storage/emulated/0/.tits/.titsdebug";
        FileInfo f = new FileInfo(androidMagicFile);
        if (f.Exists)
        {
            Debug.Log("[ENGINE] magic file found! " + f.FullName);
        }

        // Keys starting with a double underscore survive GameState scene resets; because they
        // start with the transient prefix, they are never written to preferences.
        GameState.store("__unity_editor", !android);
        GameState.store("__level_name", APIGateway.UnityLevelName());
        // Stores a non-breaking space and a line feed under parameter-scope names, which are kept
        // across scenes and not written to preferences.
        GameState.store(GameState.PARAMETER + "[blank]", "\u00A0");
        GameState.store(GameState.PARAMETER + "[LF]", "\n");

        // The alpha flag is true only while the debug file exists at the storage path above;
        // getLanguage relies on it.
        GameState.store("__alphabuild", f.Exists);
    }


    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
    {

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Scene indices above 2 return to the title screen through a logic command; from index
            // 2 or below, Escape quits the application.
            if (APIGateway.UnityLoadedScene() > 2)
            {
                SceneBoot.requestBootScreen();
                // BYPASS rendering frame, to avoid an asynchron screen first frame (white flash)
                LogicItem.process("%load>title-screen");
            }
            else
            {
                Debug.LogWarning("[ENGINE] Exiting game...");
                SceneBoot.requestBootScreen();
                APIGateway.UnityExit();
            }
        }
    }


    /// <summary>
    /// Filled by readOnlineUserCache, which always leaves password empty.
    /// </summary>
    public struct OnlineUser
    {
        public bool exists;
        public string mail;
        public string password;
        public string nickname;
    }

    public static void setMenuSfxLevel(float f)
    {
        menusfxlevel = f;
    }

    public static float getMenuSfxVolume()
    {
        return menusfxlevel;
    }

    public static bool hasProperty(string name)
    {
        return PlayerPrefs.HasKey(name);
    }

    /// <summary>
    /// Sets the property.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="b">If set to <c>true</c> b.</param>
    public static void setProperty(string name, BOOL3 b)
    {
        if (trace)
        {
            Debug.LogFormat("GameSettings.setProperty({0}) " + b, name);
        }

        // The enum is stored as its int value and saved on every call.
        PlayerPrefs.SetInt(name, (int)b);
        PlayerPrefs.Save();
    }
    public static BOOL3 getProperty(string name)
    {
        if (trace)
        {
            Debug.LogFormat("GameSettings.getProperty({0})={1}", name, PlayerPrefs.GetInt(name));
        }
        // A missing key reads as 0 through PlayerPrefs.GetInt, which is then cast to BOOL3.
        return (BOOL3)PlayerPrefs.GetInt(name);
    }

    /// <summary>
    /// Sets the property.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="b">If set to <c>true</c> b.</param>
    public static void setProperty(string name, bool b)
    {
        PlayerPrefs.SetInt(name, b ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static bool getBoolProperty(string name)
    {
        // Only exactly 1 counts as true; a missing key gives 0 and so false.
        return PlayerPrefs.GetInt(name) == 1;
    }

    public static void setProperty(string name, string val)
    {
        if (trace)
        {
            Debug.LogFormat("GameSettings.setProperty({0}, {1})", name, val);
        }
        PlayerPrefs.SetString(name, val);
        PlayerPrefs.Save();
    }
    public static string getStringProperty(string name)
    {
        return PlayerPrefs.GetString(name);
    }

    public static void setProperty(string name, int val)
    {
        PlayerPrefs.SetInt(name, val);
        PlayerPrefs.Save();
    }
    public static int getIntProperty(string name)
    {
        return PlayerPrefs.GetInt(name);
    }

    public static void removeProperty(string name)
    {
        // Unlike the setters, this does not call Save, so the deletion is written out on the next
        // save.
        PlayerPrefs.DeleteKey(name);
    }

    public static void enableAntiAliasing(bool b)
    {
        if (_boot_SDK)
        {
            // In a VR-booted scene, the render scale is adjusted before the hardware anti-aliasing
            // level (2 samples or none) is set. GFX_HD is then reapplied so its high-resolution
            // choice runs after that change.
            APIGateway.CardboardScaleAdj(0.5f);
        }
        APIGateway.UnitySetHardwareAA(b ? 2 : 0);
        if (_boot_SDK)
        {
            GameParameter.GFX_HD.apply();
        }
    }

    /// <summary>
    /// Enables stereoscopy
    /// </summary>
    /// <param name="b">If set to <c>true</c> b.</param>
    public static void enableStereo(bool b)
    {
        if (!_boot_SDK)
        {
            if (b)
            {
                Debug.LogWarning("Cannot activate VR: SDK is forbidden in this scene.");
            }
            return;
        }

        APIGateway.CardboardVREnabled(b);
        // UI controls are hidden whenever the SDK reports VR on after the call, whatever b was.
        UIControls.instance.gameObject.SetActive(!APIGateway.isCardboardVREnabled());
        Controller.Recenter();
    }

    public static bool isVRActive()
    {
        if (!_boot_SDK)
        {
            return false;
        }
        return APIGateway.isCardboardVREnabled();
    }

    /// <summary>
    /// Changes the stereo mode to its opposite.
    /// </summary>
    public static void switchStereo()
    {
        // Going through GFX_VR persists the new state and runs enableStereo through its action.
        GameParameter.GFX_VR.switchValue();
    }


    /// <summary>
    /// Determines if VR is available
    /// </summary>
    /// <returns>The cardboard.</returns>
    [Obsolete("use isMobile")]
    public static bool isAndroid()
    {
        return android;
    }

    /// <summary>
    /// Désactive les fonctionalitées optionelles
    /// </summary>
    public static void safeMode()
    {
        Debug.LogWarning("SAFE MODE");
        // Each disable persists off and fires the parameter-change hook, so these four stay off on
        // later launches.
        GameParameter.GFX_VR_CORRECTION.disable();
        GameParameter.GFX_AA.disable();
        GameParameter.GFX_VR_EE.disable();
        GameParameter.GFX_HD.disable();
    }

    public static long getLastStart()
    {
        string lastst = PlayerPrefs.GetString("__laststart");
        // With no recorded start, the result is the current time in milliseconds itself; a stored
        // value that isn't numeric makes Int64.Parse throw.
        return UTILS.getRealWorldTimeMS() - (lastst.Equals(string.Empty) ? 0 : Int64.Parse(lastst));
    }
}
