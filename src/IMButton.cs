/*
 * Adds visual and audio feedback on top of a scripted interaction. On control it swaps one
 * material slot to the active material, shows the projector and plays a sound. grant and deny swap
 * in the grant or deny materials and sounds and mark the interactive object not ready. restore
 * puts back the material recorded at awake and hides the projector. onAwake records that base
 * material before any swap happens.
 */
using UnityEngine;

public class IMButton : IMScripted {
    [Header("Button", order=20)]
    [Header("Texture", order=21)]
    public Renderer targetrenderer;
    [Range(0,10)]
    public int materialindex;
    public Material grantmaterial;
    public Material denymaterial;
    public Material activeaterial;
    private Material basematerial;
    
    
    [Header("Audio", order=21)]
    public CardboardAudioSource audiosrc;
    public AudioClip sound;
    public AudioClip grantsound;
    public AudioClip denysound;

    [Header("Projector", order=22)]
    public Projector projector;
    public Material projgrantmaterial;
    public Material projdenymaterial;
    public Material projactiveaterial;

    protected override void onAwake()
        {
        base.onAwake();
        // Taken from the interactive object, replacing any value set in the inspector.
        audiosrc = manager.GetComponent<CardboardAudioSource>();
        if (!targetrenderer)
            {
            targetrenderer = GetComponent<Renderer>();
            }

        if (!targetrenderer)
            {
            // Falls back to the children only when this object has no Renderer.
            targetrenderer = GetComponentInChildren<Renderer>();
            }

        // materialindex must lie inside the renderer's materials array.
        basematerial = targetrenderer.materials[materialindex];

        if (projector)
            projector.enabled = false;
        }

    public override void onControl()
        {
        // Runs the scripted control logic before the feedback is applied.
        base.onControl();
        if (projector)
            {
            projector.material = projactiveaterial;
            projector.enabled = true;
            }
        UTILS.switchMaterial(targetrenderer, materialindex, activeaterial);
        audiosrc.PlayOneShot(sound);
        }

    public void restore()
        {
        if (projector)
            {
            projector.material = basematerial;
            projector.enabled = false;
            }
        UTILS.switchMaterial(targetrenderer, materialindex, basematerial);
        }

    public void grant()
        {
        grant(true);
        }

    public void deny()
        {
        grant(false);
        }

    /// <summary>
    /// Shared by grant and deny. setReady(false) blocks further interaction until something sets
    /// the object ready again.
    /// </summary>
    private void grant(bool granted)
        {
        if (projector)
            {
            projector.material = granted ? projgrantmaterial : projdenymaterial;
            projector.enabled = true;
            }
        UTILS.switchMaterial(targetrenderer, materialindex, granted ? grantmaterial : denymaterial);
        audiosrc.PlayOneShot(granted ? grantsound : denysound);
        manager.setReady(false);
        }

    }
