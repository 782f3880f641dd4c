using UnityEngine;

/// <summary>
/// The fast-access bar (IOFAB* buttons): while the logic allows it (`fab true`), it shows when the
/// player looks up past ON_ELEVATION and hides when the head comes back under OFF_ELEVATION. A
/// button that switches it off keeps it off until the head has come back.
/// </summary>
public static class FastAccessBarControl {

	// Elevation is Unity's pitch: negative looks up.
	private static readonly float ON_ELEVATION = -30f;
	private static readonly float OFF_ELEVATION = -15f;

	private static bool ready = false;
	private static bool on = false;
	private static bool switchedoff = false;
	private static int frame = -1;

	public static bool isOn() {
		// Evaluated once a frame, so every button sees the same state.
		if(frame!=Time.frameCount) {
			frame = Time.frameCount;
			float e = AxisManager.getElevation();
			if(e>OFF_ELEVATION) {
				on = false;
				switchedoff = false;
			} else if(e<ON_ELEVATION && ready && !switchedoff) {
				on = true;
			}
		}
		return on && ready;
	}

	public static void SwitchOFF() {
		on = false;
		switchedoff = true;
	}

	public static void setReady(bool b) {
		Debug.LogFormat("[ENGINE] Fast access bar ready={0}", b);
		ready = b;
	}
}
