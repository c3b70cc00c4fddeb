/*
 * Campaign map point for one level. InitMapLevel looks up the level's mission and runs a
 * level-specific check that decides whether the level is blocked and which window to offer. It
 * then switches on the matching state and star objects. A click runs ShowLevelInfo, which loads
 * the mission's localized texts, fills the mission and opens a text or image info window. Static
 * helpers compute star rewards and find sketch resources.
 */
using System;
using System.Collections.Generic;
using FreakTruck.Base;
using FreakTruck.UI;
using Alnolix.Unity.Core;
using Alnolix.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck.MainScene
{
	public class MapLevelPoint : BaseObject
	{
		public AnimationController selfAnim;
		public string openAnim;
		public UIParticleSystem openParticles;
		public Button selfButton;

		public GameObject disableState;
		public GameObject currentState;
		public GameObject enableState;

		public GameObject star1On;
		public GameObject star1Off;
		public string star1AnimName;
		public UIParticleSystem star1Particles;

		public GameObject star2On;
		public GameObject star2Off;
		public string star2AnimName;
		public UIParticleSystem star2Particles;

		public GameObject star3On;
		public GameObject star3Off;
		public string star3AnimName;
		public UIParticleSystem star3Particles;
		public FakeShadowedText numberField;

		internal MapLevelStatus status;
		internal int levelNum;
		/// <summary>
		/// Starts blocked; InitMapLevel clears it when the level's requirement is met or the level
		/// has no special check.
		/// </summary>
		internal bool blocked = true;
		internal BaseMission mission;
		/// <summary>
		/// Window to open when a blocked level is chosen; it is set either per level or by
		/// SetNeedItem.
		/// </summary>
		internal Action blockedAction;

		/// <summary>
		/// Returns one campaign bonus kit for each enum step that newStatus lies above lastStatus;
		/// a new status at or below the old one yields an empty list.
		/// </summary>
		internal static List<BaseBonusKit> GetLevelReward(MapLevelStatus lastStatus, MapLevelStatus newStatus, BaseMission mission)
		{
			var rewardSet = new List<BaseBonusKit>();
			// Statuses below Stars0 count as Stars0, so first completing a level from Current pays
			// out only for the stars earned.
			if (lastStatus < MapLevelStatus.Stars0)
				lastStatus = MapLevelStatus.Stars0;
			// Example, if the star values are consecutive: from Stars1 to Stars3 numDif is 2, so
			// GetCampaignBonusKit is called twice. mission must be non-null whenever numDif is
			// positive.
			var numDif = (int)newStatus - (int)lastStatus;
			while (numDif > 0)
			{
				rewardSet.Add(mission.GetCampaignBonusKit());

				--numDif;
			}
			return rewardSet;
		}

		protected override void Awake()
		{
			base.Awake();
			selfButton.onClick.AddListener(OnPointClick);
		}

		/// <summary>
		/// Loads the localized text file for a level into the text group "cMission" plus the level
		/// number, then passes the group name to onLoad.
		/// </summary>
		internal static System.Collections.IEnumerator LoadMissionInfo(int levelNum, Action<string> onLoad)
		{
			var textGroup = "cMission" + levelNum;
			bool infoLoaded = true;
			yield return GameManager.LoadTextCollection(textGroup, GameManager.ContentPath + "Locale/" + GameManager.Locale + "/campaign/mission" + levelNum + ".txt",
				delegate(WWW www)
				{
					// A download or parse failure clears infoLoaded and logs the URL, so onLoad is
					// skipped.
					infoLoaded = false;
					Debug.LogError("Download: " + www.url);
				}, delegate(WWW www)
				{
					infoLoaded = false;
					Debug.LogError("Parse: " + www.url);
				});
			if (!infoLoaded)
				yield break;
			onLoad(textGroup);

			// The group is removed right after onLoad, so callers must read every variable they
			// need inside onLoad.
			Variables.RemoveTextVars(textGroup);
		}

		public void InitMapLevel(MapLevelStatus status, int levelNum)
		{
			this.status = status;
			// Reads the mission before the null check, so levels with no mission still get a
			// number label.
			mission = CompanyMap.Current.missions.GetMission(levelNum);
			this.levelNum = levelNum;
			// This changes the local status used for the visuals below, so a level without a
			// mission is drawn disabled and is never marked complete.
			if (mission == null)
				status = MapLevelStatus.Disable;
			numberField.SetText(levelNum.ToString());
			BaseAddon addon = null;
			GameManager.PlayerCarItem needCar = null;
			// Levels without a case are never blocked. Each listed level sets its own requirement,
			// and most of them open needAnyWindow with the mission's blockedInfo and a
			// go-to-garage button.
			switch (levelNum)
			{
				case 7:
					blockedAction = delegate
					{
						CompanyMap.Current.needAnyWindow.InitWindow(mission.blockedInfo, Variables.GetTextVar("main", "go2garage"), null, GoToGarage);
					};
					// Level 7 unlocks as soon as any BonusType has a power-up level above zero.
					foreach (BonusType type in Enum.GetValues(typeof(BonusType)))
					{
						var lvl = GameManager.GetPowerUpLevel(type.ToString());
						if (lvl > 0)
						{
							blocked = false;
							break;
						}
					}
					break;
				case 10:
				case 11:
					// Levels 10 and 11 need the addon "ex14" of the first player car on the front
					// bumper, while that car is selected; only the names are compared.
					addon = GameManager.LoadAddon(GameManager.Current.playerCars[0].carId, "ex14");
					if (CompanyMap.Current.playerCarIndex == 0 && CompanyMap.Current.playerAddons.ContainsKey(BaseAddon.AddonPositions.FrontBumper))
					{
						var addonMatch = CompanyMap.Current.playerAddons[BaseAddon.AddonPositions.FrontBumper];
						if (addonMatch != null && addonMatch.name == addon.name)
							blocked = false;
					}
					break;
				case 12:
					blockedAction = delegate
					{
						CompanyMap.Current.needAnyWindow.InitWindow(mission.blockedInfo, Variables.GetTextVar("main", "go2garage"), null, GoToGarage);
					};
					// Levels 12 and 57 unlock only when no addons are equipped.
					if (CompanyMap.Current.playerAddons.Count == 0)
						blocked = false;
					break;
				case 13:
					// Level 13 needs the second player car to be selected.
					needCar = GameManager.Current.playerCars[1];
					if (CompanyMap.Current.playerCarIndex == 1)
						blocked = false;
					break;
				case 23:
					blockedAction = delegate
					{
						CompanyMap.Current.needAnyWindow.InitWindow(mission.blockedInfo, Variables.GetTextVar("main", "go2garage"), null, GoToGarage);
					};
					if (CompanyMap.Current.playerAddons.ContainsKey(BaseAddon.AddonPositions.FrontBumper))
					{
						var addonMatch = CompanyMap.Current.playerAddons[BaseAddon.AddonPositions.FrontBumper];
						if (addonMatch != null)
						{
							// Level 23 needs a front-bumper addon with an open Shot skill; levels
							// 35, 37 and 50 use the same check for Bomb, Expander and Killer.
							foreach (var skill in addonMatch.addedSkills)
							{
								if (skill.openSkill && skill.skillType == SkillType.Shot)
								{
									blocked = false;
									break;
								}
							}
						}
					}
					break;
				case 25:
					blockedAction = delegate
					{
						CompanyMap.Current.needAnyWindow.InitWindow(mission.blockedInfo, Variables.GetTextVar("main", "go2garage"), null, GoToGarage);
					};
					// Level 25 starts unblocked and is blocked again if any active addon location
					// on the player prefab has no addon or a null entry.
					blocked = false;
					foreach (var container in CompanyMap.Current.playerPrefab.addonLocations)
					{
						if (container.container.gameObject.activeSelf)
						{
							if (CompanyMap.Current.playerAddons.ContainsKey(container.positionType))
							{
								if (CompanyMap.Current.playerAddons[container.positionType] == null)
									blocked = true;
							}
							else
							{
								blocked = true;
							}
						}
					}
					break;
				case 34:
					blockedAction = delegate
					{
						CompanyMap.Current.needAnyWindow.InitWindow(mission.blockedInfo, Variables.GetTextVar("main", "go2garage"), null, GoToGarage);
					};
					if (CompanyMap.Current.playerAddons.ContainsKey(BaseAddon.AddonPositions.FrontBumper))
					{
						var addonMatch = CompanyMap.Current.playerAddons[BaseAddon.AddonPositions.FrontBumper];
						if (addonMatch != null)
						{
							foreach (var skill in addonMatch.addedSkills)
							{
								// Level 34 accepts any open front-bumper skill except Slowdown.
								if (skill.openSkill && skill.skillType != SkillType.Slowdown)
								{
									blocked = false;
									break;
								}
							}
						}
					}
					break;
				case 35:
					blockedAction = delegate
					{
						CompanyMap.Current.needAnyWindow.InitWindow(mission.blockedInfo, Variables.GetTextVar("main", "go2garage"), null, GoToGarage);
					};
					if (CompanyMap.Current.playerAddons.ContainsKey(BaseAddon.AddonPositions.FrontBumper))
					{
						var addonMatch = CompanyMap.Current.playerAddons[BaseAddon.AddonPositions.FrontBumper];
						if (addonMatch != null)
						{
							foreach (var skill in addonMatch.addedSkills)
							{
								if (skill.openSkill && skill.skillType == SkillType.Bomb)
								{
									blocked = false;
									break;
								}
							}
						}
					}
					break;
				case 37:
					blockedAction = delegate
					{
						CompanyMap.Current.needAnyWindow.InitWindow(mission.blockedInfo, Variables.GetTextVar("main", "go2garage"), null, GoToGarage);
					};
					if (CompanyMap.Current.playerAddons.ContainsKey(BaseAddon.AddonPositions.FrontBumper))
					{
						var addonMatch = CompanyMap.Current.playerAddons[BaseAddon.AddonPositions.FrontBumper];
						if (addonMatch != null)
						{
							foreach (var skill in addonMatch.addedSkills)
							{
								if (skill.openSkill && skill.skillType == SkillType.Expander)
								{
									blocked = false;
									break;
								}
							}
						}
					}
					break;
				case 46:
					blockedAction = delegate
					{
						CompanyMap.Current.needAnyWindow.InitWindow(mission.blockedInfo, Variables.GetTextVar("main", "go2garage"), null, GoToGarage);
					};
					if (CompanyMap.Current.playerAddons.Count > 0)
					{
						// Level 46 sums moneyPrice over the non-null equipped addons. Example:
						// addons priced 60000 and 50000 total 110000, which unlocks it.
						var addonsPrice = 0;
						foreach (var addonSet in CompanyMap.Current.playerAddons)
						{
							if (addonSet.Value != null)
								addonsPrice += addonSet.Value.moneyPrice;
						}
						if (addonsPrice >= 100000)
							blocked = false;
					}
					break;
				case 50:
					blockedAction = delegate
					{
						CompanyMap.Current.needAnyWindow.InitWindow(mission.blockedInfo, Variables.GetTextVar("main", "go2garage"), null, GoToGarage);
					};
					if (CompanyMap.Current.playerAddons.ContainsKey(BaseAddon.AddonPositions.FrontBumper))
					{
						var addonMatch = CompanyMap.Current.playerAddons[BaseAddon.AddonPositions.FrontBumper];
						if (addonMatch != null)
						{
							foreach (var skill in addonMatch.addedSkills)
							{
								if (skill.openSkill && skill.skillType == SkillType.Killer)
								{
									blocked = false;
									break;
								}
							}
						}
					}
					break;
				case 57:
					blockedAction = delegate
					{
						CompanyMap.Current.needAnyWindow.InitWindow(mission.blockedInfo, Variables.GetTextVar("main", "go2garage"), null, GoToGarage);
					};
					if (CompanyMap.Current.playerAddons.Count == 0)
						blocked = false;
					break;
				default:
					blocked = false;
					break;
			}
			if (blocked)
			{
				// Item-based requirements (an addon or a car) get a need-item window, but only if
				// no window action was assigned above.
				if (addon != null)
				{
					if (blockedAction == null)
						SetNeedItem(addon.title, addon.icon);
				}
				else if (needCar != null)
				{
					if (blockedAction == null)
						SetNeedItem(needCar.carName, needCar.carIcon);
				}
			}
			// Every state and star object is reset first, so the switch below only has to turn on
			// what the status needs.
			disableState.gameObject.SetActive(false);
			enableState.gameObject.SetActive(false);
			currentState.gameObject.SetActive(false);
			star1On.gameObject.SetActive(false);
			star2On.gameObject.SetActive(false);
			star3On.gameObject.SetActive(false);
			star1Off.gameObject.SetActive(true);
			star2Off.gameObject.SetActive(true);
			star3Off.gameObject.SetActive(true);
			switch (status)
			{
				case MapLevelStatus.Disable:
					disableState.gameObject.SetActive(true);
					break;
				case MapLevelStatus.Current:
					enableState.gameObject.SetActive(true);
					currentState.gameObject.SetActive(true);
					// The current level also asks the map to scroll to this point, through a
					// coroutine owned by the map.
					CompanyMap.Current.BeginAction(CompanyMap.Current.ScrollToLevelPoint(this));
					break;
				case MapLevelStatus.Stars0:
					enableState.gameObject.SetActive(true);
					break;
				case MapLevelStatus.Stars1:
					enableState.gameObject.SetActive(true);
					star1Off.gameObject.SetActive(false);
					star1On.gameObject.SetActive(true);
					break;
				case MapLevelStatus.Stars2:
					enableState.gameObject.SetActive(true);
					star1Off.gameObject.SetActive(false);
					star2Off.gameObject.SetActive(false);
					star1On.gameObject.SetActive(true);
					star2On.gameObject.SetActive(true);
					break;
				case MapLevelStatus.Stars3:
					enableState.gameObject.SetActive(true);
					star1Off.gameObject.SetActive(false);
					star2Off.gameObject.SetActive(false);
					star3Off.gameObject.SetActive(false);
					star1On.gameObject.SetActive(true);
					star2On.gameObject.SetActive(true);
					star3On.gameObject.SetActive(true);
					break;
			}
			// Any status ordered after Current, such as a star rating, marks the mission complete.
			if (status > MapLevelStatus.Current && mission != null)
				mission.WasComplete = true;
		}

		void SetNeedItem(string title, Sprite icon)
		{
			// The title and icon are captured, so the need-item window shows the item that was
			// missing when InitMapLevel ran.
			blockedAction = delegate
			{
				CompanyMap.Current.needItemWindow.InitWindow(title, "Go to garage", icon, GoToGarage);
			};
		}

		void GoToGarage()
		{
			MainSceneManager.Current.GotoGarage();
		}

		void OnPointClick()
		{
			BeginAction(ShowLevelInfo());
		}

		/// <summary>
		/// Loads sketches named ms followed by the level, an underscore and a serial from 1,
		/// stopping at the first one missing. Example: for level 5, ms5_1 and ms5_2 are found, and
		/// if ms5_3 is missing the result has two entries even when ms5_4 exists.
		/// </summary>
		public static List<MissionSketch> FindMissionSketches(int levelNum)
		{
			var skets = new List<MissionSketch>();
			var serialNum = 1;
			while (true)
			{
				var sket = Resources.Load<MissionSketch>("FreakTruck/MissionSketches/ms" + levelNum + "_" + serialNum);
				if (sket == null)
					break;
				skets.Add(sket);
				++serialNum;
			}
			return skets;
		}

		System.Collections.IEnumerator ShowLevelInfo()
		{
			// The small preloader covers the wait for the text download and is hidden once the
			// window is open.
			GameManager.Current.PlayUISoundEffect(GameManager.Current.buttonClick);

			GameManager.Current.ShowSmallPreloader();
			// onLoad runs only on a successful load; on failure the mission keeps whatever title,
			// info and blockedInfo it already had.
			yield return LoadMissionInfo(levelNum, delegate(string infoGroup)
			{
				mission.title = Variables.GetTextVar(infoGroup, "title");
				mission.info = Variables.GetTextVar(infoGroup, "info");
				mission.blockedInfo = Variables.GetTextVar(infoGroup, "blockedInfo");
			});
			CompanyMap.Current.selectedPoint = this;
			var sketches = FindMissionSketches(levelNum);
			LevelInfoWindow infoWindow;
			// Levels with no sketches use the text-only window; otherwise the image window shows
			// the list starting from the first sketch.
			if (sketches.Count == 0)
			{
				infoWindow = CompanyMap.Current.textLevelWindow;
			}
			else
			{
				infoWindow = CompanyMap.Current.imageLevelWindow;
				infoWindow.sketchNum = 0;
				infoWindow.sketches = sketches;
			}
			bool isKitOpened;
			// The lock overlay is shown while the mission's bonus kit is not yet opened.
			infoWindow.incompleteImage.sprite = mission.GetBonusKitIcon(out isKitOpened);
			infoWindow.lockImage.enabled = !isKitOpened;
			if (mission.WasComplete)
				infoWindow.completeImage.gameObject.SetActive(true);
			else
				infoWindow.completeImage.gameObject.SetActive(false);
			// Disabled wins over blocked: gray for disabled, light red for blocked, white
			// otherwise.
			if (status == MapLevelStatus.Disable)
				infoWindow.infoField.TextColor = Color.gray;
			else
			{
				if (blocked)
					infoWindow.infoField.TextColor = new Color(1, 0.5f, 0.5f);
				else
					infoWindow.infoField.TextColor = Color.white;
			}
			infoWindow.infoField.SetText(mission.title);
			infoWindow.OpenWindow();
			GameManager.Current.HideSmallPreloader();
		}
	}
}
