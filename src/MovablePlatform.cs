/*
 * Moves a platform vertically between its start and a point height units above or below it,
 * toggled by trigger. It speeds up leaving either end and slows down arriving, and on arrival it
 * stops one sound and plays the other.
 */
using UnityEngine;

public class MovablePlatform : MonoBehaviour {

	Vector3 vfrom, vto;

	Vector3 target;
	bool moved;

	CardboardAudioSource audiosrc, audiosrc2;

	[Range(-50f, 50f)]
	public float height = 1f;

	[Range(0.1f, 20f)]
	public float speed = 1f;

	[Range(0.01f, 1f)]
	public float minspeed = 0.1f;

	[Range(0.1f, 20f)]
	public float accel = 1f;

	float _currentspeed;
	bool _done = true;

	public void trigger(){
		moved = !moved;
		target = moved ? vto : vfrom;
		audiosrc.Play();
		audiosrc2.Play();
		_done = false;
	}

	void Awake(){
		vfrom = transform.localPosition;
		vto = vfrom + new Vector3(0f, height, 0f);
		
		target = vfrom;
		audiosrc = GetComponent<CardboardAudioSource>();

		audiosrc2 = transform.FindChild("platform").GetComponent<CardboardAudioSource>();
	}

	void Update(){

		// Speed is the distance to the nearer endpoint times accel, clamped to [minspeed, speed].
		// With accel 1 and defaults, at 0.05 from an end this gives 0.1, and 5 away gives 1.
		_currentspeed = Mathf.Clamp( 
			Mathf.Min(
				Vector3.Distance(transform.localPosition, vto), 
				Vector3.Distance(transform.localPosition, vfrom)
				) * accel, 
			minspeed, 
			speed 
			);

		transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, Time.smoothDeltaTime * _currentspeed);

		// _done makes the arrival sounds play once for each trigger.
		if( !_done && transform.localPosition == target ){
			audiosrc2.Play();
			audiosrc.Pause();
			_done = true;
		}

	}
}
