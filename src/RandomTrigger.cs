/*
 * Rolls once per second of UTILS.getMS time, checked from FixedUpdate, and fires an Animator
 * trigger when the roll beats chance. With chance 0.5, that is about one trigger every two
 * seconds.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class RandomTrigger : MonoBehaviour {

	Animator _animator;

	[Range(0, 1)]
	public float chance = 0.5f;

	public string triggername;

	long ms;

	void Awake(){
		_animator = GetComponent<Animator>();
	}

	void FixedUpdate(){
		// Fewer than 1000 ms since the last roll means no roll this step.
		if( UTILS.getMS() - ms < 1000L)
			return;
		ms = UTILS.getMS();
		if(Random.Range(0f, 1f) < chance){
			_animator.SetTrigger(triggername);
		}

	}
}
