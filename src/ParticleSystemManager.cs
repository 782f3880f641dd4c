/*
 * Gives a particle system a fixed random seed, then clears it, advances it warm seconds and plays
 * it. When both seed and warm are 0, a random warm time is chosen.
 */
using UnityEngine;

public class ParticleSystemManager : MonoBehaviour {

	public uint seed;
	public int warm;

	ParticleSystem _system;

	void Awake(){
		_system = GetComponent<ParticleSystem>();
		_system.randomSeed = seed;
		if( seed==0 && warm==0 ){
			// Picks 1024 to 65535 seconds of simulation, so an unseeded system starts well into
			// its cycle.
			warm = Random.Range(1 << 10, 1 << 16);
		}
	}

	void Start(){
		_system.Clear();
		if(warm!=0)
			_system.Simulate(warm);
		_system.Play();
	}
}
