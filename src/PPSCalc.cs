/*
 * Counts physics steps and publishes a steps-per-second string each time at least one second
 * (1/rate) of fixed time has built up. The leftover carries forward.
 */
using UnityEngine;

public class PPSCalc : MonoBehaviour {

    public static string pps = string.Empty;

    float dt;
    int frames;
    float rate = 1f;

    void FixedUpdate(){
        ++frames;
        // Inside FixedUpdate, deltaTime is the fixed step, so with a 0.02 s step the published
        // rate is about 50.
        dt += Time.deltaTime;

        if( dt < 1/rate ) return;

        pps = string.Format( "{0:F0} PPS ", frames/dt );
        frames = 0;
        dt -= 1/rate;
    }

}
