/*
 * Counts rendered frames and publishes an FPS string once at least one second (1/rate) has
 * gathered. Any leftover time carries into the next window.
 */
using UnityEngine;

public class FPSCalc : MonoBehaviour {

	public static string fps = string.Empty;

    float dt;
	int frames;
	float rate = 1f;

	void LateUpdate(){
		++frames;
		dt += Time.deltaTime;

		// For example, 61 frames over 1.016 s give 61/1.016 ≈ 60, published as "60 FPS ", and
		// 0.016 s carries over.
		if( dt < 1/rate ) return;

		fps = string.Format( "{0:F0} FPS ", frames/dt );
		frames = 0;
		dt -= 1/rate;
	}

}
