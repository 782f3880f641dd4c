/*
 * Runs the non-VR input overlay: its canvas shows only while VR is inactive, and left mouse clicks
 * become hits on InteractionManagerBridge objects through a physics raycast. It also keeps the
 * left and right hint labels in step with the object returned by InteractiveObject.getCio. L and R
 * are on-screen button handlers that forward to Controller and then release that object a frame
 * later. A click while a UI element is selected opens a short window during which mustImpedeIO
 * reports true.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIControls : MonoBehaviour
{
    public static UIControls instance;
    private static InteractiveObject _lastio;
    /// <summary>
    /// Seconds left in the window opened by a click on UI; counts down every frame and may go
    /// negative.
    /// </summary>
    private static float impedeIO;
    
    [SerializeField]
    protected Canvas canvas;
    
    [SerializeField]
    protected Text leftlabel;
    
    [SerializeField]
    protected Text rightlabel;
    public bool showInUnity = true;
    private static readonly float IO_IMPEDE_S = 0.05f;
    private bool visible = true;

    private void Awake() {
        instance=this;
        if(!canvas) {
            // Without an assigned canvas, a child named Canvas must exist.
            canvas = transform.FindChild("Canvas").gameObject.GetComponent<Canvas>();
        }
        visible = canvas.gameObject.activeSelf;
    }

    private void Update() {
        // The canvas is toggled only when this state changes, not every frame.
        bool doui = !GameSettings.isVRActive();
        bool releaseio = false;
        InteractionManagerBridge h = null;
        RaycastHit t = new RaycastHit();
        impedeIO -= Time.deltaTime;
        if(doui!=visible) {
            visible = doui;
            canvas.gameObject.SetActive(visible);
        }
        if(doui) {
            if(Input.GetMouseButtonDown(0)) {
                EventSystem ev = EventSystem.current;
                // Layer 5 is Unity's default UI layer: a click while a UI element on it is
                // selected skips the world raycast.
                if(ev==null || ev.currentSelectedGameObject==null || ev.currentSelectedGameObject.layer!=5) {
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit[] hits = Physics.RaycastAll(ray);
                    for(int i = 0; i<hits.Length; i++) {
                        InteractionManagerBridge newh = null;
                        // RaycastAll does not sort its hits, so the first hit is only the starting
                        // candidate, even without a bridge; a later bridge hit replaces it when
                        // the candidate has none, when its vruiLayer has priority, or when neither
                        // layer has priority and it is nearer.
                        if(i==0) {
                            t = hits[0];
                            h = t.transform.GetComponent<InteractionManagerBridge>();
                        } else {
                            newh = hits[i].transform.GetComponent<InteractionManagerBridge>();
                            if(newh!=null && h==null) {
                                t = hits[i];
                                h = newh;
                            } else if(newh!=null && h!=null) {
                                if(InteractiveObject.hasPriorityOver(newh.vruiLayer, h.vruiLayer)) {
                                    t = hits[i];
                                    h = newh;
                                } else if(!InteractiveObject.hasPriorityOver(h.vruiLayer, newh.vruiLayer) && t.distance>hits[i].distance) {
                                    t = hits[i];
                                    h = newh;
                                }
                            }
                        }
                    }
                    if(hits.Length>0) {
                        // Clicking something with no ready bridge releases the current object
                        // unless the default one is active; clicking empty space releases nothing.
                        if(h==null || !h.isReady()) {
                            if(!InteractiveObject.isDefaultIOActive()) {
                                releaseio = true;
                            }
                        }
                    }
                } else {
                    impedeIO = IO_IMPEDE_S;
                }
                if(AugmentedPlayerManager.isMCActive()) {
                    // An active MC survives only a click on the bridge that created it.
                    if(!AugmentedPlayerManager.isMCInstanciatedBy(h)) {
                        AugmentedPlayerManager.discardMC();
                    }
                }
                if(h) {
                    h.d3hit();
                }
                if(releaseio) {
                    // Checked again because d3hit may have changed which object is active.
                    if(!InteractiveObject.isDefaultIOActive()) {
                        InteractiveObject.releaseControl(InteractiveObject.getCio());
                    }
                }
            }
            // Labels update only when the controlling object changes and the overlay is visible; a
            // change during VR is picked up on return.
            if(InteractiveObject.getCio()!=_lastio) {
                _lastio = InteractiveObject.getCio();
                if(_lastio.activeEvent==InteractiveObject.EVENT_ACCEPT.ALL || _lastio.activeEvent==InteractiveObject.EVENT_ACCEPT.DIRECT_OFF || _lastio.activeEvent==InteractiveObject.EVENT_ACCEPT.P_LEFT_ONLY) {
                    // A left hint shows for ALL, DIRECT_OFF and P_LEFT_ONLY, falling back to
                    // GameState.retrl("$l") when the object's hint is empty; the right label
                    // mirrors this with S_RIGHT_ONLY and "$r".
                    leftlabel.text = string.IsNullOrEmpty(_lastio.getLeftHint())?GameState.retrl("$l"):_lastio.getLeftHint();
                } else {
                    leftlabel.text = string.Empty;
                }
                if(_lastio.activeEvent==InteractiveObject.EVENT_ACCEPT.ALL || _lastio.activeEvent==InteractiveObject.EVENT_ACCEPT.DIRECT_OFF || _lastio.activeEvent==InteractiveObject.EVENT_ACCEPT.S_RIGHT_ONLY) {
                    rightlabel.text = string.IsNullOrEmpty(_lastio.getRightHint())?GameState.retrl("$r"):_lastio.getRightHint();
                } else {
                    rightlabel.text = string.Empty;
                }
            }
        }
    }

    public void L() {
        Controller.btnL();
        releaseAfterTrigger();
    }

    public void R() {
        Controller.btnR();
        releaseAfterTrigger();
    }
    
    private void releaseAfterTrigger() {
        // While a dialog is open the object keeps control.
        if(DialogControl.hasDialog()) {
            return;
        }
        InteractiveObject io = InteractiveObject.getCio();
        if(InteractiveObject.getDefaultIo()!=io) {
            // The release waits one frame and is skipped if by then another object has taken
            // control, such as one the button handler activated.
            SceneUtils.instance.nextFrame(() => {
                if(io==InteractiveObject.getCio()) {
                    InteractiveObject.releaseControl(io);
                }
            });
        }
    }

    public void OnDrag(BaseEventData e) {
        Vector2 v = (e as PointerEventData).delta;
        // Deltas are scaled by 0.2 with the vertical one negated: 10 pixels right and 5 up give
        // RotateView(-1, 2).
        Controller.RotateView(-v.y*0.2f, v.x*0.2f);
    }
    
    /// <summary>
    /// True during the IO_IMPEDE_S seconds after a left click that found a UI-layer element
    /// selected.
    /// </summary>
    public static bool mustImpedeIO() {
        return impedeIO>0f;
    }
}
