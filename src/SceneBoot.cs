/*
 * Boot screen where the player picks a display mode. The VR button is enabled only when the
 * accelerometer gives a nonzero reading, and the prompt text is chosen to match. Either mode
 * button records GFX_VR both on the parameter and in GameState, then go() shows the loading text,
 * marks #modeok and runs the %run logic. The remaining buttons open external pages.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneBoot : MonoBehaviour {

    public Text words, mesg;

    [SerializeField]
    protected Button vrbtn;
    
    /// <summary>
    /// Resetting #modeok stops SceneloadControler.Route from going straight to the saved scene on
    /// the next load.
    /// </summary>
    public static void requestBootScreen()
    {
        GameState.reset("#modeok");
    }

    void Awake ()
    {
        // A zero acceleration reading is taken as no motion sensor, which leaves side-by-side VR
        // unavailable.
        vrbtn.interactable = (Input.acceleration.magnitude > 0);
    }

    void Start()
    {
        if (vrbtn.interactable)
        {
            mesg.text = GameState.retr("$choosemode");
        }
        else
        {
            mesg.text = GameState.retr("$novr");
        }

        Controller.startlogic ();
        
        MusicControl.play( false );
    }
	
	public void setmessage(string s)
	{
		words.text = s;
	}

	public void basic3d()
	{
        GameParameter.GFX_VR.setDisabled();
        GameState.store(GameParameter.GFX_VR.getId(), false);

        go();
    }

    public void sbs()
    {
        APIGateway.UnityDisableScreenTimeOut();

        GameParameter.GFX_VR.setEnabled();
        GameState.store(GameParameter.GFX_VR.getId(), true );

        go();
    }

    public void go()
    {
        mesg.text = GameState.retr("$loading");

        GameState.store("#modeok", true);

        LogicItem.process("%run");
    }

    // web site:
    public void d()
    {
        Application.OpenURL("https://sites.google.com/view/examplestudio/home");
    }

    // insta:
    public void webinsta()
    {
        Application.OpenURL("https://www.instagram.com/example.studio/");
    }

    // twitter
    public void webTwitter()
    {
        Application.OpenURL("https://twitter.com/example_studio");
    }

    // manual
    public void manual()
    {
        Application.OpenURL("https://sites.google.com/view/tearsintheshadow/manual");
    }

}
