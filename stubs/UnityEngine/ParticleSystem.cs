// Stand-in for the Unity engine (UnityEngine.ParticleSystem, legacy ParticleEmitter and Particle): components the game
// looks up and switches; particles are kept as data, none is drawn or moved.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component { }

	public struct Particle
	{
		public Vector3 position { get; set; }
		public Vector3 velocity { get; set; }
		public float energy { get; set; }
		public float size { get; set; }
		public Color color { get; set; }
	}

	public class ParticleEmitter : Component
	{
		List<Particle> live = new List<Particle>();

		public bool enabled { get; set; } = true;
		public bool emit { get; set; } = true;
		public Particle[] particles { get => live.ToArray(); set => live = new List<Particle>(value); }

		public void ClearParticles() => live.Clear();
		// one new particle at the emitter's position
		public void Emit() => live.Add(new Particle { position = transform.position, size = 1f, energy = 1f, color = Color.white });
		public void Simulate(float deltaTime) { }
	}
}
