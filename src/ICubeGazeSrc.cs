/*
 * Shows or hides this object's renderer every frame. It is hidden while VR is inactive. Otherwise
 * it is shown only when VR UI is allowed, the augmented cube is off, and at least one of these
 * holds: the controller is not in minlevel, AlwayOn is set, or the shared force flag is set.
 */
using UnityEngine;



public class ICubeGazeSrc :  MonoBehaviour
    {
    [SerializeField]
    private bool AlwayOn;

    [SerializeField]
    private bool showInEditor;

    public VRUI_LAYER minlevel = VRUI_LAYER.GAME_LOW;


    private Renderer r;
    void Awake()
        {
        r = gameObject.GetComponent<Renderer>();
        }

    void Update()
        {
            if (!GameSettings.isVRActive())
                {
                    r.enabled = false;
                return;
                }
        r.enabled =
        (
        !Controller.isInLayer(this.minlevel) 
        || _force
        || AlwayOn)
        && Controller.isVRUIAllowed()
        && ! AugmentedPlayerManager.isCubeActive();
        }

    /// <summary>
    /// Static, so force(true) overrides the layer check for every instance at once.
    /// </summary>
    private static bool _force=false;
    public static void force(bool f)
        {
        _force = f;
        }
    }
