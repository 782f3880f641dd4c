/*
 * Runs the head-up panels that follow the camera: an inventory ring, an item view, a message
 * panel, a pop-up multi-choice menu and a floating hint cube with a four-part radial timer. Awake
 * stores the instance in _this and resolves its child objects, and every public method is static
 * and works through _this, so Awake must run before any call. The static flags inventory_active,
 * itemview_active and message_active, together with _mcroot, decide which panel may open, and they
 * feed isActive, which the layer callback uses to report target_layer to Controller. Panels slide
 * in and out through VRUIItem swipes, and a callback passed to a show method runs when the closing
 * swipe completes. Update eases the menu's scale, closes the menu once it leaves the view angle,
 * and moves, fades and shrinks the cube.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AugmentedPlayerManager : MonoBehaviour {
    #region CONTROL_TOOLBAR

    public UnityEngine.Font font;
    public UnityEngine.Material font_material;
    public UnityEngine.Color font_color;

    public Material xchoicebg;
    public Material xchoiceimg;

    /// <summary>
    /// Exposed to other code only through getDialogTarget.
    /// </summary>
    public TextControlTimed dialogtarget;

    #endregion

    // ITEM DISPLAY
    Transform itemview;
    SpriteRenderer itemviewfg;
    VRUIItem itemviewui;
    TextControlTimed itemviewtxt;

    // MESSAGE DISPLAY
    Transform messageview;
    VRUIItem messageviewui;
    TextControlTimed messageviewtxt;

    // INVENTORY
    Transform inventory;
    VRUIItem inventoryui;
    /// <summary>
    /// One slot per child of the Inventory object, placed once in Awake; the object needs at least
    /// GameItems.MAX_ITEMS children.
    /// </summary>
    Transform[] inventory_items = new Transform[GameItems.MAX_ITEMS];

    /// <summary>
    /// The InventoryItem on each slot, filled from GameItems.getFoundItems in list order.
    /// </summary>
    InventoryItem[] inventory_items_io = new InventoryItem[GameItems.MAX_ITEMS];

    // CCTV
    Transform icube;
    Transform icuberoot;
    Transform icubetext;
    Transform icubetext_l;
    Transform icubetext_r;
    /// <summary>
    /// Found by name anywhere in the scene; the cube eases toward a point three quarters of the way
    /// from _target to this object.
    /// </summary>
    Transform _gazesrc;
    Transform ihintl;
    Transform ihintr;
    Renderer icuberenderer;
    Renderer icubetextrender;
    Renderer icubetextrender_l;
    Renderer icubetextrender_r;
    Renderer icubehintrenderer_l;
    Renderer icubehintrenderer_r;
    TextMeshManager icubetextctrl;
    TextMeshManager icubetextctrl_l;
    TextMeshManager icubetextctrl_r;
    /// <summary>
    /// What the cube follows; while it is null or inactive in the hierarchy, lerpCubePosition keeps
    /// calling disableCube.
    /// </summary>
    Transform _target;
    /// <summary>
    /// Set by disableCube and cleared by enableCube or by disableCube's delayed step; while set,
    /// the cube mesh and its hints shrink toward zero.
    /// </summary>
    bool shutdowninprogress;
    bool parkcube;
    /// <summary>
    /// Climbs toward 1 at one unit per second while parkcube is set, so the quick-time look begins
    /// one second after parking.
    /// </summary>
    float parkcubetimer;

    // RQUICKTIMEEVENT
    Transform r0,r1,r2,r3;
    /// <summary>
    /// Per-renderer material instances from the four timer segments; RProgress writes their _Clip
    /// value.
    /// </summary>
    static Material m0,m1,m2,m3;

    static readonly bool tracecontrol = false;


    /// <summary>
    /// Becomes true only when Awake gets past its null check; every cube method returns early until
    /// then.
    /// </summary>
    static bool iscubeinitialized = false;


    static bool inventory_active = false;
    static bool itemview_active = false;
    static bool message_active = false;

    // SERIOUS GAME LAYERS
    static VRUI_LAYER target_layer = VRUI_LAYER.UNDEFINED;


    // INIT INVENTORY POSITIONS
    static readonly float SWIPE_ANGLE = -90.0f;
    static readonly Vector3 SWIPE_VECTOR = new Vector3(0.1f, 0.0f, 0.2f);
    /// <summary>
    /// A 2-row by 4-column grid: rows tilted by plus or minus INVENTORY_X degrees, columns
    /// INVENTORY_Y degrees apart.
    /// </summary>
    static readonly byte INVENTORY_ROWS = 2;
    static readonly byte INVENTORY_COLS = 4;
    static readonly float INVENTORY_X = 10.0f;
    static readonly float INVENTORY_Y = 30.0f;
    static readonly Vector3 INVENTORY_SCALE = Vector3.one / 8;

    /// <summary>
    /// The single instance used by all static members; set in Awake.
    /// </summary>
    static AugmentedPlayerManager _this = null;

    #region MULTI CHOICE
    protected static GameObject _mcroot = null;
    Vector3 __mcroot_scale_vel;
    /// <summary>
    /// Scale Update eases the menu toward; the distance to the camera when scaling was asked for,
    /// else 1.
    /// </summary>
    Vector3 __mcroot_scale_target;
    static Vector3 _mc_bg_scale = new Vector3(0.512f, 0.064f, 1.0f);
    static Vector3 _mc_bg_offset = new Vector3(-0.236f, -0.01f, +0.01f);
    static Vector3 _mc_step = new Vector3(0.0f, -0.06f, 0.0f);
    static Vector3 _mc_offset = new Vector3(0.12f, _mc_step.y / 2, -0.22f);
    static Vector3 _mc_rotate = new Vector3(0.0f, 180.0f, 0.0f);
    /// <summary>
    /// Distance from the new menu to the camera, taken before the optional offset is applied.
    /// </summary>
    static float _mc_dist;
    static float _mc_height = 0.0f;
    /// <summary>
    /// Options object of the open menu; isMCInstanciatedBy compares against it.
    /// </summary>
    static InteractiveObject xchoice_source = null;

    static System.Action _inventory_callback;
    static System.Action _item_callback;
    static System.Action _message_callback;
    #endregion

    #region UNITY
    void Awake() {
        // A second instance only logs an error and then replaces _this.
        if( _this != null) {
            Debug.LogError(this + " should be a singleton!");
        }
        _this = this;

        // While anything is open Controller sees target_layer; otherwise this control reports
        // UNDEFINED.
        Controller.addLayerControl(() => {
            return isActive() ? target_layer : VRUI_LAYER.UNDEFINED;
        });


        itemview = transform.FindChild("Item");
        itemviewfg = itemview.FindChild("item-sprite").GetComponent<SpriteRenderer>();
        itemviewtxt = itemview.FindChild("item-text").GetComponent<TextControlTimed>();
        itemviewui = itemview.GetComponent<VRUIItem>();
        // The second argument works out to 4 * 30 / 2 = 60, the same value the inventory gets
        // below.
        itemviewui.requestCallBack(hideItem, INVENTORY_COLS * INVENTORY_Y / 2);

        messageview = transform.FindChild("game-message");
        messageviewtxt = messageview.FindChild("message-text").GetComponent<TextControlTimed>();
        messageviewui = messageview.GetComponent<VRUIItem>();

        inventory = transform.FindChild("Inventory");
        inventoryui = inventory.GetComponent<VRUIItem>();
        for (int i = 0; i < GameItems.MAX_ITEMS; i++) {

            // Child order sets grid placement: slot i takes the i-th child.
            inventory_items[i] = inventory.GetChild(i);

            // Even slots tilt by -10 degrees about the inventory's right axis, odd slots by +10,
            // giving the two rows.
            inventory_items[i].RotateAround(
                inventory.position,
                inventory.right,
                ((i % INVENTORY_ROWS == 0) ? -INVENTORY_X : INVENTORY_X)
            );

            // Column index (i / 2) % 4 times 30, minus 45, centres the columns: slots 0 and 1 sit
            // at -45, 2 and 3 at -15, 4 and 5 at 15, 6 and 7 at 45.
            inventory_items[i].RotateAround(
                inventory.position,
                inventory.up,
                ((i / INVENTORY_ROWS) % INVENTORY_COLS) * INVENTORY_Y - (INVENTORY_Y * (INVENTORY_COLS - 1) / 2.0f)
            );

            inventory_items[i].localScale = INVENTORY_SCALE;


            inventory_items_io[i] = inventory_items[i].GetComponent<InventoryItem>();
            // Slots are initialised once here; later opens only fill, clear, release or reset
            // them.
            inventory_items_io[i].init();
        }
        inventoryui.requestCallBack(hideInventory, INVENTORY_COLS * INVENTORY_Y / 2);

        #region R_RQUICKTIMEEVENT

        // Four segments of the radial timer, driven by RProgress.
        r0 = transform.Find("ICubeRoot/timer-right/rt0");
        r1 = transform.Find("ICubeRoot/timer-right/rt1");
        r2 = transform.Find("ICubeRoot/timer-right/rt2");
        r3 = transform.Find("ICubeRoot/timer-right/rt3");

        m0 = r0.GetComponent<Renderer>().material;
        m1 = r1.GetComponent<Renderer>().material;
        m2 = r2.GetComponent<Renderer>().material;
        m3 = r3.GetComponent<Renderer>().material;

        #endregion

        icuberoot = transform.FindChild("ICubeRoot").transform;
        icube = icuberoot.FindChild("ICube");
        icubetext = icuberoot.FindChild("ICubeText");

        icubetext_l = icuberoot.FindChild("ICubeTextL");
        icubetext_r = icuberoot.FindChild("ICubeTextR");
        // The cube and its three texts go on the "TOP" sorting layer.
        icubetext_l.GetComponent<Renderer>().sortingLayerName = "TOP";
        icubetext_r.GetComponent<Renderer>().sortingLayerName = "TOP";

        icubetext.GetComponent<Renderer>().sortingLayerName = "TOP";
        icube.GetComponent<Renderer>().sortingLayerName = "TOP";

        _gazesrc = GameObject.Find("ICubeGazeSrc").transform;

        // Leaving here keeps iscubeinitialized false, so enableCube, disableCube and the per-frame
        // cube update do nothing afterward.
        if (icube == null || icuberoot == null || icubetext == null || _gazesrc  == null) {
            Debug.LogWarningFormat("Error initializing augmented player {0}, {1}, {2}, {3}", icube, icuberoot, icubetext, _gazesrc);
            return;
        }

        icuberenderer = icube.GetComponent<Renderer>();
        // Cube, texts and hints start hidden until enableCube shows them.
        icuberenderer.enabled = false;

        icubetextrender = icubetext.GetComponent<Renderer>();
        icubetextrender.enabled   = false;
        icubetextrender_l = icubetext_l.GetComponent<Renderer>();
        icubetextrender_l.enabled = false;
        icubetextrender_r = icubetext_r.GetComponent<Renderer>();
        icubetextrender_r.enabled = false;

        icubetextctrl    = icubetext.GetComponent<TextMeshManager>();
        icubetextctrl_l  = icubetext_l.GetComponent<TextMeshManager>();
        icubetextctrl_r  = icubetext_r.GetComponent<TextMeshManager>();

        // The assignment inside the call stores both the hint transform and its renderer.
        icubehintrenderer_r = (ihintr = transform.Find("ICubeRoot/rhint") ).GetComponent<Renderer>();
        icubehintrenderer_r.enabled = false;
        icubehintrenderer_l = (ihintl = transform.Find("ICubeRoot/lhint") ).GetComponent<Renderer>();
        icubehintrenderer_l.enabled = false;

        iscubeinitialized = true;

        // The cube starts at the gaze source, and RProgressOff hides the timer segments and sets
        // their clip to the empty value.
        _this.icuberoot.transform.position = _this._gazesrc.transform.position;
        RProgressOff();
    }

    void Start() {
        // Panels are hidden in Start, after Awake has cached them; the show methods activate them
        // again.
        itemview.gameObject.SetActive(false);
        messageview.gameObject.SetActive(false);
        inventory.gameObject.SetActive(false);        
    }

    void Update() {

        if (parkcube) {
            parkcubetimer = Mathf.MoveTowards(parkcubetimer, 1.0f, Time.deltaTime);
        } else {
            parkcubetimer = 0.0f;
        }

        lerpCubePosition();

        if (_mcroot) {
            // Angle in degrees between the camera and the menu's parent.
            float f = Controller.getTransformAngleFromCamera(_mcroot.transform.parent);

            // The scale starts at zero in instanciateMC, so the menu grows in over about 0.066 s
            // of smoothing.
            _mcroot.transform.localScale = Vector3.SmoothDamp(
                 _mcroot.transform.localScale, __mcroot_scale_target,
                 ref __mcroot_scale_vel, 0.066f);


            // The menu closes past 16 degrees in VR and past 60 degrees otherwise.
            if (GameSettings.isVRActive()) {
                if (f > 16.0f) {
                    // auto hide
                    discardMC();
                }
            } else {
                if (f > 60.0f) {
                    // auto hide
                    discardMC();
                }
            }
        }


    }
    #endregion UNITY

    #region MULTI CHOICE

    /// <summary>
    /// Builds a vertical menu from source's options, parents it under root or under the source, and
    /// optionally offsets it in camera space, turns it toward the camera and scales it by distance.
    /// </summary>
    public static void instanciateMC(InteractiveObject source, Transform root, bool rotate, bool translate, bool scale, bool upiscamera = false ) {
        InteractiveObject.Option[] options = source.getOptions();
        Vector3 total = Vector3.zero;

        // Do nothing if a mc with the same source already exists
        if (isMCInstanciatedBy(source)) {
            return;
        }

        if (_mcroot != null) {
            discardMC();
        }

        xchoice_source = source;

        _mcroot = new GameObject("multi-choice-root");
        // The enum is shifted by ten through its integer value; each MCOption reads this layer
        // when it wakes.
        target_layer = (VRUI_LAYER)((int)source.vruiLayer - 10);


        // for each available options...
        for (int i = 0; i < options.Length; i++) {

            GameObject obj_root = new GameObject("choice-root-" + i);
            GameObject obj      = null;
            Vector3 cradjust;

            // A label beginning "img:" names a sprite by the text after the prefix; "img:key"
            // loads "key".
            if (options[i].label.StartsWith("img:")) {

                obj = GameObject.CreatePrimitive(PrimitiveType.Plane);
                obj.name = "choice-" + i;
                // The plane's mesh collider is removed; a BoxCollider is added further down for
                // every option.
                Destroy(obj.GetComponent<MeshCollider>());
                MeshRenderer r = obj.GetComponent<MeshRenderer>();

                Sprite sprite = APIGateway.UnityLoadSprite(options[i].label.Substring(4));
                APIGateway.UnityNoShadowNoProbe(r);
                r.sharedMaterial = _this.xchoiceimg;
                // Reading material after setting sharedMaterial gives each plane its own copy, so
                // every option keeps its own texture.
                r.material.SetTexture("_MainTex", sprite.texture);
                r.sortingLayerID = SortingLayer.NameToID("HUD");

                // Image options add their sprite height here; text options add the height of one
                // step.
                total.y += sprite.bounds.size.y;

                // Scale is 150 / pixelsPerUnit; a sprite at 100 pixels per unit gets a scale of
                // 1.5.
                obj.transform.localScale = Vector3.one / (sprite.pixelsPerUnit / 150);

                // Shifts the plane half the sprite's width left and half its height up from the
                // choice point.
                cradjust = new Vector3(
                    -sprite.bounds.extents.x,
                     sprite.bounds.extents.y,
                    0.0f
                );


            } else {

                obj = GameObject.CreatePrimitive(PrimitiveType.Quad);
                // For text choices the TextMesh lives on obj_root, while the clickable background
                // quad is obj. Both are parented to _mcroot separately, so they are moved and
                // rotated separately.
                TextMesh t = obj_root.AddComponent<TextMesh>();
                Renderer cr = obj_root.GetComponent<Renderer>();
                MeshRenderer r = obj.GetComponent<MeshRenderer>();


                APIGateway.UnityNoShadowNoProbe(cr);

                t.text = options[i].label;
                t.characterSize = 0.009f;
                t.fontSize = 32;
                t.font = _this.font;
                t.color = _this.font_color;

                cr.material = _this.font_material;

                APIGateway.UnityNoShadowNoProbe(r);

                obj.name = "choice-root-bg-" + i;
                r.material = _this.xchoicebg;
                obj.transform.localScale = _mc_bg_scale;

                cradjust = _mc_bg_offset;
                total.y -= _mc_step.y;
            }


            // The collider and the MCOption make the object a selectable option for this source.
            obj.AddComponent<BoxCollider>();
            MCOption c = obj.AddComponent<MCOption>();
            c.init(source, options[i]);

            obj_root.transform.SetParent(_mcroot.transform);
            obj.transform.SetParent(_mcroot.transform);

            // Each choice sits one _mc_step lower than the previous, shifted back by the
            // accumulated height so far, which a text row grows by one step: text rows sit two
            // steps apart, the first one step down.
            obj_root.transform.localPosition = _mc_step * i - (obj_root.transform.rotation * total);

            obj.transform.localPosition = obj_root.transform.localPosition + cradjust;

            obj_root.transform.localEulerAngles = _mc_rotate;
            // The clickable object copies the world rotation of its row, so the background lines
            // up with the text.
            obj.transform.rotation = obj_root.transform.rotation;
        }

        // Raises the menu by half a step per option. With four options and a step of -0.06 the y
        // offset becomes -0.06 * 4 / -2 = 0.12.
        _mc_offset.y = _mc_step.y * options.Length / -2;
        // Height reported by getXChoiceOffset. For four text options total.y is 4 * 0.06 = 0.24,
        // giving 0.24 * 2 + (-0.06 * 4) = 0.24.
        _mc_height = total.y * 2.0f + (_mc_step.y * options.Length);

        // Layout runs at scale one so the placement and the distance below are measured unscaled.
        _mcroot.transform.localScale = Vector3.one;

        // Without root the menu sits at the source's hit point; with root it starts at root's
        // origin and moves by the same height that _mc_height stores.
        if (root == null) {
            _mcroot.transform.SetParent(source.gameObject.transform);
            _mcroot.transform.localPosition = source.getHitpoint();
        } else {
            _mcroot.transform.SetParent(root);
            _mcroot.transform.localPosition = Vector3.zero;
            _mcroot.transform.Translate(total * 2.0f + (_mc_step * options.Length));
        }

        _mcroot.transform.localRotation = Quaternion.identity;

        // Later used both for the camera-space offset and for the optional scale.
        _mc_dist = Vector3.Distance(_mcroot.transform.position, Controller.getCameraTransform().position);

        // Multiplying the offset by the distance keeps its apparent size; at 2 m, the four-option
        // y offset of 0.12 becomes 0.24.
        if (translate) {
            _mcroot.transform.Translate(_mc_offset * _mc_dist, Controller.getCameraTransform());
        }

        // The up vector for LookAt is the camera's up, or else the up of root or of the source.
        if (rotate && upiscamera) {
            _mcroot.transform.LookAt( Controller.getCameraTransform(), Controller.getCameraTransform().up);
        } else if(rotate) {
            _mcroot.transform.LookAt( Controller.getCameraTransform(),
                root == null ? source.transform.up : root.up   );
        }

        // Shrunk to zero so Update grows it; with scale set the target grows with distance, 2 for
        // a menu 2 m away.
        _mcroot.transform.localScale = Vector3.zero;
        _this.__mcroot_scale_target = Vector3.one * (scale ? _mc_dist : 1.0f);

    }

    /// <summary>
    /// Called from the Update auto-hide, from instanciateMC before building a new menu, and from a
    /// chosen option.
    /// </summary>
    public static void discardMC() {
        Destroy(_mcroot);
        _mcroot = null;
        xchoice_source = null;
        // A panel still open below the menu gets its layer back.
        target_layer = VRUI_LAYER.GAME_MED;
    }

    public static bool isMCInstanciatedBy(InteractiveObject io) {
        return _mcroot != null && io == xchoice_source;
    }


    #endregion

    #region INVENTORY

    /// <summary>
    /// Toggle: opens when closed; when the item view sits over the inventory, closes the item,
    /// which brings the inventory back, and then closes the inventory too.
    /// </summary>
    public static void showHideInventory() {

        if (!inventory_active) {
            showInventory();
        } else if (itemview_active) {
            hideItem();
            if (inventory_active) {
                hideInventory();
            }
        } else {
            hideInventory();
        }
    }

    public static void showInventory(System.Action callback = null) {

        // Only warns; opening goes on anyway.
        if( !Controller.isInLayer(VRUI_LAYER.GAME_LOW)) {
            Debug.LogWarning("A layer with higher priority is displayed. closing");
        }

        if (message_active) {
            Debug.LogError("Cannot open inventory. A message is displayed");
            return;
        }

        // An open item view is closed first so the two never overlap.
        if (itemview_active) {
            hideItem();
        }

        target_layer = VRUI_LAYER.GAME_MED;

        inventory_active = true;

        // Replaces any earlier inventory callback; hideInventory runs it once the closing swipe
        // ends.
        _inventory_callback = callback;

        _this.inventoryui.setXAngle(0);
        // Swipes in from 90 degrees to 0 and attaches the ring to the camera's parent at the
        // camera's local position.
        _this.inventoryui.swipeY(-SWIPE_ANGLE, 0, null, false);
        _this.inventoryui.swipeScale(SWIPE_VECTOR);
        _this.inventoryui.attach(Controller.getCameraParent(), Controller.getCameraTransform().localPosition);
        _this.inventory.gameObject.SetActive(true);

        int i;
        // The first min(MAX_ITEMS, found count) slots get items in list order, and the remaining
        // slots are cleared.
        for (i = 0; i < GameItems.MAX_ITEMS && i < GameItems.getFoundItems().Count; i++) {
            _this.inventory_items_io[i].affect(GameItems.getFoundItems()[i]);
        }
        for (; i < GameItems.MAX_ITEMS; i++) {
            _this.inventory_items_io[i].clear();
        }

    }

    /// <summary>
    /// Brings the ring back from its current swipe angle after the item view closes, refilling
    /// found items without clearing or reattaching.
    /// </summary>
    protected static void restoreInventory() {
        _this.inventoryui.swipeY(_this.inventoryui.getCurrentSwapY(), 0, null, false);
        _this.inventoryui.swipeScale(SWIPE_VECTOR);
        _this.inventory.gameObject.SetActive(true);

        int i;
        for (i = 0; i < GameItems.MAX_ITEMS && i < GameItems.getFoundItems().Count; i++) {
            _this.inventory_items_io[i].affect(GameItems.getFoundItems()[i]);
        }
    }

    public static void hideInventory() {

        inventory_active = false;

        // Only slots that hold a found item are released.
        for (int i = 0; i < GameItems.MAX_ITEMS && i < GameItems.getFoundItems().Count; i++) {
            _this.inventory_items_io[i].release();
        }

        // Swipes out to 90 degrees, then deactivates the ring and runs the stored callback.
        _this.inventoryui.swipeY(_this.inventoryui.getCurrentSwapY(), -SWIPE_ANGLE, () => {
            _this.inventory.gameObject.SetActive(false);

            if (_inventory_callback != null) {
                _inventory_callback();
            }


        }, false);

        _this.inventoryui.swipeScale(Vector3.one, SWIPE_VECTOR);

    }

    /// <summary>
    /// Resets filled slots and clears the rest, following the same split as showInventory.
    /// </summary>
    public static void resetallitems() {
        int i;
        for (i = 0; i < GameItems.MAX_ITEMS && i < GameItems.getFoundItems().Count; i++) {
            _this.inventory_items_io[i].reset();
        }
        for (; i < GameItems.MAX_ITEMS; i++) {
            _this.inventory_items_io[i].clear();
        }
    }


    public static void showItem(GameItems.Item item) {
        showItem( string.Empty, item, true);
    }
    /// <summary>
    /// mesg is placed before the item's display name; enableio is passed to the item's
    /// enableInteraction.
    /// </summary>
    public static void showItem(string mesg, GameItems.Item item, bool enableio = true, System.Action callback = null) {

        // Only warns, like showInventory.
        if (!Controller.isInLayer(VRUI_LAYER.GAME_LOW)) {
            Debug.LogWarning("A layer with higher priority is displayed. closing");
        }

        if (message_active) {
            Debug.LogError("Cannot open item view. A message is displayed");
            return;
        }

        // A new callback is refused while the inventory holds one, and while another item callback
        // is pending.
        if(_inventory_callback != null && callback != null) {
            Debug.LogError("Item view callback tries to override inventory callback!");
            return;
        }
        if( callback != null && _item_callback != null) {
            Debug.LogError("Item view callback tries to override itself!");
            return;
        }

        target_layer = VRUI_LAYER.GAME_MED;

        // An open item view is swiped out first; over an open inventory, the inventory's callback
        // moves to the item view.
        if (itemview_active) {
            resetItem();
        } else if (inventory_active) {
            if(_inventory_callback != null) {
                callback = _inventory_callback;
                _inventory_callback = null;
            }
            // The inventory's callback was taken above, so this close runs nothing, and the flag
            // is set again so hideItem knows to restore the ring.
            hideInventory();
            inventory_active = true;
        }

        itemview_active = true;

        if (callback != null) {
            _item_callback = callback;
        }

        // Releases the current interactive object before the item takes focus.
        InteractiveObject.getCio().forceRelease();
        GameItems.activate(item);

        item.enableInteraction(enableio);

        _this.itemviewui.swipeY(SWIPE_ANGLE, 0, null, false);
        _this.itemviewui.swipeScale(SWIPE_VECTOR);
        // Over the inventory the item view is attached at the inventory's Y value.
        if (inventory_active) {
            _this.itemviewui.attach(Controller.getCameraParent(),
                Controller.getCameraTransform().localPosition, _this.inventoryui.getY());
        } else {
            _this.itemviewui.attach(Controller.getCameraParent(), Controller.getCameraTransform().localPosition);
        }
        _this.itemviewfg.sprite = item.getSprite();
        _this.itemviewfg.gameObject.SetActive(true);
        _this.itemview.gameObject.SetActive(true);
        _this.itemviewtxt.display("_");
        _this.itemviewtxt.display(mesg + item.getDisplayName());
    }

    public static void hideItem() {

        // With the inventory still behind, the pending callback goes back to the inventory and
        // runs when that closes instead.
        if(_item_callback != null && inventory_active) {
            _inventory_callback = _item_callback;
            _item_callback = null;
        }

        itemview_active = false;

        resetItem();
        if (inventory_active) {
            // The ring swiped away when the item opened, so it is swiped back in here.
            restoreInventory();
        }
    }

    protected static void resetItem() {

        // Passing null clears the active item.
        GameItems.activate(null);
        _this.itemviewui.swipeScale(Vector3.one, SWIPE_VECTOR);

        _this.itemviewui.swipeY(_this.itemviewui.getCurrentSwapY(), SWIPE_ANGLE, () => {
            _this.itemview.gameObject.SetActive(false);
            _this.itemviewfg.sprite = null;

            // Cleared before it runs: it fires once, and a later item may bring its own.
            Action c = _item_callback;
            _item_callback = null;
            if (c != null) {
                c();
            }

        }, false);
    }

    #endregion

    #region MESSAGE

    /// <summary>
    /// Opens without rotation at angle 0.
    /// </summary>
    public static void showMessage(string mesg, Action callback = null) {
        showMessage(mesg, callback, false, 0);
    }

    public static void showMessage(string mesg, Action callback, bool rotate, float angle) {


        // Unlike the inventory and item view, a higher layer makes the message fail outright.
        if (!Controller.isInLayer(VRUI_LAYER.GAME_LOW)) {
            Debug.LogWarning("closing. A layer with higher priority is displayed. message" + mesg);
            return;
        }

        // Any open panel or message blocks a new message, and the text is dropped.
        if (itemview_active) {
            Debug.LogError("Cannot open message view. Item view is displayed. lost message:" + mesg);
            return;
        }

        if (inventory_active) {
            Debug.LogError("Cannot open message view. Inventory is displayed");
            return;
        }

        if (message_active) {
            Debug.LogError("Cannot open message view. A message is already displayed");
            return;
        }

        target_layer = VRUI_LAYER.GAME_MED;

        message_active = true;

        _message_callback = callback;

        InteractiveObject.getCio().forceRelease();

        // Re-registers hideMessage with the argument 360 every time a message opens.
        _this.messageviewui.requestCallBack(hideMessage, 360);
        _this.messageviewui.swipeY(SWIPE_ANGLE, 0, null, false);
        _this.messageviewui.swipeScale(SWIPE_VECTOR);

        // With rotate set, angle is passed to attach.
        if (rotate) {
            _this.messageviewui.attach(Controller.getCameraParent(), Controller.getCameraTransform().localPosition, angle);
        } else {
            _this.messageviewui.attach(Controller.getCameraParent(), Controller.getCameraTransform().localPosition);
        }

        _this.messageview.gameObject.SetActive(true);
        _this.messageviewtxt.display("_");
        _this.messageviewtxt.display(mesg);

    }

    /// <summary>
    /// message_active is cleared only after the swipe ends, so showMessage keeps refusing until
    /// then.
    /// </summary>
    public static void hideMessage() {

        _this.messageview.FindChild("message-close").GetComponent<InteractiveObject>().forceRelease();

        _this.messageviewui.swipeScale(Vector3.one, SWIPE_VECTOR);

        _this.messageviewui.swipeY(_this.messageviewui.getCurrentSwapY(), SWIPE_ANGLE, () => {
            _this.messageview.gameObject.SetActive(false);
            message_active = false;

            if( _message_callback != null) {
                _message_callback();
            }

        }, false);
    }
    #endregion


    #region CUBE

    Vector3 _cube_pos_vel;
    float _alpha_vel;
    Vector3 _cube_scale_vel;

    /// <summary>
    /// Runs every frame from Update, but only while the cube is visible.
    /// </summary>
    void lerpCubePosition() {

        if (!iscubeinitialized) {
            return;
        }
 
        if (!_this.icuberenderer.enabled) {
            return;
        }

        float icube_dist = Vector3.Distance(_this.icuberoot.transform.position, Controller.getCameraTransform().transform.position);

        // Scale grows 0.025 per unit of distance, so at 2 m the target is 0.05 on each axis.
        Vector3 tscale = Vector3.one * icube_dist * 0.025f;

        float ttalpha = 1.0f;

        // True one second after parkCube(true), when parkcubetimer reaches 1.
        bool doquicktime = parkcubetimer >= 1.0f;

        if (_target != null && _target.gameObject.activeInHierarchy) {
            Vector3 tpos = getUITarget();

            // Smoothing is skipped once UTILS.isinrange passes with a 0.01 threshold.
            if (!UTILS.isinrange(_this.icuberoot.transform.position, tpos, 0.01f)) {

                _this.icuberoot.transform.position = Vector3.SmoothDamp(
                     _this.icuberoot.transform.position, tpos,
                    ref _cube_pos_vel, 0.5f);
            }


        } else {
            // A missing or inactive target starts the shutdown.
            disableCube();
        }

        // The cube always takes the gaze object's rotation.
        _this.icuberoot.transform.rotation = CameraGaze.instance().transform.rotation;

        // In quick-time the cube's target scale drops to 75% and its text fades toward 33%
        // opacity.
        if (doquicktime) {
            tscale *= 0.75f;
            ttalpha = 0.33f;
        }

        icubetextctrl.setAlpha(
         Mathf.SmoothDamp(icubetextctrl.getCurrentColor().a,
             ttalpha, ref _alpha_vel, 0.5f));

        // Side texts and both hints copy the main text's alpha, so all fade together.
        icubetextctrl_l.setAlpha(icubetextctrl.getCurrentColor().a);
        icubetextctrl_r.setAlpha(icubetextctrl.getCurrentColor().a);

        icubehintrenderer_l.material.color = icubetextctrl.getCurrentColor();
        icubehintrenderer_r.material.color = icubetextctrl.getCurrentColor();

        _this.icuberoot.transform.localScale =
            Vector3.SmoothDamp(_this.icuberoot.transform.localScale,
                tscale, ref _cube_scale_vel, 0.5f);

        // MoveTowards moves 2 units per second; from scale one to zero is about 1.73 units, so
        // roughly 0.87 s.
        if (shutdowninprogress || doquicktime) {
            _this.icuberenderer.transform.localScale = Vector3.MoveTowards(_this.icuberenderer.transform.localScale, Vector3.zero, Time.deltaTime * 2.0f);
        } else {
            _this.icuberenderer.transform.localScale = Vector3.MoveTowards(_this.icuberenderer.transform.localScale, Vector3.one, Time.deltaTime * 2.0f);
        }

        // During shutdown the hints shrink together with the cube mesh.
        if (shutdowninprogress) {
            ihintl.localScale = _this.icuberenderer.transform.localScale;
            ihintr.localScale = _this.icuberenderer.transform.localScale;
        } else {
            ihintl.localScale = Vector3.one;
            ihintr.localScale = Vector3.one;
        }

    }
    #endregion

    #region R_QUICKTIMEEVNET

    /// <summary>
    /// v from 0 to 1 gives _Clip from 1.1 down to 0.1.
    /// </summary>
    static void setClip(Material m, float v) {
        m.SetFloat("_Clip", 1.1f - v);
    }

    /// <summary>
    /// Redisplays only when Equals returns false, then puts the previous color back so the current
    /// fade alpha carries over.
    /// </summary>
    static void refreshTextControl(TextMeshManager tc, string s) {
        if (!tc.Equals( s )) {
            Color c = tc.getCurrentColor();
            tc.display(s);
            tc.setColor(c);
        }
    }
    #endregion

    #region ENGAGECUBE

    public static bool isActive() {
        // _mcroot counts through Unity's object-to-bool check, which is false once the object is
        // destroyed.
        return itemview_active || inventory_active || _mcroot || message_active;
    }

    public static bool isMCActive() {
        return _mcroot != null;
    }

    public static TextControlTimed getDialogTarget() {
        return _this.dialogtarget;
    }

    public static Transform getXChoiceRoot() {
        if (!_mcroot) {
            return null;
        }

        return _mcroot.transform;
    }
    /// <summary>
    /// Gives the height worked out in instanciateMC, or 0 when no menu is open.
    /// </summary>
    public static float getXChoiceOffset() {
        if (!_mcroot) {
            return 0.0f;
        }
        return _mc_height;
    }

    public static Vector3 getUITarget() {
        // A point 75% of the way from the target to the gaze source; target at (0,0,4) and gaze at
        // the origin give (0,0,1).
        return _this._target ? Vector3.Lerp(_this._target.position, _this._gazesrc.transform.position, 0.75f) : Vector3.zero;
    }

    public static void clearTarget() {
        if (tracecontrol) {
            Debug.Log("AugmentedPlayerManager:setTarget:self");
        }

        // Points the target at this object rather than null, so lerpCubePosition keeps the cube
        // instead of shutting it down.
        _this._target = _this.transform;
    }

    public static void setTarget(Transform t) {
        if (tracecontrol) {
            Debug.Log("AugmentedPlayerManager:setTarget:" + t);
        }

        _this._target = t;
    }

    public static bool isCubeActive() {
        return _this.icuberenderer.enabled;
    }

    public static void parkCube(bool b) {
        if (tracecontrol && (_this.parkcube != b)) {
            Debug.Log("AugmentedPlayerManager:parkCube:" + b);
        }
        _this.parkcube = b;
    }

    /// <summary>
    /// m is the centre text; l and r are the side texts, each shown with its hint only when
    /// non-empty.
    /// </summary>
    public static void enableCube(string m, string l = null, string r = null) {


        if (m == null) { m = string.Empty; }        

        if (!iscubeinitialized) { return; }

        // Re-enabling during a shutdown clears the flag, so the pending step in disableCube does
        // nothing.
        if (!_this.icuberenderer.enabled || _this.shutdowninprogress) {

            _this.shutdowninprogress = false;

            if (tracecontrol) {
                Debug.Log("AugmentedPlayerManager:enableCube:" + m);
            }
            
            _this.icuberenderer.enabled = true;

            _this.icubetextrender.enabled     = true;
            _this.icubehintrenderer_l.enabled = _this.icubetextrender_l.enabled = !string.IsNullOrEmpty(l);
            _this.icubehintrenderer_r.enabled = _this.icubetextrender_r.enabled = !string.IsNullOrEmpty(r);

            // A fresh show restarts the quick-time delay.
            _this.parkcubetimer = 0.0f;

        }

        // Texts update on every call, even when the cube is already visible.
        refreshTextControl(_this.icubetextctrl, m);
        refreshTextControl(_this.icubetextctrl_l, l);
        refreshTextControl(_this.icubetextctrl_r, r);

    }

    public static void disableCube() {

        if (!iscubeinitialized) { return; }

        // Shutdown also stops parking and hides the timer.
        parkCube(false);
        RProgressOff();

        _this.shutdowninprogress = true;

        _this.icubetextctrl.display(string.Empty);
        _this.icubetextctrl_l.display(string.Empty);
        _this.icubetextctrl_r.display(string.Empty);

        // After half a second, unless enableCube ran in between, everything is hidden and scale,
        // position, velocities and target are reset.
        SceneUtils.instance.runIn(0.5f, () => {
            if (_this.shutdowninprogress) {

                _this.icuberenderer.enabled       = false;

                _this.icubetextrender.enabled     = false;
                _this.icubehintrenderer_l.enabled = false;
                _this.icubehintrenderer_r.enabled = false;
                _this.icubetextrender_l.enabled   = false;
                _this.icubetextrender_r.enabled   = false;

                _this.shutdowninprogress = false;

                _this.icuberoot.transform.localScale = Vector3.one * 0.025f;
                // Resets the root to one unit forward in its parent's space, at the base scale of
                // 0.025.
                _this.icuberoot.transform.localPosition = Vector3.forward;

                _this._cube_scale_vel = Vector3.zero;
                _this._cube_pos_vel = Vector3.zero;

                // The next time the cube shows, it follows the player until a new target is set.
                setTarget(Controller.getPlayerTransform());

            }
        });

    }

    /// <summary>
    /// f above 0 shows the four segments; each fills at its own rate, full at f = 0.4, 0.5, about
    /// 0.67 and 1.
    /// </summary>
    public static void RProgress(float f) {

        if (f > 0.0f) {
            _this.r0.gameObject.SetActive(true);
            _this.r1.gameObject.SetActive(true);
            _this.r2.gameObject.SetActive(true);
            _this.r3.gameObject.SetActive(true);
        } else {
            _this.r0.gameObject.SetActive(false);
            _this.r1.gameObject.SetActive(false);
            _this.r2.gameObject.SetActive(false);
            _this.r3.gameObject.SetActive(false);
        }

        // The fourth power gives a slow start; at f = 0.25, 0.625^4 is about 0.153, so _Clip is
        // about 0.947.
        setClip( m0, Mathf.Pow( Mathf.Clamp01(f * 2.5f), 4.0f));
        setClip( m1, Mathf.Pow( Mathf.Clamp01(f * 2.0f), 4.0f));
        setClip( m2, Mathf.Pow( Mathf.Clamp01(f * 1.5f), 4.0f));
        setClip( m3, Mathf.Pow( Mathf.Clamp01(f), 4.0f));

        // A full timer hides itself a quarter second later.
        if (f >= 1.0f) {
            SceneUtils.instance.runIn(0.25f, () => {
                RProgressOff();
            });
        }
    }

    static void RProgressOff() {
        RProgress(0);
    }

    public static bool isAvailable() {
        return _this != null;
    }

    #endregion




    #region MULTI CHOICE HANDLING

    /// <summary>
    /// Put on each option's clickable object; init must set the source and option before onAwake
    /// reads them.
    /// </summary>
    public class MCOption : InteractionManager {

        protected InteractiveObject source;
        protected InteractiveObject.Option o;

        public void init(InteractiveObject source, InteractiveObject.Option o) {
            this.o = o;
            this.source = source;
        }

        protected override void onAwake() {

            // Only direct events are accepted, with the fast stare time and the source's distance;
            // the option is ready only when it has logic items.
            manager.activeEvent = InteractiveObject.EVENT_ACCEPT.DIRECT_ONLY;
            manager.setStareTime(InteractiveObject.STARE_TIME.FAST);
            manager.setDistance(source.distance);
            manager.alwaysUI = true;
            manager.setReady(o.lia.Length > 0);
            // onAwake runs when the bridge starts and attaches this manager, after init: this reads
            // target_layer as instanciateMC set it for this menu.
            manager.vruiLayer = target_layer;
            setlabel(string.Empty);
        }

        /// <summary>
        /// Runs the option's logic items against the source, removes a transient option from the
        /// source, then closes the menu.
        /// </summary>
        public override void onStared() {

            LogicItem.process(o.lia, source);

            if (o.transient) {
                source.removeOption(o);
            }

            discardMC();

        }

    }
    #endregion



}
