using UnityEngine;

/// <summary>
/// Turns this object (the player's avatar) toward its target's yaw with a lag.
/// </summary>
public class AutoDamping : MonoBehaviour {

	private static readonly float DAMPING_TIME = 0.3f;

	private Transform target;
	private float velocity;

	public void setTarget(Transform t) {
		target = t;
	}

	void LateUpdate() {
		if(!target) {
			return;
		}
		Vector3 e = transform.eulerAngles;
		e.y = Mathf.SmoothDamp(e.y, e.y+Mathf.DeltaAngle(e.y, target.eulerAngles.y), ref velocity, DAMPING_TIME);
		transform.eulerAngles = e;
	}
}
