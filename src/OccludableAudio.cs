/*
 * Lowers a sound's volume by how many colliders lie between the listener and the source. It
 * box-casts a 0.2-unit cube from the player toward this object and eases the volume toward the
 * base volume times a factor from the hit count.
 */
using UnityEngine;

public class OccludableAudio : MonoBehaviour {

    static bool TRACE = false;
    static Vector3 hs = Vector3.one/10f;

    public float FadeSpeed = 0.1f;
    public LayerMask Mask; //non-blocking

    AudioSource m_Source;
    Transform listener;
    float basevol;
    float target = 1f;
    int c;
    string ds;

    void Start(){
        m_Source = GetComponent<AudioSource>();
        basevol = m_Source.volume;
        listener = Controller.getPlayerTransform();
    }

    void Update(){

        // Casts up to 100 units on the Mask layers, so only those layers count as blockers.
        RaycastHit[] rays = Physics.BoxCastAll(listener.position, hs, transform.position - listener.position, Quaternion.identity, 100f, Mask.value );

        // The target factor is recomputed only when the hit count changes.
        if(rays.Length!=c){
            ds = string.Empty;
            c = rays.Length;
            if(c>=1){
                // The factor is log10(1/(c+1)) + 1: one blocker gives about 0.70, three give 0.40,
                // and nine give 0.
                target = Mathf.Log10( 1f/(c+1) )+1f;
                if(TRACE){
                    foreach( RaycastHit r in rays ){
                        Debug.DrawLine(transform.position, r.collider.transform.position, Color.white, 20f, false);
                        ds+= r.collider.name+"/";
                    }
                    Debug.Log(name+":"+c+" blockers = x"+target+" ["+ds+"]");
                }
            } else {
                target = 1f;
                if(TRACE)
                    Debug.Log(name+": noblocker");
            }

        }

        // Volume moves at most FadeSpeed per second, so with 0.1 a full drop from 1 to 0 takes ten
        // seconds.
        m_Source.volume = Mathf.MoveTowards(m_Source.volume, basevol*target, Time.deltaTime*FadeSpeed);
    }
	
}
