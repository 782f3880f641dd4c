/*
 * Drives a button's look and sound: a child Projector and the second material of the "button"
 * child's renderer show a base, grant or deny colour, and a one-shot clip plays. grant and deny
 * latch the result so off is ignored until forceoff clears the latch; softdeny shows deny without
 * latching.
 */
using UnityEngine;

public class ButtonManager : MonoBehaviour {
	public Material grantmat;
	public Material denymat;
	
	public AudioClip sound;
	public AudioClip grantsound;
	public AudioClip denysound;

	private Material _base;
	private Material _button;
	private Projector _p;
	private CardboardAudioSource audiosrc;

	private bool latched = false;
	
	private static Color coff = new Color (0.3f, 0.3f, 0.3f);

	private void Awake () {
		audiosrc = GetComponent<CardboardAudioSource> ();
		_p = GetComponentInChildren <Projector> ();
		_button = transform.FindChild ("button").GetComponent <Renderer> ().materials [1];
		_base = _p.material;
		_p.enabled = false;
		_button.color = coff;
	}

	public void wakeup () {
		_p.enabled = true;
		_button.color = _p.material.color;
		audiosrc.PlayOneShot (sound);
	}

	public void off () {
		if (latched)
			return;

		_p.material = _base;
		_button.color = coff;
		_p.enabled = false;
		latched = false;
	}

	public void forceoff () {
		latched = false;
		off ();
	}

	public void grant () {
		trigger (true);
		latched = true;
	}

	public void deny () {
		trigger (false);
		latched = true;
	}

	public void softdeny () {
		trigger (false);
	}
	
	private void trigger (bool granted) {
		_p.material = granted ? grantmat : denymat; 
		_button.color = _p.material.color;
		_p.enabled = true;
		
		// While latched, later triggers still change the colour but play no sound; grant and deny
		// set the latch only after calling trigger, so their own sound still plays.
		if (!latched)
			audiosrc.PlayOneShot (granted ? grantsound : denysound);
	
	}
}
