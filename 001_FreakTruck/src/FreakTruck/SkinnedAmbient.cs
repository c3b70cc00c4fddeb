/*
 * Base for pooled scenery that tracks whether it is in play and picks its look each time it is
 * reused. The IAmbient and IReusable members forward to internal virtual members, which subclasses
 * override and call back into. ReuseAmbient gives the renderer a material shared through
 * LevelManager.Current.cachedMaterials, one per texture, built from defMaterial.
 */
using FreakTruck.Base;
using System.Collections.Generic;
using Alnolix.Unity.Core;
using UnityEngine;

namespace FreakTruck
{
	public class SkinnedAmbient : BaseObject, IAmbient, IReusable
	{
		[System.Serializable]
		public class ColorScheme
		{
			public Texture2D texture;
			public ColorSchemeType colorScheme;
		}
		public Renderer selfRenderer;
		public ColorScheme[] coloredTextures;
		[SerializeField]
		protected float startBound, endBound;
		protected int spawnCount;
		protected bool isActive;
		#region IAmbient implementation

		float IAmbient.StartBound {
			get {
				return StartBound;
			}
		}

		float IAmbient.EndBound {
			get {
				return EndBound;
			}
		}

		public float StartBound {
			get {
				return startBound;
			}
		}

		public float EndBound {
			get {
				return endBound;
			}
		}
		#endregion

		#region IReusable implementation

		bool IReusable.IsActive {
			get {
				return IsActive;
			}
		}

		int IReusable.SpawnCount {
			get {
				return SpawnCount;
			}
		}

		void IReusable.Reset ()
		{
			ResetAmbient ();
		}

		void IReusable.Reuse ()
		{
			ReuseAmbient ();
		}
		#endregion

		internal virtual bool IsActive {
			get {
				return isActive;
			}
		}

		internal virtual int SpawnCount {
			get {
				return spawnCount;
			}
		}

		internal virtual void ResetAmbient ()
		{
			isActive = false;
			// Counts completed reset cycles.
			spawnCount++;
		}

		internal virtual void ReuseAmbient ()
		{
			isActive = true;
			if (coloredTextures != null && coloredTextures.Length > 0) {
				// Picks a texture matching the current color scheme; objects that end up with the
				// same texture share one material.
				Texture2D texture = ChanceOfTexture (LevelManager.Current.currentColorScheme, coloredTextures);
				Material material;
				if (!LevelManager.Current.cachedMaterials.TryGetValue (texture, out material)) {
					material = new Material (LevelManager.Current.defMaterial);
					material.mainTexture = texture;
					LevelManager.Current.cachedMaterials.Add (texture, material);
				}
				selfRenderer.material = material;
			} else {
				// Without scheme textures, the renderer keeps its current texture and moves onto
				// the shared material for that texture.
				Texture2D texture = selfRenderer.material.mainTexture as Texture2D;
				Material material;
				if (!LevelManager.Current.cachedMaterials.TryGetValue (texture, out material)) {
					material = new Material (LevelManager.Current.defMaterial);
					material.mainTexture = texture;
					LevelManager.Current.cachedMaterials.Add (texture, material);
				}
				selfRenderer.material = material;
			}
		}

		/// <summary>
		/// Keeps every entry whose flags share a bit with colorScheme and picks one uniformly; at
		/// least one must match, since an empty list leaves nothing to index.
		/// </summary>
		internal static Texture2D ChanceOfTexture (ColorSchemeType colorScheme, IList<ColorScheme> args)
		{
			List<Texture2D> textures = new List<Texture2D> (4);
			foreach (var item in args) {
				if ((colorScheme & item.colorScheme) != 0)
					textures.Add (item.texture);
			}
			return (textures [UnityEngine.Random.Range (0, textures.Count)]);
		}
	}
}
