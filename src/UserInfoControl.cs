/*
 * Account screen for registering, signing in or going offline. Awake shows the loading panel and
 * sets up the dialog and logic readers. Start connects FirebaseManager and polls until it is
 * ready, then shows the sign-in form prefilled from the cached user, or the register form when
 * there is no cache. Register and sign-in check their fields, show loading and hand off to
 * FirebaseManager callbacks. On success these cache the user, store #nickname and go to the title
 * screen; on failure they restore the form with an error. Going offline forces FirebaseManager
 * offline and leaves the same way.
 */
using UnityEngine;
using UnityEngine.UI;

public class UserInfoControl : MonoBehaviour
{

    [SerializeField]
    protected  Transform registerForm;
    [SerializeField]
    protected  Transform signinForm;
    [SerializeField]
    protected  Transform loadingForm;
    [SerializeField]
    protected  InputField rmail, rpass, rnick;
    [SerializeField]
    protected  InputField smail, spass;
    [SerializeField]
    protected  Button validate;
    [SerializeField]
    protected Text error;

    // Use this for initialization
    void Awake ()
    {
        // Both forms stay hidden behind the loading panel until Ready decides which one to show.
        showLoading();

        DialogReader.PREFETCH_CUSTOM();
        DialogReader.INIT( GameSettings.getLanguage(), true );
        LogicFileReader.INIT();
    }
	
	void Start()
    {
        // connect is requested only when the manager is not ready; StartFirebase then polls every
        // 0.125 s.
        if ( ! FGateway.FirebaseManager.isReady() )
        {
            FGateway.FirebaseManager.connect();

            StartFirebase();
        }
        else
        {
            Ready();
        }

    }

    void StartFirebase()
    {
        if ( ! FGateway.FirebaseManager.isReady() )
        {
            Debug.Log("[ENGINE] Waiting for firebase: " + FGateway.FirebaseManager.toString() );

            SceneUtils.instance.runIn( 0.125f, StartFirebase );

            return;
        }

        Ready();
    }

    void Ready()
    {
        GameSettings.OnlineUser oul = GameSettings.readOnlineUserCache();

        // A cached user prefills only the sign-in mail, and the password field stays empty.
        if ( oul.exists )
        {
            signinForm.gameObject.SetActive(true);

            smail.text = oul.mail;
        }   
        else
        {
            registerForm.gameObject.SetActive(true);
        }

        loadingForm.gameObject.SetActive(false);
    }

	void Update () {
    }
    
    /** register form **/

    public void button()
    {
        // Opens an ASCII on-screen keyboard holding "text", with autocorrection, multiline, secure
        // and alert off and "text2" as placeholder.
        TouchScreenKeyboard.Open("text", TouchScreenKeyboardType.ASCIICapable, false, false, false, false, "text2");
    }

    public void checkNickName()
    {
        Debug.Log("Checking...");

        // Both controls stay locked while the lookup runs. Validate is re-enabled only when the
        // lookup succeeds and finds no entry, while the nickname field is unlocked in every case.
        validate.interactable = rnick.interactable = false;

        showerror(null);

        // Nicknames are compared in lowercase, so "Ana" and "ana" clash.
        string n = rnick.text.ToLower();

        // Entries live under nicknames/ plus the lowercased nick; postregister writes them after a
        // successful registration.
        FirebaseTITSDBAccess.exists("nicknames/" + n, (ok, exists) =>
        {
            if ( ! ok ) 
            {
                showerror( FGateway.FirebaseManager.getLastErrorCode() );
            }
            else if (exists)
            {
                showerror("err.nicknameexists");
            }
            else // text is ok 
            {
               validate.interactable = true;
            }

            rnick.interactable = true;
        });
    }

    public void register()
    {
        showerror(null);

        // The checks run in the order mail, password, nickname, and only the first missing field
        // is reported.
        if ( string.IsNullOrEmpty(rmail.text) )
        {
            showerror( "$mail_is_mandatory" );
            return;
        }

        if ( string.IsNullOrEmpty(rpass.text) )
        {
            showerror( "$pass_is_mandatory" );
            return;
        }

        if ( string.IsNullOrEmpty(rnick.text) )
        {
            showerror( "$nick_is_mandatory" );
            return;
        }

        Debug.LogFormat("Trying to register user: {0}", rmail.text );

        showLoading();

        // postregister runs when account creation finishes; the nickname is lowercased, as in
        // checkNickName.
        FGateway.FirebaseManager.createUser(rmail.text, rpass.text, rnick.text.ToLower(), postregister);
    }
    
    /** signin form **/

    public void signin()
    {
        showerror(null);

        if ( string.IsNullOrEmpty(smail.text) )
        {
            Debug.Log(smail.text);

            showerror( "$mail_is_mandatory" );
            return;
        }

        if ( string.IsNullOrEmpty(spass.text) )
        {
            showerror( "$pass_is_mandatory" );
            return;
        }

        Debug.LogFormat("Trying to sign-in user: {0}", smail.text );

        showLoading();

        FGateway.FirebaseManager.signin( smail.text, spass.text,  postsignin );
    }

    protected void postsignin()
    {
        // Loading is hidden first. Success caches the user, stores #nickname and leaves; failure
        // reopens the sign-in form with the error code.
        loadingForm.gameObject.SetActive(false);

        if ( FGateway.FirebaseManager.isAuthentified() )
        {
            // SceneloadControler reads this cache on a later start and tries to sign in from it
            // when it has a nickname.
            GameSettings.cache( new GameSettings.OnlineUser() { mail=smail.text, nickname=FGateway.FirebaseManager.getUserDisplayName() } );

            GameState.store("#nickname", FGateway.FirebaseManager.getUserDisplayName());

            exit();
        }
        else
        {
            showSignin();

            showerror( FGateway.FirebaseManager.getLastErrorCode() );
        }
    }

    protected void postregister()
    {
        // The nickname entry is written with the new uid only after the account exists. A failed
        // write returns to the register form with the error; a successful one caches the user and
        // leaves.
        if ( FGateway.FirebaseManager.isAuthentified() )
        {
            // store the nickname for future checking
            FirebaseTITSDBAccess.store("nicknames/" + rnick.text.ToLower(), new FirebaseTITSDBAccess.UidData() {uid=FGateway.FirebaseManager.getUserId()}, (ok) =>
            { 
                if ( ! ok )
                {
                    showRegister();
                    
                    showerror( FGateway.FirebaseManager.getLastErrorCode() );
                }
                else
                {
                    GameSettings.cache( new GameSettings.OnlineUser() { mail=rmail.text, nickname=FGateway.FirebaseManager.getUserDisplayName() } );

                    GameState.store("#nickname", FGateway.FirebaseManager.getUserDisplayName());

                    exit();
                }
            });
        }
        else
        {
            showRegister();
            
            showerror( FGateway.FirebaseManager.getLastErrorCode() );
        }
    }

    protected void showerror(string lbl)
    {
        if (lbl == null)
        {
            error.text = string.Empty;
            return;
        }

        // The label is looked up as a PARAMETER-scope GameState key. When found,
        // GameState.retrl(lbl) is shown, otherwise the raw label in angle brackets, e.g.
        // <err.nicknameexists>.
        if (GameState.exists(GameState.mapname(UTILS.toIdString(lbl), GameState.SCOPE.PARAMETER)))
        {
            error.text = GameState.retrl(lbl);
        }
        else
        {
            error.text = "<" + lbl + ">";
        }
    }

    protected void showLoading()
    {
        // showLoading, showRegister and showSignin each leave just one of the three panels
        // visible.
        signinForm.gameObject.SetActive(false);
        registerForm.gameObject.SetActive(false);

        loadingForm.gameObject.SetActive(true);
    }

    protected void showRegister()
    {
        signinForm.gameObject.SetActive(false);
        registerForm.gameObject.SetActive(true);
        
        loadingForm.gameObject.SetActive(false);
    }

    protected void showSignin()
    {
        signinForm.gameObject.SetActive(true);
        registerForm.gameObject.SetActive(false);
        
        loadingForm.gameObject.SetActive(false);
    }

    /** offline **/
    public void offline()
    {
        registerForm.gameObject.SetActive(false);
        signinForm.gameObject.SetActive(false);
        
        // FirebaseManager is forced offline before leaving for the title screen, as a successful
        // sign-in does.
        FGateway.FirebaseManager.forceOffline();

        exit();
    }

    /** exit **/
    
    public void exit()
    {
        // Successful sign-in, successful registration and going offline all end here.
        LogicItem.process("%load>title-screen");
    }
}
