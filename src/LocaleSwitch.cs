/*
 * Shows a language toggle only outside an __alphabuild build and on a translated, non-English
 * system language, labelled with the current language. A click flips the force-English parameter
 * and reloads the title screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocaleSwitch : MonoBehaviour
{
    void Start()
    {
        if (GameState.retrb("__alphabuild"))
        {
            gameObject.SetActive(false);
            return;
        }

        if ( Application.systemLanguage.Equals(SystemLanguage.English) )
        {
            gameObject.SetActive(false);
            return;
        }

        if ( ! GameSettings.isLanguageTranslated(Application.systemLanguage) )
        {
            gameObject.SetActive(false);
            return;
        }

        display();
    }

    void display()
    {
        GetComponentInChildren<Text>().text = GameSettings.getLanguage().ToString();
    }

    public void OnClick()
    {
        GameParameter.UI_FORCEENGLISH.switchValue();

        // Clears #modeok, the flag SceneBoot.go sets once a display mode is picked.
        SceneBoot.requestBootScreen();

        LogicItem.process( LogicItem.at("%load>title-screen") );

    }
}
