using System;
using System.Collections;
using System.Collections.Generic;
using FreakTruck.Base;
using FreakTruck.Garage;
using Alnolix.Unity.Core;
using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck.MainScene
{
	/// <summary>
	/// Campaign map of the main scene: one placed point per level, in level order. It keeps the
	/// player's car and fitted addons for the points' garage requirements and owns the level
	/// windows.
	/// </summary>
	public class CompanyMap : BaseObject
	{
		static CompanyMap current;
		public static CompanyMap Current
		{
			get
			{
				return current;
			}
		}

		/// <summary>
		/// Cars, skins and addons unlocked by campaign stars since the map last showed them; the
		/// skin and addon lists are keyed by car id.
		/// </summary>
		internal static List<string> openedCars = new List<string>();
		internal static Dictionary<string, List<string>> openedSkins = new Dictionary<string, List<string>>();
		internal static Dictionary<string, List<string>> openedAddons = new Dictionary<string, List<string>>();

		public CampaignMissions missions;
		/// <summary>
		/// levelPoints[0] is level 1.
		/// </summary>
		public MapLevelPoint[] levelPoints;
		public ScrollRect scroll;
		public BaseGarageButton closeButton;
		public LevelClosedWindow needAnyWindow;
		public LevelClosedWindow needItemWindow;
		public LevelInfoWindow textLevelWindow;
		public LevelInfoWindow imageLevelWindow;

		internal MapLevelPoint selectedPoint;
		internal int playerCarIndex;
		internal PlayerVehicle playerPrefab;
		internal Dictionary<BaseAddon.AddonPositions, BaseAddon> playerAddons;

		MapLevelPoint scrollPoint;

		protected override void Awake()
		{
			base.Awake();
			current = this;
			closeButton.button.onClick.AddListener(CloseMap);
		}

		void CloseMap()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Shows the map with every point set from its saved status. levelNum is the level just
		/// completed, or -1; after a completed level the items its stars unlocked are announced.
		/// </summary>
		internal IEnumerator InitMapLevels(int levelNum)
		{
			current = this;
			gameObject.SetActive(true);

			string carId = GameManager.PlayerCarID;
			playerPrefab = GameManager.LoadPlayerCar(ref carId);
			playerCarIndex = Array.FindIndex(GameManager.Current.playerCars, car => car.carId == carId);
			GameManager.GetSelectedAddons(carId, out playerAddons);

			for (int i = 0; i < levelPoints.Length; i++)
			{
				int pointLevel = i + 1;
				MapLevelStatus status = GameManager.GetCompanyLevelStatus(pointLevel);
				// Nothing is saved before the first level is won, so level 1 starts as the current
				// one.
				if (pointLevel == 1 && status == MapLevelStatus.Disable)
					status = MapLevelStatus.Current;
				levelPoints[i].InitMapLevel(status, pointLevel);
			}

			if (levelNum > 0)
				yield return ShowOpenedItems();
		}

		/// <summary>
		/// One unlock window at a time. The lists are emptied first, so leaving the scene from a
		/// window doesn't announce the rest again.
		/// </summary>
		IEnumerator ShowOpenedItems()
		{
			var cars = new List<string>(openedCars);
			var skins = new Dictionary<string, List<string>>(openedSkins);
			var addons = new Dictionary<string, List<string>>(openedAddons);
			openedCars.Clear();
			openedSkins.Clear();
			openedAddons.Clear();

			GameManager gameManager = GameManager.Current;
			foreach (string carId in cars)
			{
				gameManager.ShowOpenedPlayerCar(carId);
				yield return WaitWindowClosed(gameManager.unlockItemWindow);
			}
			foreach (KeyValuePair<string, List<string>> carSkins in skins)
			{
				foreach (string skinId in carSkins.Value)
				{
					gameManager.ShowOpenedCarSkin(carSkins.Key, skinId);
					yield return WaitWindowClosed(gameManager.unlockAddonWindow);
				}
			}
			foreach (KeyValuePair<string, List<string>> carAddons in addons)
			{
				foreach (string addonId in carAddons.Value)
				{
					gameManager.ShowOpenedCarAddon(carAddons.Key, GameManager.LoadAddon(carAddons.Key, addonId));
					yield return WaitWindowClosed(gameManager.unlockAddonWindow);
				}
			}
		}

		static IEnumerator WaitWindowClosed(UIWindow window)
		{
			while (window.gameObject.activeSelf)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Scrolls the map over about a second until the point is centred, as far as the content
		/// allows. A later call for another point takes over.
		/// </summary>
		internal IEnumerator ScrollToLevelPoint(MapLevelPoint point)
		{
			scrollPoint = point;
			RectTransform content = scroll.content;
			Rect contentRect = content.rect;
			Rect viewRect = (scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform).rect;
			Vector3 pointPosition = content.InverseTransformPoint(point.SelfTransform.position);

			Vector2 startPosition = scroll.normalizedPosition;
			Vector2 targetPosition = startPosition;
			if (scroll.horizontal)
				targetPosition.x = ScrollPosition(pointPosition.x, contentRect.xMin, contentRect.width, viewRect.width);
			if (scroll.vertical)
				targetPosition.y = ScrollPosition(pointPosition.y, contentRect.yMin, contentRect.height, viewRect.height);

			float timer = 0f;
			while (timer < 1f && scrollPoint == point)
			{
				timer += Time.deltaTime;
				scroll.normalizedPosition = Vector2.Lerp(startPosition, targetPosition, Mathf.SmoothStep(0f, 1f, timer));
				yield return null;
			}
		}

		/// <summary>
		/// Normalized scroll position along one axis that puts pointPosition (in content space) in
		/// the middle of the view; 0 when the content fits in the view.
		/// </summary>
		static float ScrollPosition(float pointPosition, float contentMin, float contentSize, float viewSize)
		{
			float scrollRange = contentSize - viewSize;
			if (scrollRange <= 0f)
				return 0f;

			return Mathf.Clamp01((pointPosition - contentMin - viewSize * 0.5f) / scrollRange);
		}

		internal void GotoGame(BaseMission mission, int levelNum)
		{
			MainSceneManager.Current.GotoGame(mission, levelNum);
		}
	}
}
