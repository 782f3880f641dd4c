using UnityEngine;

/// <summary>
/// Head angles in degrees: the pose the headset reports (Cardboard) plus the turns of the desktop
/// look (UnityControl's own transform: mouse, keys and RotateView). Controller writes the body and
/// camera-root from these, so they are never read back here. UnityControl must therefore sit on an
/// object of its own, not on the player, the camera-root or the camera.
/// </summary>
public static class AxisManager {

	private static UnityControl _uc;

	private static Vector3 head() {
		return Cardboard.SDK.HeadRotation.eulerAngles;
	}

	private static Vector3 extra() {
		if(!_uc) {
			_uc = UnityEngine.Object.FindObjectOfType<UnityControl>();
		}
		return _uc ? _uc.transform.localEulerAngles : Vector3.zero;
	}

	/// <summary>
	/// Yaw of the headset alone, [0,360).
	/// </summary>
	public static float getHeadAzimuth() {
		return head().y;
	}

	/// <summary>
	/// Yaw added by turning (desktop look, L/R buttons, teleports), [0,360).
	/// </summary>
	public static float getExtraAzimuth() {
		return extra().y;
	}

	/// <summary>
	/// Where the player looks: head plus extra yaw, [0,360).
	/// </summary>
	public static float getAzimuth() {
		return (getHeadAzimuth()+getExtraAzimuth())%360f;
	}

	/// <summary>
	/// Pitch as Unity's euler x, in (-180,180]: positive looks down.
	/// </summary>
	public static float getElevation() {
		return Mathf.DeltaAngle(0f, head().x+extra().x);
	}

	/// <summary>
	/// Roll as Unity's euler z, in (-180,180]: positive is the head rolled to the left.
	/// </summary>
	public static float getTilt() {
		return Mathf.DeltaAngle(0f, head().z+extra().z);
	}
}
