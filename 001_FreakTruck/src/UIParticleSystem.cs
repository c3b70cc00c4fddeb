using UnityEngine;

/// <summary>
/// Particle effect shown inside a UI canvas. The game only switches its object on and off; each
/// time it is switched on, the ParticleSystem on the same object is played.
/// </summary>
public class UIParticleSystem : MonoBehaviour
{
	void OnEnable()
	{
		ParticleSystem particles = GetComponent<ParticleSystem>();
		if (particles != null)
		{
			particles.Play();
		}
	}
}
