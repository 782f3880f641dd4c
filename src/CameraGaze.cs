using UnityEngine;

public class CameraGaze : MonoBehaviour {
	private static CameraGaze _this = null;
	
	/// <summary>
	/// Requests a head update on every read so the ray follows current head pose.
	/// </summary>
	public Ray Gaze
	{
		get
		{
			// If your project uses the raycast for head tracking, comment out this line.
			CardboardControl.RequestHeadUpdate();
			return new Ray(transform.position, transform.forward);
		}
	}

	/// <summary>
	/// A duplicate logs an error but still replaces the instance, so the last one awoken wins.
	/// </summary>
	private void Awake () {
        if (_this != null)
        {
            Debug.LogError(this + " should be a singleton!");
        }
        _this = this;
	}


	public static CameraGaze instance () {
		return _this;
	}
}
