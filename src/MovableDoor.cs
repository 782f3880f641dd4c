/*
 * Slides a door along local x between its starting position and 1.15 units beyond it, toggled by
 * triggerdoor. A child projector's aspect ratio tracks how far the door is open. The projector
 * turns off once the door is shut, and then the configured logic items run.
 */
using UnityEngine;

public class MovableDoor : MonoBehaviour {

	Vector3 vopen, vclose;

	Vector3 target;
	bool open;

	CardboardAudioSource audiosrc;
	Projector _p;

	public AudioClip opensound, closesound;

	[Range(0.2f, 5f)]
	public float ratio = 1;

	public string onclose;
	LogicItem[] lia;

	public void triggerdoor(){
		open = !open;
		target = open ? vopen : vclose;
		audiosrc.PlayOneShot( open ? opensound : closesound );
		// Tells child components they are ready only while the door is closed. RequireReceiver
		// logs an error if none handles setReady.
		BroadcastMessage( "setReady", !open, SendMessageOptions.RequireReceiver );
	}

	void Awake(){
		vclose = transform.localPosition;
		vopen = vclose + new Vector3(1.15f, 0f , 0f);
		
		target = transform.localPosition;
		audiosrc = GetComponent<CardboardAudioSource>();
		_p = transform.FindChild("door-light").GetComponent<Projector>();

		if( !string.IsNullOrEmpty( onclose ) )
			lia = LogicItem.at(onclose);
	}

	void Update(){

		// Moves at one unit per second toward the target, so a full swing takes about 1.15 s.
		transform.localPosition = Vector3.MoveTowards(transform.localPosition, target, Time.deltaTime);

		Vector3 v = transform.localPosition;
		// Opening width times ratio: for example, half open (0.575) with ratio 2 gives an aspect
		// ratio of 1.15.
		float n = (v.x-vclose.x)*ratio;
		_p.aspectRatio = n;

		if(n>0.00001f){
            _p.enabled = true;
        } else {
        	// Runs the close logic only on the frame the projector goes from enabled to disabled,
        	// so it runs once for each closing.
        	if( _p.enabled && lia != null ){
	            LogicItem.process(lia);
	        }
            _p.enabled = false;
        }

	}

}
