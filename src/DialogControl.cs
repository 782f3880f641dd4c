/*
 * Plays one dialog at a time for the scene. sendDialog stores the dialog in static state and locks
 * the avatar. Update, sampled about every 30 ms, advances sentences on pass or skip input and
 * shows the speaker's sprite and the text. When the dialog ends, Update hides everything and
 * releases it. Awake loads speaker sprites into a static map, and Start finds the renderers and
 * text target and registers the first instance as the shared one, so sendDialog fails until a
 * Start has run.
 */
using UnityEngine;
using System;


public class DialogControl : InteractiveObject
{
  /// <summary>
  /// A non-null value is what hasDialog reports and what makes sendDialog refuse any other dialog.
  /// </summary>
  private static Dialog dialog = null;
  private static long sampdelay = 30;
  private long _ms = 0;

  private static CHAR who = null;

  /// <summary>
  /// pass and skip collect input between samples, from the tilt callbacks or controller buttons,
  /// and are cleared at the end of each sampled Update that has a dialog.
  /// </summary>
  private static bool pass = false;
  private static bool skip = false;

  private DialogControl()
  {
  }

  public static bool hasDialog()
  {
    return !(dialog == null);
  }

  public static bool isInstanciated()
  {
    return _this != null;
  }

  void Awake()
  {
    // A later sprite with the same name replaces an earlier one; lookups use names of the form
    // speaker_mood.
    foreach (Sprite s in Resources.LoadAll("charsprites", typeof(Sprite))){
      if (cs.ContainsKey(s.name))
      {
        cs.Remove(s.name);
      }
      cs.Add(s.name, s);
    }

    Controller.addLayerControl(
        () => { return hasDialog() ? VRUI_LAYER.PRIORITY_ALL : VRUI_LAYER.OVERLAY;  }
        );
  }

  SpriteRenderer charspriteself;
  SpriteRenderer charsprite;
  static TextControlTimed tc;
  Renderer bgsprite;
  static DialogControl _this;
  /// <summary>
  /// Records whether the avatar was already locked when the dialog started, so the end of the
  /// dialog unlocks it only if sendDialog locked it.
  /// </summary>
  static bool _waslocked = false;

  void Start()
  {
    GameObject go = GameObject.Find("CharSprite");
    if (go) {
      charsprite = go.GetComponent<SpriteRenderer>();
    }
    go = GameObject.Find("CharSpriteSelf");
    if (go)
    {
      charspriteself = go.GetComponent<SpriteRenderer>();
    }
    go = GameObject.Find("DialogBG");
    if (go) {
      bgsprite = go.GetComponent<Renderer>();
    }

    tc = AugmentedPlayerManager.getDialogTarget();
    // Falls back to the object named TextZone, which must exist with this component or Start
    // throws.
    if (tc == null) {
      tc = GameObject.Find("TextZone").GetComponent<TextControlTimed>();
    }

    if (charsprite)   charsprite.enabled = false;
    if (charspriteself) charspriteself.enabled = false;
    if (bgsprite) bgsprite.enabled = false;
    tc.disable();

    this.setDisplayCube(false);

    if(_this == null)
      _this = this;
  }

  static System.Collections.Generic.Dictionary<string, Sprite> cs = new System.Collections.Generic.Dictionary<string, Sprite>();

  void Update()
  {
    // Throttles the work to one sample per 30 ms; the tilt callbacks set pass and skip directly,
    // so those inputs are kept until the next sample.
    if (UTILS.getMS() - this._ms <= DialogControl.sampdelay)
    {
      return;
    }
    this._ms = UTILS.getMS();

    if (dialog != null)
    {
      pass = pass || Controller.isRHead() || dialog.isFirst(); //press right button to pass dialog
      skip = skip || Controller.isLHead(); // press left button to skip a sentence

      // With automatic dialog every sample passes, so each sentence follows as soon as the
      // previous duration has elapsed.
      if (GameParameter.DIALOG_AUTO.isEnabled())
      { pass = true; }

      // A skip while text is still appearing only completes the text and is consumed, so it does
      // not also advance to the next sentence.
      if (skip && !tc.isFullyDisplayed()){
        skip = false;
        tc.pass();
      }

      // After the last sentence, the dialog closes on pass once that sentence's duration has run
      // out, or on skip once 300 ms have passed since it started.
      if (!dialog.hasNext() && (pass || skip ))
      {
        if (dialog.isOver() || (skip && dialog.isSentenceStarted()))
        {
          if ( !DialogControl._waslocked )
            Controller.lockAvatar(false);
          DialogControl.who = null;
          if (charsprite)   charsprite.enabled = false;
          if (charspriteself) charspriteself.enabled = false;
          if (bgsprite) bgsprite.enabled = false;
          tc.disable();
          dialog.reset();
          releaseDialog();
        }
      }
      else
      {
        // The first sentence comes on the first sample because isFirst forces pass. Later ones
        // come on pass after the previous duration, or on skip 300 ms after the previous one
        // started.
        if ( ( dialog.isNextSentenceReady() && pass) || ( skip && dialog.isSentenceStarted()))
        {
          SentenceGeneric s = dialog.getNextSentence();
          s.onfocus(dialog);
          if (s is SentenceText)
          {
            SentenceText st = ((SentenceText)s);
            // The speaker and mood values joined by an underscore must name a loaded sprite, or
            // the lookup throws.
            Sprite img = cs[st.who.Value + "_" + st.mood.Value];
            DialogControl.who = st.who;
            if (bgsprite) bgsprite.enabled = true; 
            tc.display(" ");
            if (st.who.Value.Equals(CHAR.SELF.Value))
            {
              if (charsprite) charsprite.enabled = false;
              if (charspriteself)
              {
                charspriteself.enabled = true;
                charspriteself.sprite = img;
              }
            }
            else
            {
              if (charsprite) {
                charsprite.enabled = true;
                charsprite.sprite = img;
              }
              if (charspriteself) charspriteself.enabled = false;
            }

            tc.display(st.str);
          }
          else
          {
            if (charsprite) charsprite.enabled = false;
            if (charspriteself) charspriteself.enabled = false;
            if (bgsprite) bgsprite.enabled = false;
            tc.disable();
            UnityEngine.Debug.LogError("SentenceGeneric.Call() is not supported anymore!");
            DialogControl.who = null;
          }
        }
        else
        {
          if (tc.isDisplayed())
            DialogControl.who = null;
        }
      }

      pass = false;
      skip = false;
    }
  }

  /// <summary>
  /// dialog is cleared before the callback runs, so the callback can send a new dialog without
  /// being refused.
  /// </summary>
  private static void releaseDialog()
  {
    Dialog d = dialog;
    releaseControl(_this);
    tc.display(" ");
    dialog = null;
    d.doCallback();
  }

  public static CHAR getWho()
  {
    return who;
  }

  [System.Obsolete]
  public static bool sendDialogById(String id)
  {
    return sendDialog(new Dialog(DialogReader.get(id)));
  }

  [System.Obsolete]
  public static bool sendDialog(SentenceGeneric[] d)
  {
    return sendDialog(new Dialog(d));
  }

  /// <summary>
  /// Fails with a warning when no instance has started, when a dialog is already playing, or when
  /// dialogueControl refuses.
  /// </summary>
  public static bool sendDialog(Dialog d)
  {
    if (!DialogControl.isInstanciated())
    {
      UnityEngine.Debug.LogWarning("Dialog system not ready. cannot send " + d.getSource());
      return false;
    }

    if (d == null)
    {
      UnityEngine.Debug.LogWarning("Dialog null");
      return false;
    }

    // dialogueControl must succeed as well; if it fails while no dialog is active, the warning
    // below names no dialog.
    if (dialog == null && dialogueControl(_this))
    {
      DialogControl._waslocked = Controller.isAvatarLocked();
      if ( !DialogControl._waslocked)
        Controller.lockAvatar(true);
      dialog = d;
      return true;
    }
    else
    {
      UnityEngine.Debug.LogWarningFormat("Dialog concurrency with {1}. cannot send {0}", d.getSource(), dialog == null ? null : dialog.getSource());
      return false;
    }
  }

  /// <summary>
  /// A left tilt is a skip and a right tilt a pass; both are acted on in the next sampled Update.
  /// </summary>
  protected override void onLeftTilt()
  {
    skip = true;
  }

  protected override void onRightTilt()
  {
    pass = true;
  }

  public override string getIOId()
  {
    return "_DIALOGCONTROL";
  }

  public override string getLeftHint()
  {
    return GameState.retrl("$dialog-skip");
  }

  public override string getRightHint()
  {
    return GameParameter.DIALOG_AUTO.isEnabled() ? String.Empty : GameState.retrl("$dialog-next");
  }

  public override string getTopHint()
  {
    return String.Empty;
  }

  public override string getDirectHint()
  {
    return String.Empty;
  }

  public override string getSightHint()
  {
    return String.Empty;
  }

  protected override void ioStart()
  {
    this.setReady(false);
  }
}
