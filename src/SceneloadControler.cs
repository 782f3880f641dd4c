/*
 * Loader that routes the game to its next scene. A caller stores an optional message and delay in
 * GameState and a scene index in GameSettings, then starts scene 0. Awake sets up the dialog and
 * logic readers, randomises the skybox and picks which view to show. Start plays the logo once per
 * process, then polls until FirebaseManager is ready. The first pass may sign in the cached user
 * or send the player to the user-info screen. Route then resumes the saved scene or loads the
 * requested index asynchronously, exposing the operation through getProgress.
 */
using UnityEngine;
using System.Collections;

public class SceneloadControler : MonoBehaviour
{
    /// <summary>
    /// Set only by Launch; it stays null until the first async load starts, and TextProgress checks
    /// for that.
    /// </summary>
    static private AsyncOperation progress = null;

    public static bool isInitialized()
    {
        // startup is cleared at the end of the first StartFirebaseAndRoute pass that finds the
        // manager ready.
        return ! startup;
    }

    public static AsyncOperation getProgress()
    {
        return progress;
    }

    /// <summary>
    /// The message and delay are kept in GameState and read back in Awake; Launch resets them, so
    /// they apply to a single load.
    /// </summary>
    public static void loadScene(int i, string message, float delay)
    {
        GameState.store("__scene_load_message", message);
        GameState.store("__scene_load_timer", delay);

        loadScene(i);
    }

    /// <summary>
    /// GameSettings key that carries the requested scene index into Route; Launch removes it once
    /// the index has been used.
    /// </summary>
    static readonly string keytag = "WE_LEVELREQUEST_0_";

    public static void loadScene(int i)
    {
        GameSettings.setProperty(keytag, i);

        APIGateway.UnityStartScene(0);
    }
    
    private GameObject dfview;
    private GameObject msgview;
    private GameObject logoview;

    private float loadDelay;
    private string loadMessage;

    /// <summary>
    /// Static and set only when the key is present, so an index from an earlier routing is kept; it
    /// starts at 1.
    /// </summary>
    static private int sceneIndex = 1;

    /// <summary>
    /// Static, so the nickname check and the cached-user sign-in run only on the first routing pass
    /// of the process.
    /// </summary>
    static private bool startup = true;

    /// <summary>
    /// Static and cleared in Start, so the logo view and its 16 second wait happen only on the
    /// first load.
    /// </summary>
    static private bool logo = true;

    private void Awake()
    {
        DialogReader.PREFETCH_CUSTOM();

        DialogReader.INIT(GameSettings.getLanguage(), true);

        LogicFileReader.INIT();

        dfview      = GameObject.Find("view-default");
        msgview     = GameObject.Find("view-message");
        logoview    = GameObject.Find("view-logo");

        loadDelay = GameState.retrf("__scene_load_timer");
        loadMessage = GameState.retr("__scene_load_message");

        // scene randomizer 
		RandomManager.seed();
		// Each loader visit draws a skybox rotation in 0 to 360 and a fog amount in 0 to 0.8 after
		// seeding RandomManager.
		RenderSettings.skybox.SetInt(  "_Rotation", RandomManager.fetch(0, 360));
		RenderSettings.skybox.SetFloat("_Fog",      RandomManager.fetch(0.0f, 0.8f));

        // The first load shows only the logo; later loads show the message view when a message was
        // stored, and the default view otherwise.
        if (logo)
        {
            if (dfview)
            {
                dfview.gameObject.SetActive(false);
            }
            
            if (msgview)
            {
                msgview.gameObject.SetActive(false);
            }
            
            logoview.SetActive(true);
        }
        else
        {
            if (string.IsNullOrEmpty(loadMessage))
            {
                dfview.gameObject.SetActive(true);
                
                if (msgview)
                {
                    msgview.gameObject.SetActive(false);
                }

                if (logoview)
                {
                    logoview.SetActive(false);
                }
            }
            else
            {
                if (dfview)
                {
                    dfview.gameObject.SetActive(false);
                }

                if (logoview)
                {
                    logoview.SetActive(false);
                }

                msgview.gameObject.SetActive(true);

                msgview.transform.FindChild("Text").GetComponent<TextMesh>().text = loadMessage;

            }
            
        }

    }

    void Start()
    {
        if (logo)
        {
            Debug.Log("[ENGINE] Playing logo...");

            logo = false;

            // PreRoute runs 16 seconds later, so the logo plays before routing begins.
            SceneUtils.instance.runIn( 16f, PreRoute );
        }
        else
        {
            PreRoute();
        }
    }

    void PreRoute()
    {
        // A connect is requested at most once here; StartFirebaseAndRoute then does the waiting.
        if ( ! FGateway.FirebaseManager.isReady() )
        {
            FGateway.FirebaseManager.connect();
        }

        StartFirebaseAndRoute();
    }

    void StartFirebaseAndRoute()
    {
        if ( ! FGateway.FirebaseManager.isReady() )
        {
            Debug.Log("[ENGINE] Waiting for firebase: " + FGateway.FirebaseManager.toString() );

            // Re-enters this method every 0.125 s until FirebaseManager reports ready.
            SceneUtils.instance.runIn(0.125f, StartFirebaseAndRoute);

            return;
        }

        if (startup)
        {
            Debug.LogFormat("[ENGINE] online={0} msg={1}", FGateway.FirebaseManager.isOnline(), FGateway.FirebaseManager.getRemoteString("_debug_start"));

            // An empty nickname becomes <anonymous>, so a nickname is set even when offline.
            if ( string.IsNullOrEmpty(GameState.retr("#nickname")) )
            {
                GameState.store("#nickname", "<anonymous>");
            }

            // Offline or already signed in leads straight to Route. Online but signed out uses the
            // cached user when it has a nickname, and asks for user info otherwise.
            if ( FGateway.FirebaseManager.isOnline() )
            {
                if ( ! FGateway.FirebaseManager.isAuthentified() )
                {
                    GameSettings.OnlineUser oul = GameSettings.readOnlineUserCache();

                    if ( oul.exists && ! string.IsNullOrEmpty(oul.nickname) )
                    {
                        Debug.LogFormat("[ENGINE] user cache found. Authentifying: {0}", oul.mail);

                        // Sign-in completes asynchronously, and CheckUserAndRoute continues
                        // routing from its callback.
                        FGateway.FirebaseManager.signin( oul.mail, oul.password, CheckUserAndRoute );
                    }
                    else
                    {
                        // user cache not found
                        Debug.LogFormat("[ENGINE] user cache not found. Proceeding to user info screen");

                        LogicItem.process("%load>userinfo");
                    }
                }
                else
                {
                    Route();
                }
            }
            else
            {
                Route();
            }

            // Cleared even when routing was handed to sign-in or to the user-info screen, so later
            // loader visits go directly to Route.
            startup = false;

        }
        else
        {
            Route();
        }
    }

    /// <summary>
    /// Callback after the cached sign-in: success stores the display name as #nickname and routes,
    /// while failure logs the error code and opens the user-info screen.
    /// </summary>
    void CheckUserAndRoute()
    {
        if ( FGateway.FirebaseManager.isAuthentified() )
        {
            string userid = FGateway.FirebaseManager.getUserId();
        
            Debug.LogFormat( "[ENGINE] user authentifed: {0}", userid);

            GameState.store("#nickname", FGateway.FirebaseManager.getUserDisplayName());

            Route();
        }
        else
        {
            Debug.LogFormat( "[ENGINE] user authentification error: {0}", FGateway.FirebaseManager.getLastErrorCode() );

            LogicItem.process("%load>userinfo");
        }
    }

    void Route()
    {
        // A stored index below 1 is raised to 1; for example, 0 or -3 both route as scene 1.
        if ( GameSettings.hasProperty(keytag) )
        {
            sceneIndex = GameSettings.getIntProperty(keytag);

            if (sceneIndex < 1 )
            {
                sceneIndex = 1;
            }
        }

        // When a mode is already chosen and no scene past 1 is requested, the saved game is
        // resumed instead of loading sceneIndex.
        if (GameState.retrb("#modeok") && sceneIndex <= 1)
        {
            Debug.Log("[ENGINE] Loading saved scene");
            LogicItem.process("%loadSavedScene");
            return;
        }

        Debug.Log("[ENGINE] Starting game...");

        if ( string.IsNullOrEmpty(loadMessage) )
        {
            StartCoroutine("Launch");
        }
        else
        {
            // The message view's sound plays only for delays of 5 s or more; in both cases Launch
            // starts after loadDelay seconds.
            if (loadDelay >= 5.0f)
            {
                msgview.GetComponentInChildren<AudioSource>().Play();
            }

            SceneUtils.instance.runIn(loadDelay, () => { StartCoroutine("Launch"); } );

        }
    }

    void Update()
    {
        // Escape resets #modeok before quitting, so the next start does not resume the saved scene
        // directly.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Debug.LogWarning("[ENGINE] Exiting game...");
            
            SceneBoot.requestBootScreen();

            APIGateway.UnityExit();
        }
    }

    IEnumerator Launch()
    {
        Debug.Log("[ENGINE] SceneloadControler:Loading scene " + sceneIndex);

        // The request, message and delay are cleared before loading, so a later loader visit does
        // not repeat them.
        GameSettings.removeProperty(keytag);

        GameState.reset("__scene_load_message");
        GameState.reset("__scene_load_timer");

        // Kept in the static field so TextProgress can poll its progress while this coroutine
        // waits.
        progress = APIGateway.UnityStartSceneAsync(sceneIndex, ThreadPriority.BelowNormal);

        yield return progress;

        Debug.Log("SceneloadControler:Loading complete");
    }
}
