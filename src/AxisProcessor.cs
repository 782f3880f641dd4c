using UnityEngine;

/// <summary>
/// Turns the head angles of AxisManager into gestures, once a frame, for Controller (same object).
/// Roll thresholds are Controller.zsensitivity (in) and Controller.zback (out), scaled by the flick
/// sensitivity; flicks are rolls that come back within [tiltlatencymin, tiltlatency] ms.
/// </summary>
public class AxisProcessor : MonoBehaviour {

	// Looking down more than this (degrees) is off the horizon; looking up is not.
	private static readonly float HORIZON = 40f;
	private static readonly float HORIZON_STRICT = 15f;
	// A stare: the gaze stays within STARE_DEG degrees for STARE_MS ms.
	private static readonly float STARE_DEG = 3f;
	private static readonly long STARE_MS = 150;

	private static bool detectflick = false;
	private static Controller.FLICK_SENS sens = Controller.FLICK_SENS.MED;

	public bool islookinghorizon { get; private set; }
	public bool islookinghorizonstrictly { get; private set; }
	public bool islefttilt { get; private set; }
	public bool isrighttilt { get; private set; }
	public bool isstaring { get; private set; }
	public bool islhead { get; private set; }
	public bool isrhead { get; private set; }

	private int _side;
	private long _rollms;
	private Vector3 _anchor = Vector3.forward;
	private long _stillms;
	private float _e, _t;

	public static void setDetectflick(bool b) {
		detectflick = b;
	}

	/// <summary>
	/// High Z asks for a wider roll (LOW sensitivity: thresholds x1.5).
	/// </summary>
	public static void setHighZ(bool b) {
		sens = b ? Controller.FLICK_SENS.LOW : Controller.FLICK_SENS.MED;
	}

	void Update() {
		long now = UTILS.getMS();
		_e = AxisManager.getElevation();
		_t = AxisManager.getTilt();

		islookinghorizon = _e<HORIZON;
		islookinghorizonstrictly = Mathf.Abs(_e)<HORIZON_STRICT;

		// ROLL: 1 left, -1 right, 0 level; between zback and zsensitivity the side is kept.
		float k = 1f-0.5f*(int)sens;
		int side = _t>Controller.zsensitivity*k ? 1 : _t< -Controller.zsensitivity*k ? -1 : Mathf.Abs(_t)<Controller.zback*k ? 0 : _side;
		islefttilt = isrighttilt = false;
		if(side!=_side) {
			// A roll that comes back level within the latency window is a flick (one frame pulse).
			long held = now-_rollms;
			bool flick = detectflick && side==0 && held>=Controller.tiltlatencymin && held<=Controller.tiltlatency;
			islefttilt = flick && _side==1;
			isrighttilt = flick && _side== -1;
			_side = side;
			_rollms = now;
		}
		// With flicks on, a roll counts as held only once it outlasts a flick.
		bool hold = _side!=0 && (!detectflick || now-_rollms>Controller.tiltlatency);
		islhead = hold && _side==1;
		isrhead = hold && _side== -1;

		// STARE: the gaze direction (roll left out) kept still.
		Vector3 f = Quaternion.Euler(_e, AxisManager.getAzimuth(), 0f)*Vector3.forward;
		if(Vector3.Angle(f, _anchor)>STARE_DEG) {
			_anchor = f;
			_stillms = now;
		}
		isstaring = now-_stillms>=STARE_MS;
	}

	public string getDebug() {
		return string.Format("el {0:0} tilt {1:0} {2}{3}{4}{5}{6}", _e, _t,
			islookinghorizonstrictly ? "H" : islookinghorizon ? "h" : "-",
			isstaring ? "S" : "-",
			islhead ? "L" : isrhead ? "R" : "-",
			islefttilt ? "<" : isrighttilt ? ">" : "-",
			detectflick ? "f" : "");
	}
}
