/*
 * Runs the main menu scene. Once the game manager and localized images are ready, it builds the
 * displayed player car, fills the money, spanner and distance counters, wires the menu buttons,
 * and starts a looping engine sound and playlist music. GotoGarage and GotoGame leave the scene:
 * each sets sceneLeaved, disables UI input and ends the music coroutine before changing scene.
 * GotoGame also fills LevelManager with the mission, level number and town level list. The static
 * Current points to the live instance, and a hidden panel offers shortcuts for resources and
 * unlocks.
 */
using FreakTruck.Base;
using System.Collections;
using System.Collections.Generic;
using Alnolix.Unity.Core;
using Alnolix.Unity.Sound;
using FreakTruck.UI;
using FreakTruck.Garage;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using VacuumShaders.CurvedWorld;
using UnityEngine.EventSystems;

namespace FreakTruck
{
	namespace MainScene
	{
		public class MainSceneManager : BaseObject
		{
			/// <summary>
			/// One playlist group: its clips play in order, and volumeOffset is passed as the
			/// volume argument for each of them.
			/// </summary>
			[System.Serializable]
			public class MusicGroup
			{
				public List<AudioClip> musics;
				public float volumeOffset = 1;
			}

			/// <summary>
			/// Set in Awake, so it refers to the most recently awakened instance.
			/// </summary>
			static MainSceneManager current = null;
			public static MainSceneManager Current
			{
				get
				{
					return current;
				}
			}
			public Camera playerCamera;
			public Canvas garageCanvas;
			public CurvedWorld_Controller curvedWorldController;
			public GameObject sceneLocation;
			public RectTransform garageCanvasTransform;
			public EventSystem unityEventSystem;
			public Transform playerCarPoint;
			public FakeShadowedText scoresTextField;
			public FakeShadowedText moneyTextField;
			public FakeShadowedText spannerTextField;
			public BaseGarageButton settingsButton;
			public BaseGarageButton leadersButton;
			public BaseGarageButton achievesButton;
			public BaseGarageButton questionButton;
			public UIWindow selectModeWindow;
			public BaseGarageButton companyButton;
			public BaseGarageButton freeplayButton;
			public BaseGarageButton backSelectModeButton;
			public BaseGarageButton dailyButton;
			public BaseGarageButton eventInfoButton;
			public GameObject newOffersText;
			public CompanyMap companyMap;
			public AudioClip carEngineAudio;
			public AudioClip startButtonSound;
			public AudioClip missionStartSound;
			public MenuHumanStream[] humansStreams;
			/// <summary>
			/// Car instance built by LoadCar under playerCarPoint; replaced and destroyed on the
			/// next LoadCar call.
			/// </summary>
			internal PlayerVehicle player;
			/// <summary>
			/// Set when leaving the scene; it stops the engine sound loop and the final steps of
			/// PrepareScene.
			/// </summary>
			internal bool sceneLeaved = false;
			/// <summary>
			/// When true at scene start, PrepareScene reopens the company map at
			/// LevelManager.levelNum, then clears the flag so later loads start normally.
			/// </summary>
			internal static bool fromLevelComplete = false;
			public List<MusicGroup> sceneMusics = new List<MusicGroup>();
			public RectTransform cheatPanel;
			public BaseGarageButton moneyButton;
			public BaseGarageButton spannersButton;
			public BaseGarageButton nextCarButton;
			public FakeShadowedText nextCarText;
			public BaseGarageButton nextAddonsButton;
			public BaseGarageButton nextLevelStarsButton;
			public FakeShadowedText nextLevelStarsText;
			/// <summary>
			/// Index of the current group in sceneMusics; sceneMusicsNum is the clip index inside
			/// that group.
			/// </summary>
			internal int sceneMusicsTracksNum = 0;
			internal int sceneMusicsNum = 0;
			internal GameSound currentMusic;
			/// <summary>
			/// Handle of the running music coroutine, ended by GotoGarage and GotoGame.
			/// </summary>
			IEnumerator musicAction;
			internal void UpdateQuality()
			{
				QualitySettings.shadowDistance = 6;
			}

			/// <summary>
			/// Enabling activates the location before restarting the streams and unpausing the
			/// player animation. Disabling runs in reverse: it stops the streams, advances the
			/// animator by 50, hides the start smoke and pauses the animation, and only then
			/// deactivates the location.
			/// </summary>
			internal void SetSceneLocationEnable(bool enable)
			{
				if (enable)
				{
					sceneLocation.SetActive(enable);
					foreach (MenuHumanStream stream in humansStreams)
					{
						stream.StartStream();
					}
					player.animController.IsPaused = false;
				}
				else
				{
					foreach (MenuHumanStream stream in humansStreams)
					{
						stream.StopStream();
					}
					player.animController.UpdateAnimator(50);
					player.startSmoke.gameObject.SetActive(false);
					player.animController.IsPaused = true;
					sceneLocation.SetActive(enable);
				}
			}

			protected override void Awake()
			{
				base.Awake();
				current = this;
				// Frees assets that are no longer referenced after the previous scene unloads.
				Resources.UnloadUnusedAssets();
			}

			protected override void Start()
			{
				base.Start();
				BeginAction(PrepareScene());
			}

			IEnumerator PrepareScene()
			{
				// Everything below uses GameManager data, so it must wait until initiation and
				// localized images are done.
				yield return GameManager.Current.WaitInitiation();
				yield return LocalizedImage.WaitLocalizedImages();

				GameManager.Current.CheckEventLocation();
				if (!GameManager.Current.EventLocationEnabled)
				{
					eventInfoButton.gameObject.SetActive(false);
				}

				GameManager.Current.socialWindow.InitSocialWindow();
				newOffersText.SetActive(SocialWindow.HasNewOffers);

				musicAction = BeginAction(StartPlayMusic());
				UpdateMoneyField();
				UpdateSpannersField();
				UpdateScoresField();

				// Runs after the counters are filled and before the buttons are wired, so the car
				// is already shown when the menu becomes usable.
				LoadCar(GameManager.PlayerCarID);

				settingsButton.button.onClick.AddListener(OpenSettings);
				dailyButton.button.onClick.AddListener(GameManager.Current.ShowDailyMissions);
				eventInfoButton.button.onClick.AddListener(OpenEvents);
				backSelectModeButton.button.onClick.AddListener(HideSelectModeWindow);
				// Free play passes no mission and level -1, which makes GotoGame build the town
				// list from unlocked levels.
				freeplayButton.button.onClick.AddListener(() => { GotoGame(null, -1); });
				companyButton.button.onClick.AddListener(() => { companyMap.BeginAction(companyMap.InitMapLevels(-1)); });
				questionButton.button.onClick.AddListener(GameManager.Current.socialWindow.OpenWindow);
				achievesButton.button.onClick.AddListener(()=>{GameManager.Current.BeginAction(GameManager.Current.ShowAchievements());});
				leadersButton.button.onClick.AddListener(()=>{GameManager.Current.BeginAction(GameManager.Current.ShowLeaderboard());});

				foreach (MenuHumanStream stream in humansStreams)
				{
					stream.InitStream();
				}

				if (fromLevelComplete)
				{
					companyMap.BeginAction(companyMap.InitMapLevels(LevelManager.levelNum));
				}
				fromLevelComplete = false;

				// Waits one frame; if a button left the scene meanwhile, the quality change and
				// the engine sound are skipped.
				yield return null;
				if (sceneLeaved)
				{
					yield break;
				}
				UpdateQuality();

				// The arguments mimic a finished sound, so this first call starts the engine loop.
				PlayCarEngineSound(null, true, 0f);
			}

			/// <summary>
			/// Wires the hidden cheat panel buttons, then polls forever for more than two touches
			/// or F10 to toggle the panel.
			/// </summary>
			IEnumerator CheckTripleTouch()
			{
				moneyButton.button.onClick.AddListener(() =>
				{
					GameManager.ChangeMoneyAmount(50000);
					UpdateMoneyField();
				});
				spannersButton.button.onClick.AddListener(() =>
				{
					GameManager.ChangeSpannersAmount(5000);
					UpdateSpannersField();
				});
				Dictionary<string, string> availableCars = new Dictionary<string, string>();
				// Counts the player cars already unlocked; the label shows that count minus one.
				GameManager.GetAvailableCars(out availableCars);
				int carsCount = 0;
				foreach (GameManager.PlayerCarItem item in GameManager.Current.playerCars)
				{
					if (availableCars.ContainsKey(item.carId))
					{
						carsCount++;
					}
				}
				GameManager.SetAvailableCars(availableCars);
				nextCarText.SetText("opened cars (" + (carsCount - 1) + ")");
				// Unlocks the first locked car in playerCars order. carsCount counts cars up to
				// and including the one added. Example: cars A, B, C with A and B unlocked gives
				// 3, shown as 2. If every car is already unlocked, the count is the total number
				// of cars and nothing is added.
				nextCarButton.button.onClick.AddListener(() =>
				{
					availableCars = new Dictionary<string, string>();
					GameManager.GetAvailableCars(out availableCars);
					carsCount = 0;
					foreach (GameManager.PlayerCarItem item in GameManager.Current.playerCars)
					{
						carsCount++;
						if (!availableCars.ContainsKey(item.carId))
						{
							availableCars.Add(item.carId, string.Empty);
							break;
						}
					}
					GameManager.SetAvailableCars(availableCars);
					nextCarText.SetText("opened cars (" + (carsCount - 1) + ")");
				});
				// Adds addon IDs ex1 through ex69 to every unlocked car's addon set.
				nextAddonsButton.button.onClick.AddListener(() =>
				{
					availableCars = new Dictionary<string, string>();
					GameManager.GetAvailableCars(out availableCars);
					foreach (GameManager.PlayerCarItem item in GameManager.Current.playerCars)
					{
						if (availableCars.ContainsKey(item.carId))
						{
							HashSet<string> specials = new HashSet<string>();
							GameManager.GetAvailableAddonsIDs(item.carId, out specials);
							for (int i = 1; i < 70; i++)
							{
								specials.Add("ex" + i);
							}
							GameManager.SetAvailableAddons(item.carId, specials);
						}
					}
				});
				int completeLevels = 0;
				for (int i = 1; i < 60; i++)
				{
					MapLevelStatus levelStatus = GameManager.GetCompanyLevelStatus(i);
					if (levelStatus == MapLevelStatus.Stars3)
					{
						completeLevels++;
					}
				}
				nextLevelStarsText.SetText("complete levels (" + completeLevels + ")");
				// Sets the first level below three stars to three stars and marks the next level
				// as current. The count starts at 1 and grows on each pass, so it ends one above
				// the changed level. Example: levels 1 to 4 at three stars, level 5 lower: level 5
				// is set, level 6 becomes current, and the label shows 6. If all 59 are at three
				// stars, level 60 is marked current.
				nextLevelStarsButton.button.onClick.AddListener(() =>
				{
					completeLevels = 1;
					for (int i = 1; i < 60; i++)
					{
						completeLevels++;
						MapLevelStatus levelStatus = GameManager.GetCompanyLevelStatus(i);
						if (levelStatus < MapLevelStatus.Stars3)
						{
							GameManager.SetCompanyLevelStatus(i, MapLevelStatus.Stars3);
							break;
						}
					}
					GameManager.SetCompanyLevelStatus(completeLevels, MapLevelStatus.Current);
					nextLevelStarsText.SetText("complete levels (" + completeLevels + ")");
				});
				while (true)
				{
					if (Input.touchCount > 2 || Input.GetKeyDown(KeyCode.F10))
					{
						cheatPanel.gameObject.SetActive(!cheatPanel.gameObject.activeSelf);
						yield return 1f;
					}
					yield return null;
				}
			}

			internal void UpdateMoneyField()
			{
				moneyTextField.SetText(GameManager.Current.GetNumberString(GameManager.PlayerMoney, "$"));
			}

			internal void UpdateSpannersField()
			{
				spannerTextField.SetText(GameManager.Current.GetNumberString(GameManager.PlayerSpanners, string.Empty));
			}

			/// <summary>
			/// Below 100000 the score is divided by 1000 and shown with two decimals, e.g. 12340
			/// becomes "12.34 km". At 100000 and above, integer division drops the fraction, e.g.
			/// 123456 passes 123 to GetDetailNumberString.
			/// </summary>
			internal void UpdateScoresField()
			{
				ulong scores = GameManager.PlayerScores;
				if (scores < 100000)
				{
					scoresTextField.SetText(((float)scores / 1000).ToString("f2") + " km");
				}
				else
				{
					scoresTextField.SetText(GameManager.Current.GetDetailNumberString(scores / 1000, string.Empty) + " km");
				}
			}

			/// <summary>
			/// Loops the engine sound: each new sound subscribes this method to its destroy event,
			/// and a sound that ends naturally starts the next one. Calls with atEndOfSound false,
			/// or after sceneLeaved is set, end the loop.
			/// </summary>
			void PlayCarEngineSound(GameSound gameSound, bool atEndOfSound, float timeOffset)
			{
				if (sceneLeaved)
				{
					return;
				}
				if (!atEndOfSound)
				{
					return;
				}
				GameSound sound = GameManager.Current.PlaySoundEffect(playerCarPoint.gameObject, carEngineAudio);
				sound.onSoundDestroy += new GameSound.DestroySound(PlayCarEngineSound);
			}

			public void GotoGarage()
			{
				GameManager.Current.PlayUISoundEffect(GameManager.Current.buttonClick);
				sceneLeaved = true;
				// Disabling the event system blocks further UI clicks while the scene changes.
				unityEventSystem.enabled = false;
				if (musicAction != null)
				{
					EndAction(musicAction);
					musicAction = null;
				}
				GameManager.ChangeScene("Garage");
			}

			public void ShowSelectModeWindow()
			{
				GameManager.Current.PlayUISoundEffect(startButtonSound);
				selectModeWindow.OpenWindow();
			}

			public void HideSelectModeWindow()
			{
				selectModeWindow.CloseWindow();
			}

			public void GotoGame(BaseMission campaignMission, int levelNum)
			{
				sceneLeaved = true;
				unityEventSystem.enabled = false;
				if (musicAction != null)
				{
					EndAction(musicAction);
					musicAction = null;
				}
				LevelManager.campaignMission = campaignMission;
				LevelManager.levelNum = levelNum;
				// Campaign levels map to one town by range: 1–10 TownLevel1, 11–20 TownLevel2,
				// 21–30 TownLevel3, 31–40 TownLevel1, 41–50 TownLevel3, 51 and above TownLevel2.
				if (campaignMission != null)
				{
					LevelManager.levelIds = new List<string>();
					if (levelNum < 11)
					{
						LevelManager.levelIds.Add("TownLevel1");
					}
					else if (levelNum < 21)
					{
						LevelManager.levelIds.Add("TownLevel2");
					}
					else if (levelNum < 31)
					{
						LevelManager.levelIds.Add("TownLevel3");
					}
					else if (levelNum < 41)
					{
						LevelManager.levelIds.Add("TownLevel1");
					}
					else if (levelNum < 51)
					{
						LevelManager.levelIds.Add("TownLevel3");
					}
					else
					{
						LevelManager.levelIds.Add("TownLevel2");
					}
				}
				else
				{
					// Free play always includes TownLevel1 and adds one town for each of levels
					// 11, 21, 31, 41 and 51 whose status is above zero, so a town can be listed
					// more than once. Example: with only 11 and 21 reached, the list is
					// TownLevel1, TownLevel2, TownLevel3.
					LevelManager.levelIds = new List<string>() { "TownLevel1" };
					if (GameManager.GetCompanyLevelStatus(11) > 0)
					{
						LevelManager.levelIds.Add("TownLevel2");
					}
					if (GameManager.GetCompanyLevelStatus(21) > 0)
					{
						LevelManager.levelIds.Add("TownLevel3");
					}
					if (GameManager.GetCompanyLevelStatus(31) > 0)
					{
						LevelManager.levelIds.Add("TownLevel1");
					}
					if (GameManager.GetCompanyLevelStatus(41) > 0)
					{
						LevelManager.levelIds.Add("TownLevel3");
					}
					if (GameManager.GetCompanyLevelStatus(51) > 0)
					{
						LevelManager.levelIds.Add("TownLevel2");
					}
				}
				GameManager.Current.PlayUISoundEffect(missionStartSound);
				GameManager.ChangeScene("Game");
			}

			public void OpenSettings()
			{
				GameManager.Current.settingsCanvas.OpenWindow();
			}

			public void OpenEvents()
			{
				GameManager.Current.eventWindow.OpenWindow();
			}

			public void Link()
			{
				GameManager.Current.PlayUISoundEffect(GameManager.Current.buttonClick);
			}
			
			void LoadCar(string carID)
			{
				if (player != null)
				{
					Destroy(player.gameObject);
				}

				bool defBase;
				// LoadPlayerCar may change carID through ref, so all later lookups use the ID it
				// returns.
				PlayerVehicle playerPrefab = GameManager.LoadPlayerCar(ref carID);
				GameManager.GetPlayerCarData(carID, out defBase, out string defSkinID);
				Dictionary<BaseAddon.AddonPositions, BaseAddon> addons;
				GameManager.GetSelectedAddons(carID, out addons);
				BaseSkin skin = GameManager.LoadPlayerSkin(carID, defSkinID);

				player = Instantiate(playerPrefab, playerCarPoint);
				player.name = playerPrefab.name;
				player.SelfTransform.eulerAngles = new Vector3(0, 90, 0);
				player.SetSkin(skin);

				// Each saved addon replaces whatever the prefab had at that position.
				foreach (KeyValuePair<BaseAddon.AddonPositions, BaseAddon> addon in addons)
				{
					player.DeleteAddon(addon.Key);
					player.SetAddon(addon.Key, addon.Value);
				}
				// Falls back to the car's default wheels, loaded from its addons resource folder,
				// when no wheels addon was applied.
				if (player.wheelsAddon == null && !string.IsNullOrEmpty(player.defWheelAddonID))
				{
					player.SetAddon(BaseAddon.AddonPositions.FrontRight, Resources.Load<BaseAddon>("FreakTruck/PlayerCars/" + carID + "/addons/" + player.defWheelAddonID));
				}
				// Places the car exactly at playerCarPoint with no local rotation.
				player.SelfTransform.localEulerAngles = Vector3.zero;
				player.SelfTransform.localPosition = Vector3.zero;
				player.simpleSmoke.gameObject.SetActive(false);
				ParticleSystem.VelocityOverLifetimeModule velocity = player.startSmoke.velocityOverLifetime;
				velocity.enabled = false;
				player.StartMenuFirstAnim();
			}

			internal IEnumerator StartPlayMusic()
			{
				// If no music is playing yet, waits ten frames before fading in the first clip.
				if (!GameManager.Current.MusicPlaying)
				{
					int i = 0;
					while (i < 10)
					{
						yield return null;
						i++;
					}
				}
				currentMusic = GameManager.Current.PlayMusicWithFade(sceneMusics[sceneMusicsTracksNum].musics[sceneMusicsNum], sceneMusics[sceneMusicsTracksNum].volumeOffset);
				currentMusic.onSoundComplete = new GameSound.CompleteSound(OnMusicComplete);
			}

			/// <summary>
			/// Advances to the next clip, wrapping to the first clip of the next group and from the
			/// last group back to the first. Example: groups of 2 and 3 clips, with clip 1 of group
			/// 0 finished: the indices become clip 0 of group 1, and ChangeMusicTracks starts
			/// because the group changed. With a single group no group change happens.
			/// </summary>
			void OnMusicComplete(GameSound gameSound, float timeOffset)
			{
				sceneMusicsNum++;
				if (sceneMusicsNum == sceneMusics[sceneMusicsTracksNum].musics.Count)
				{
					sceneMusicsNum = 0;
					int num = sceneMusicsTracksNum;
					sceneMusicsTracksNum++;
					if (sceneMusicsTracksNum == sceneMusics.Count)
					{
						sceneMusicsTracksNum = 0;
					}
					if (num != sceneMusicsTracksNum)
					{
						musicAction = BeginAction(ChangeMusicTracks());
					}
				}
				// The next clip plays at timeOffset only if the finished sound is still the game's
				// current music.
				if (GameManager.Current.IsThisCurrentMusic(currentMusic))
				{
					currentMusic = GameManager.Current.PlayMusic(sceneMusics[sceneMusicsTracksNum].musics[sceneMusicsNum], sceneMusics[sceneMusicsTracksNum].volumeOffset, timeOffset);
					currentMusic.onSoundComplete = new GameSound.CompleteSound(OnMusicComplete);
				}
			}

			/// <summary>
			/// Stops the music before fading in the current clip, but only if currentMusic is still
			/// the current music after the yield.
			/// </summary>
			IEnumerator ChangeMusicTracks()
			{
				GameManager.Current.StopMusic();
				yield return 1f;
				if (GameManager.Current.IsThisCurrentMusic(currentMusic))
				{
					currentMusic = GameManager.Current.PlayMusicWithFade(sceneMusics[sceneMusicsTracksNum].musics[sceneMusicsNum], sceneMusics[sceneMusicsTracksNum].volumeOffset);
					currentMusic.onSoundComplete = new GameSound.CompleteSound(OnMusicComplete);
				}
			}
		}
	}
}
