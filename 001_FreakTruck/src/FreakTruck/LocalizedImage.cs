/*
 * Fetches a locale-specific texture for a UI Image when the component wakes, and shows it as a
 * centered sprite. The image is hidden while the download runs. A shared static set records which
 * components are still loading, so other code can yield on WaitLocalizedImages until the set
 * empties.
 */
using Alnolix.Unity.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck
{
	public class LocalizedImage : BaseObject
	{
		internal static IEnumerator WaitLocalizedImages()
		{
			// Only components whose Awake has already run are in the set, so images created later
			// are not waited for.
			while (loadingImages.Count > 0)
			{
				yield return null;
			}
		}
		
		protected override void Awake()
		{
			base.Awake();
			BeginAction(LoadTexture());
		}
		
		private IEnumerator LoadTexture()
		{
			image.enabled = false;
			loadingImages.Add(this);
			WWWLoader.CompleteCallback completeCallback = delegate(bool success, WWW www)
			{
				if (!string.IsNullOrEmpty(www.error))
				{
					Debug.LogError("Download: " + www.url);
				}
				else
				{
					try
					{
						Texture2D textureNonReadable = www.textureNonReadable;
						// Uses the whole texture, a centered pivot and 100 pixels per unit.
						image.sprite = Sprite.Create(textureNonReadable, new Rect(0f, 0f, textureNonReadable.width, textureNonReadable.height), new Vector2(0.5f, 0.5f), 100f);
						return;
					}
					catch
					{
						Debug.LogError("Parse: " + www.url);
						return;
					}
					
				}
			};
			WWWLoader.BlockOnTheNextLoad();
			// The URL is ContentPath + "Locale/" + Locale + "/" + textureName.
			yield return WWWLoader.Create(GameManager.ContentPath + "Locale/" + GameManager.Locale + "/" + textureName, completeCallback, 3u);
			// Runs after both success and failure, so a failed download still unhides the image
			// with whatever sprite it already had.
			loadingImages.Remove(this);
			image.enabled = true;
		}
		
		public Image image;
		public string textureName;
		private static HashSet<LocalizedImage> loadingImages = new HashSet<LocalizedImage>();
		
		private bool initiated;
	}
}
