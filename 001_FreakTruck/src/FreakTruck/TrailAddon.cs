/*
 * Groups a trail effect's particle systems and trail renderers, so callers can give the particles
 * a custom simulation space or switch the whole set off.
 */
using UnityEngine;

using Alnolix.Unity.Core;

namespace FreakTruck
{
	public class TrailAddon : BaseObject
	{
		public ParticleSystem[] particles;
		public TrailRenderer[] trails;

		public void SetSimulationSpace(Transform space)
		{
			// A null array is skipped, and only the particles take the simulation space; the
			// trails are left unchanged.
			if (particles != null)
			{
				for (int i = 0; i < particles.Length; i++)
				{
					ParticleSystem.MainModule main = particles[i].main;
					main.simulationSpace = ParticleSystemSimulationSpace.Custom;
					main.customSimulationSpace = space;
				}
			}
		}

		public void DisableAddon()
		{
			if (particles != null)
			{
				for (int i = 0; i < particles.Length; i++)
				{
					particles[i].gameObject.SetActive(false);
				}
			}

			if (trails != null)
			{
				for (int i = 0; i < trails.Length; i++)
				{
					trails[i].gameObject.SetActive(false);
				}
			}
		}
	}
}
