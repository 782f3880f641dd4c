/*
 * Obsolete manager for a projector button. On control it lights the projector and tints the button
 * with the projector's colour. On stare it shows the grant or deny material, then plays the
 * matching sound and runs the ScriptAction (when granted or forceaction) only once per press. On
 * release it marks the object not ready and resets after one second if stared, otherwise at once.
 * onAwake needs a child named "button" with at least two materials, and a Projector under the
 * manager.
 */
using UnityEngine;
using System;

[Obsolete]
public class IMbuttoncommand : InteractionManager
    {
    public Material grantmat;

    public Material denymat;

    public AudioClip sound;
    public AudioClip grantsound;
    public AudioClip denysound;

    public bool granted;

    public bool forceaction=true;

    private ScriptAction action;

    private Material _base;
    private Material _button;
    private Projector _p;

    private CardboardAudioSource audiosrc;
    
    private bool stared;

    /// <summary>
    /// Dim grey used as the button's idle colour.
    /// </summary>
    static Color coff = new Color(0.3f, 0.3f, 0.3f);
    protected override void onAwake()
        {
        action = manager.GetComponent<ScriptAction>();
        audiosrc = manager.GetComponent<CardboardAudioSource>();
        _p = manager.GetComponentInChildren<Projector>();
        // Uses the button renderer's second material slot.
        _button = manager.transform.FindChild("button").GetComponent<Renderer>().materials[1];
        _base = _p.material;
        _p.enabled = false;
        _button.color = coff;
        // Forces a medium stare time, whatever the inspector says.
        manager.setStareTime(InteractiveObject.STARE_TIME.MED);
        
        }
    
    public override void onControl()
        {
        _p.enabled = true;
        _button.color = _p.material.color;
        audiosrc.PlayOneShot(sound);
        }

    public override void onRelease()
        {
        manager.setReady(false);
        // The reset restores the base material and the idle colour, clears stared and makes the
        // object ready again.
        SceneUtils.instance.runIn(stared ? 1f : 0f, () =>
        {
        _p.material = _base;
        _button.color = coff;
        _p.enabled = false;
        stared = false;
        manager.setReady(true);
        });
        }

    public override void onStared()
        {
        _p.material = granted?grantmat:denymat;
        _button.color = _p.material.color;
        _p.enabled = true;
        // stared limits sound and action to the first stare until release clears it.
        if (!stared)
            {
            audiosrc.PlayOneShot(granted ? grantsound : denysound); 
            if (action != null)
                {
                if (granted || forceaction)
                    {
                    action.Do();
                    }
                }
            }
            stared = true;
        // Not ready after each stare until the release reset.
        manager.setReady(false);
        }



    public override string getName()
        {
        return label;
        }
    }
