/*
 * Holds one level's tunable gameplay settings as a JsonUtility-serializable object. LoadData first
 * tries a saved JSON file under the persistent data folder and accepts it only when its version
 * matches optVersion. Failing that, it uses the bundled Resources text asset, and if that is also
 * missing it uses the field initializers. SaveData writes the object back to the same persistent
 * path that LoadData reads first.
 */
using System;
using System.IO;
using UnityEngine;

namespace FreakTruck
{
	[Serializable]
	public class LevelOptions
	{
		/// <summary>
		/// A saved file is accepted only when its version equals this value, so raising it makes
		/// every older saved file fall through to the bundled asset.
		/// </summary>
		internal const int optVersion = 10;
		/// <summary>
		/// A freshly constructed instance has 0 here, so saving it unchanged writes a file that
		/// LoadData will not accept while optVersion is 10.
		/// </summary>
		public int version;
		public int startDifficulty = 40;
		public int increaseDifficultyTime = 30;
		public float startPlayerSpeed = 7.5f;
		public int increasePlayerSpeedTime = 30;
		public float startBotBackwardSpeed = 7.5f;
		public float startBotTowardSpeed = 2f;
		public int carTurnDistance = 5;
		public int carTurnChance = 25;
		public float humanPanicDistance = 7f;
		public float carDamageDistance = 3f;
		public float carExplodeDistance = 0.65f;
		public float changeLaneInterval = 0.2f;
		public int lightCarChance = 100;
		public int heavyCarChance = 10;
		public int bikeCarChance = 30;
		public bool laneDirection1;
		public bool laneDirection2;
		public bool laneDirection3;
		public float laneDirectionRandom;
		public float fixedDeltaTime = 0.02f;
		public float crossroadInterval = 1f;
		
		internal static LevelOptions LoadData(string levelID)
		{
			string text = null;
			try
			{
				// A missing folder or file throws, and the catch below turns that into the
				// bundled-asset fallback instead of an error.
				text = File.ReadAllText(Application.persistentDataPath + "/" + levelID + "/levelData.txt");
				if (!string.IsNullOrEmpty(text))
				{
					LevelOptions levelOptions = JsonUtility.FromJson<LevelOptions>(text);
					if (levelOptions.version == optVersion)
					{
						return JsonUtility.FromJson<LevelOptions>(text);
					}
					// Clearing the text on a version mismatch forces the Resources fallback. The
					// bundled JSON itself is never version-checked.
					text = string.Empty;
				}
			}
			catch (Exception)
			{
				text = string.Empty;
			}
			if (string.IsNullOrEmpty(text))
			{
				TextAsset textAsset = Resources.Load<TextAsset>("FreakTruck/" + levelID + "/levelData");
				if (textAsset != null)
				{
					text = textAsset.text;
				}
				else
				{
					Debug.LogWarning("LEVELDATA is empty!");
				}
			}
			if (!string.IsNullOrEmpty(text))
			{
				return JsonUtility.FromJson<LevelOptions>(text);
			}
			// Reached only when neither source gave any text, so every setting keeps its
			// field-initializer default.
			return new LevelOptions();
		}
		
		internal static void SaveData(LevelOptions data, string levelID, bool likeDefault)
		{
			string text = JsonUtility.ToJson(data);
			string filePath = Application.persistentDataPath + "/" + levelID + "/levelData.txt";
			FileInfo fileInfo = new FileInfo(filePath);
			// Creates the per-level folder if needed, so the first save for a new levelID does not
			// fail.
			fileInfo.Directory.Create();
			File.WriteAllText(fileInfo.FullName, text);
		}
		
		public override string ToString()
		{
			return JsonUtility.ToJson(this);
		}
	}
}
