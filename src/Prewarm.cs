/*
 * Advances the attached legacy particle emitter by five seconds on Awake, so it starts already
 * populated.
 */
using UnityEngine;

public class Prewarm : MonoBehaviour {

	void Awake () {
		ParticleEmitter component = (ParticleEmitter) GetComponent ("ParticleEmitter");
		component.Simulate(5);
	}
	

}
