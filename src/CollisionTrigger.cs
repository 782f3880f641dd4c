/*
 * Runs logic scripts when another collider enters or leaves this object's trigger volume,
 * including exit scripts that depend on the direction of the exit. Awake turns the key of each
 * enabled event into a cached LogicItem array; an empty key gets a default built from the object's
 * name. The trigger callbacks only process those cached arrays. Reset fills the same defaults in
 * the editor for all four keys, whatever the detect flags say. Front and back are judged along
 * this object's local z axis.
 */
using UnityEngine;


/// <summary>
/// Colliding trigger. Execute an action when an object collide
/// 
/// The trigger needs a collider to work
/// 
/// </summary>
[RequireComponent(typeof(Collider))]
public class CollisionTrigger : MonoBehaviour
{
    [Header("Trigger - Events")]
    public bool detectEntrance;
    public string oncollide;
    public bool detectExit;
    public string onexit;
    public bool detectForward;
    public string onexitForward;
    public bool detectBack;
    public string onexitBack;

    private LogicItem[] c;
    private LogicItem[] fwd;
    private LogicItem[] back;
    private LogicItem[] e;

    void Awake()
    {
        if (detectEntrance)
        {
            // The default key follows the pattern "%" + name + ":onenter", so an object named Door
            // gets "%Door:onenter".
            if (string.IsNullOrEmpty(oncollide))
                oncollide = "%" + name + ":onenter";
            c = LogicItem.at(oncollide);
        }
        if (detectExit)
        {
            if (string.IsNullOrEmpty(onexit))
            
                onexit = "%" + name + ":onexit";
            e = LogicItem.at(onexit);
         }
        if (detectForward)
        {
            if (string.IsNullOrEmpty(onexitForward))
                onexitForward = "%" + name + ":onexitforward";
            fwd = LogicItem.at(onexitForward);
        }
        if (detectBack)
        {
            if (string.IsNullOrEmpty(onexitBack))
                onexitBack = "%" + name + ":onexitback";
            back = LogicItem.at(onexitBack);
        }
    }
    
    void OnTriggerEnter(Collider other)
    {
        if (c != null)
            LogicItem.process(c);
    }

    void OnTriggerExit(Collider other)
    {
        // The other collider's centre, expressed in this object's local space, so its z tells
        // which side of the trigger it left from.
        Vector3 inv = this.transform.InverseTransformPoint(other.transform.position);
        // The plain exit script runs before either directional one.
        if (e != null)
            LogicItem.process(e);

        // The threshold is half of the other collider's world-space half-extent along z. With
        // extents.z = 1, front needs inv.z >= 0.5 and back needs inv.z <= -0.5, and an exit in
        // between fires neither.
        bool front = inv.z >= other.bounds.extents.z / 2f;
        bool back = inv.z <= -other.bounds.extents.z / 2f;
        // Forward wins over back, so at most one directional script runs per exit.
        if (detectForward && front && fwd != null)
            LogicItem.process(fwd);
        else if (detectBack && back && this.back != null)
            LogicItem.process(this.back);
    }

    void Reset()
    {
        if (string.IsNullOrEmpty(oncollide))
            oncollide = "%" + name + ":onenter";

        if (string.IsNullOrEmpty(onexitForward))
            onexitForward = "%" + name + ":onexitforward";

        if (string.IsNullOrEmpty(onexitBack))
            onexitBack = "%" + name + ":onexitback";

        if (string.IsNullOrEmpty(onexit))
            onexit = "%" + name + ":onexit";
    }

}
