/*
 * Shows one sprite per game action in a vertical column above the choice root: lit sprites for the
 * remaining actions and unlit ones for those already spent. The single scene instance registers
 * itself statically in Awake, so the static enable and disable work only after it has woken.
 * enable anchors the column to the current choice root and builds it. Update then follows that
 * root's scale and hides the column outside its layer, and it calls disable once the root is gone
 * or inactive.
 */
using UnityEngine;

/// <summary>
/// Display the remaining of actions available for engagement
/// </summary>
public class TITSActionInfo : MonoBehaviour
{

    [SerializeField]
    protected GameObject spriteon;

    [SerializeField]
    protected GameObject spriteoff;
   


    [Range(0, 3)]
    [SerializeField]
    protected float spacing = 1; // in meters, spacing between each action

    [SerializeField]
    protected VRUI_LAYER layer = VRUI_LAYER.DEFAULT;

    [SerializeField]
    protected float scale = 1;


    private static Transform _parent = null;
    /// <summary>
    /// Static handle to the last instance that woke; every static method dereferences it.
    /// </summary>
    private static TITSActionInfo _this;
    private static bool _enabled;

    private Transform _root;
    private float _ref_h = 0;

    private void Awake()
    {
        _this = this;
        _root = transform.FindChild("action-info-root");
        _root.gameObject.SetActive(false);
        // Half-height of the lit sprite, which enable uses to size the column's height.
        _ref_h = spriteon.GetComponent<Renderer>().bounds.extents.y;
    }

    private void Update()
    {

        if (!_enabled) return;

        if (_parent == null || !_parent.gameObject.activeSelf)        
        {
            disable();
            return;
        }

        // The built column stays in place but only shows while the controller is in the configured
        // layer.
        _root.gameObject.SetActive(Controller.isInLayer(layer));

        // Keeps following the choice root's scale, at the one fiftieth build() set.
        transform.localScale = _parent.localScale/50;
        
    }

    private void build()
    {
        int amax = TITSGame.getTotalActions();
        int aremain = TITSGame.getRemainingActions();
        
        // The column is built at unit scale so row offsets are in unscaled units, then shrunk
        // along with the parent.
        transform.localScale = Vector3.one;

        for (int i = 0; i < amax; i++)
        {
            GameObject go = i < aremain ? spriteon : spriteoff;
            GameObject act = GameObject.Instantiate(go);
            // The step between rows is the sprite's half-height times spacing times scale. With 3
            // total and 1 remaining, row 0 is lit and rows 1 and 2 sit one and two steps up,
            // unlit.
            float pad = go.GetComponent<Renderer>().bounds.extents.y * (spacing * scale);

            act.transform.SetParent(_root);
            act.transform.localPosition = Vector3.zero;
            act.transform.localRotation = Quaternion.identity;
            act.transform.localScale = Vector3.one * scale;
            act.transform.Translate(0, pad * i, 0);            
        }

        transform.localScale = _parent.localScale/50;
        
    }

    public static void disable()
    {
        // Destroy is deferred to the end of the frame, so childCount stays fixed while this loop
        // runs.
        for (int i = 0; i < _this._root.childCount; i++)
        {
            GameObject.Destroy(_this._root.GetChild(i).gameObject);
        }

        _this._root.gameObject.SetActive(false);

        _enabled = false;
    }

    public static void enable()
    {
        float h = _this._ref_h * _this.spacing * _this.scale * TITSGame.getTotalActions();


        _parent = AugmentedPlayerManager.getXChoiceRoot();

        // Without a choice root nothing is built and the column stays disabled.
        if (_parent == null)
        {
            return;
        }
   
        _this.transform.position = _parent.position + (_parent.rotation * new Vector3(0, h - AugmentedPlayerManager.getXChoiceOffset(), 0));
        _this.transform.rotation = _parent.rotation;
        
        

        _this.build();

        _this._root.gameObject.SetActive(true);
        _enabled = true;
    }



    
}
