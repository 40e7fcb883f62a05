/*
 * After each frame's updates, nudges every live particle toward the target. It adds force times
 * frame time along the unit direction from the particle's world position to the target.
 */
using UnityEngine;

public class ParticleSeek : MonoBehaviour
{
	public Transform target;
	ParticleSystem ps;
	public float force = 10;

	void Start()
	{
		ps = GetComponent<ParticleSystem>();
	}

	void LateUpdate()
	{
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];
		ps.GetParticles( particles );

		for( int i = 0; i < particles.Length; i++ )
		{
			ParticleSystem.Particle particle = particles[i];
			Vector3 particlePosition;

			// Converts stored positions to world space so they match target.position.
			if( ps.main.simulationSpace == ParticleSystemSimulationSpace.Local )
				particlePosition = transform.TransformPoint( particle.position );

			else if( ps.main.simulationSpace == ParticleSystemSimulationSpace.Custom )
				particlePosition = ps.main.customSimulationSpace.TransformPoint( particle.position );

			else
				particlePosition = particle.position;

			var forceDirection = ( target.position - particlePosition ).normalized;
			var forceToApply = forceDirection * force * Time.deltaTime;

			particle.velocity += forceToApply;
			// Particle is a struct, so the changed copy must be written back.
			particles[i] = particle;
		}

		ps.SetParticles( particles, particles.Length );
	}
}
