/*
 * Statistics window that rebuilds its content each time it opens: a list of collapsible
 * StatisicBlock entries filled from GameStatistic counters, plus an optional XP level bar that
 * animates up to the player's current progress. OpenWindow caches the bar geometry and hides the
 * block template before ShowStatistic creates the blocks in a fixed order and starts FitSize.
 * FitSize briefly enables the scroll's layout components, waits for them to lay out, records the
 * resulting positions and sizes, then disables them again so blocks can resize themselves by hand.
 * Closing the window destroys every block.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Alnolix.Utils;
using Alnolix.Sockets;
using FreakTruck.UI;
using FreakTruck.Base;

namespace FreakTruck.Garage
{
	public class StatisticPanel : UIWindow
	{
		public ScrollRect scroll;
		public RectTransform blocksContainer;
		public StatisicBlock statBlockPrefab;
		public RectTransform levelBarFill;
		public FakeShadowedText levelBarField;
		[Range(0, 1)]
		public float fillPercent;

		private RectTransform levelBarFillCont;
		private Vector2 levelBarFillOffset;
		protected IEnumerator iterateLevelBar;
		/// <summary>
		/// Multiplier on frame time for the bar animation; reset to 1 at the start of each run.
		/// </summary>
		private float iterateLevelBarSpeed = 1;
		/// <summary>
		/// Layout components found on the first FitSize call and toggled on every call after that.
		/// </summary>
		private List<UIBehaviour> layouts = new List<UIBehaviour>();
		/// <summary>
		/// Anchored position and size recorded per transform after the last layout pass, written
		/// back once the layouts are off.
		/// </summary>
		private Dictionary<RectTransform, KeyValuePair<Vector2, Vector2>> poses
			= new Dictionary<RectTransform, KeyValuePair<Vector2, Vector2>>();
		private List<StatisicBlock> blocks = new List<StatisicBlock>();
		private Vector2 blockDefPos;

		/// <summary>
		/// Pulls the fill's right edge in by the missing share: a container width of 200, zero
		/// offsets and percent 0.25 give x = -150, while percent 1 gives -offsetMin.x. OpenWindow
		/// must have cached the container first.
		/// </summary>
		internal Vector2 GetLevelFillOffset(float percent) {
			var fillOffsetMax = this.levelBarFill.offsetMax;
			fillOffsetMax.x = -(this.levelBarFillCont.rect.width + this.levelBarFillOffset.x) * (1 - percent) - this.levelBarFill.offsetMin.x;
			return fillOffsetMax;
		}

		public override void OpenWindow()
		{
			if (this.levelBarFill != null)
            {
				this.levelBarFillCont = this.levelBarFill.parent as RectTransform;
				// Width of the fill beyond its container, kept so GetLevelFillOffset can include
				// it.
				this.levelBarFillOffset = this.levelBarFill.offsetMax - this.levelBarFill.offsetMin;
			}
			blockDefPos = statBlockPrefab.selfRectTransform.anchoredPosition;
			statBlockPrefab.gameObject.SetActive(false);
			// Detached from its parent so that ClearPanel, which destroys every child of
			// blocksContainer, can never remove the template.
			statBlockPrefab.SelfTransform.SetParent(null);
			ShowStatistic();
			base.OpenWindow();
		}

		protected override void OnWindowClosed()
		{
			base.OnWindowClosed();
			ClearPanel();
		}

		protected void ClearPanel() {
			while (blocksContainer.childCount > 0) {
				var child = blocksContainer.GetChild(0);
				// Destroy takes effect only at frame end, so detaching first is what lowers
				// childCount and ends the loop.
				child.SetParent(null);
				GameObject.Destroy(child.gameObject);
			}
		}

		protected IEnumerator IterateLevelBar()
        {
			GameManager.GetPlayerXPData(GameManager.PlayerXP, out int newlev, out int newNextlev, out float newProgress);
			// The start level equals the current level with progress 0, so the bar fills from
			// empty up to the current share: level index 4 at 0.6 shows level 5 and animates from
			// 0 to 0.6.
			int lastlev = newlev;
			float lastProgress = 0;
			this.levelBarField.SetText(Variables.GetTextVar("main", "level") + " " + (lastlev + 1));
			this.levelBarFill.offsetMax = this.GetLevelFillOffset(lastProgress);
			this.iterateLevelBarSpeed = 1;
			// Yields the inner animation and clears the handle afterwards, so ShowStatistic sees
			// that nothing is running.
			yield return IterateLevelBar(lastlev, lastlev + lastProgress, newlev + newProgress);
			this.iterateLevelBar = null;
		}

		/// <summary>
		/// Progress is level plus fraction, so the bar can pass several levels: going from 3.8 to
		/// 5.2 crosses 4 and 5 and raises the shown level twice.
		/// </summary>
		private IEnumerator IterateLevelBar(int startLevel, float lastProgress, float nextProgress)
        {
			float time = 2;
			float timer = 0;
			float progress = lastProgress;
			this.levelBarFill.offsetMax = this.GetLevelFillOffset(lastProgress);
			int lastRound = Mathf.FloorToInt(progress);
			// The do loop waits at least one frame, even when the start and end progress are
			// equal.
			do
			{
				yield return null;
				var deltaTime = Time.deltaTime * this.iterateLevelBarSpeed;
				// Each frame's scaled time is spent in steps of at most 0.1 s, so a long frame
				// still checks every level crossing along the way.
				while (deltaTime > 0)
                {
					if (deltaTime < 0.1f)
                    {
						timer += deltaTime;
						deltaTime = 0;
                    }

					else
                    {
						timer += 0.1f;
						deltaTime -= 0.1f;
                    }

					// SmoothStep eases over a fixed 2 seconds and returns nextProgress once the
					// timer reaches it, which ends the loop.
					progress = Mathf.SmoothStep(lastProgress, nextProgress, timer / time);
					var round = Mathf.FloorToInt(progress);
					if (lastRound < round)
                    {
						startLevel++;
						lastRound = round;
                    }
					this.levelBarField.SetText(Variables.GetTextVar("main", "level") + " " + (startLevel + 1));
					// Only the fraction is drawn, so reaching a whole level empties the bar.
					this.levelBarFill.offsetMax = this.GetLevelFillOffset(progress % 1);
				}
			}
			while (progress < nextProgress);
		}

		protected void ShowStatistic()
        {
			// Only forgets the previous references; the old block objects are destroyed by
			// ClearPanel when the window closes.
			blocks.Clear();

			if (levelBarFill != null)
			{
				// A running animation is stopped before a new one starts, so two never drive the
				// bar at once.
				if (iterateLevelBar != null)
					EndAction(iterateLevelBar);
				iterateLevelBar = BeginAction(IterateLevelBar());
			}
			// Blocks appear in call order, since each call adds one block below the last.
			ShowFromLocations(Variables.GetTextVar("main", "playTime"), GameStatistic.GameTimes, FormatTime);
			ShowFromLocations(Variables.GetTextVar("main", "earnMoney"), GameStatistic.GameScores, FormatMoney);
			ShowFromLocations(Variables.GetTextVar("main", "travDist"), GameStatistic.GameDistances, FormatDistance);
			ShowDailyMissions(Variables.GetTextVar("main", "dailyStats"), GameStatistic.DailyMissions);
			ShowStatistic(Variables.GetTextVar("main", "dailyStats1"), GameManager.Current.GetNumberString(GameStatistic.FullDailyMissions));
			ShowStatistic(Variables.GetTextVar("main", "openedCrates"), GameStatistic.OpenedBonusKits);
			ShowStatistic(Variables.GetTextVar("main", "lostCrates"), GameStatistic.LostBonusKits);
			ShowStatistic(Variables.GetTextVar("main", "comboStats"), GameStatistic.Combos);
			ShowStatistic(Variables.GetTextVar("main", "humanStats"), GameStatistic.DestroyedObjects, BaseCombo.humanTags);
			ShowStatistic(Variables.GetTextVar("main", "carsStats"), GameStatistic.DestroyedObjects, BaseCombo.lightCarTags);
			ShowStatistic(Variables.GetTextVar("main", "truckStats"), GameStatistic.DestroyedObjects, BaseCombo.heavyCarTags);
			ShowStatistic(Variables.GetTextVar("main", "signStats"), GameStatistic.DestroyedObjects, BaseCombo.heavyObstacleTags);
			ShowStatistic(Variables.GetTextVar("main", "usedBonuses"), GameStatistic.UsedBonuses);
			ShowStatistic(Variables.GetTextVar("main", "skipBonuses"), GameStatistic.CancelBonuses);
			ShowStatistic(Variables.GetTextVar("main", "skillsStat"), GameStatistic.UsedSkills);
			ShowAverageDouble(Variables.GetTextVar("main", "averageMoney"), GameStatistic.AverageOneRunMoney, FormatMoney);
			ShowAverageFloat(Variables.GetTextVar("main", "averageDist"), GameStatistic.AverageOneRunDistance, FormatDistance);
			ShowStatistic(Variables.GetTextVar("main", "playCount"), GameManager.Current.GetNumberString(GameStatistic.GameRunCount));
			ShowStatistic(Variables.GetTextVar("main", "maxMoney"), FormatMoney((ulong)GameStatistic.MaxOneRunMoney));
			ShowStatistic(Variables.GetTextVar("main", "maxDist"), FormatDistance((ulong)GameStatistic.MaxOneRunDistance));
			ShowStatistic(Variables.GetTextVar("main", "addonsStats"), GameManager.Current.GetNumberString((ulong)GameStatistic.OpenedAddons));
			ShowStatistic(Variables.GetTextVar("main", "spentMoney"), FormatMoney(GameStatistic.SpentMoney));
			ShowStatistic(Variables.GetTextVar("main", "spentSpanners"), GameManager.Current.GetNumberString(GameStatistic.SpentSpanners));

			// Runs after all blocks exist, so the content size covers them.
			BeginAction(FitSize());
		}

		public static string FormatTime(ulong value)
		{
			return FormatTime(TimeSpan.FromSeconds(value));
		}

		/// <summary>
		/// Under one hour gives minutes and seconds, 3725 s gives "01:02h", and 90061 s gives "1d
		/// 01:01h"; the DateTime built from the ticks supplies the time of day within the current
		/// day.
		/// </summary>
		public static string FormatTime(TimeSpan span)
        {
			if (span.TotalHours < 1)
			{
				var time = new DateTime(span.Ticks);
				return time.ToString("mm\\:ss");
			}

			if (span.TotalDays < 1)
			{
				var time = new DateTime(span.Ticks);
				return time.ToString("HH\\:mm") + "h";
			}

			else
			{
				var time = new DateTime(span.Ticks);
				return Mathf.FloorToInt((float)span.TotalDays) + "d " + time.ToString("HH\\:mm") + "h";
			}
		}

		protected string FormatMoney(ulong value)
		{
			return GameManager.Current.GetNumberString(value, "$");
		}

		protected string FormatDistance(ulong value)
		{
			// Converts metres to kilometres with two decimals in the current culture: 12340 gives
			// 12.34 km.
			return ((float)value / 1000).ToString("f2") + " km";
		}

		/// <summary>
		/// Each dictionary overload adds one block with a line per entry and shows the sum of all
		/// entries in the title.
		/// </summary>
		protected void ShowStatistic(string statName, Dictionary<BonusType, ulong> values)
		{
			ulong fullValue = 0;
			var block = AddBlock();
			foreach (var value in values)
			{
				block.AddLine(GameManager.Current.GetBonusName(value.Key), GameManager.Current.GetNumberString(value.Value));
				fullValue += value.Value;
			}
			block.SetTitleText(statName, GameManager.Current.GetNumberString(fullValue));
		}

		protected void ShowStatistic(string statName, Dictionary<SkillType, ulong> values)
		{
			ulong fullValue = 0;
			var block = AddBlock();
			foreach (var value in values)
			{
				block.AddLine(GameManager.Current.GetSkillName(value.Key), GameManager.Current.GetNumberString(value.Value));
				fullValue += value.Value;
			}
			block.SetTitleText(statName, GameManager.Current.GetNumberString(fullValue));
		}

		protected void ShowStatistic(string statName, Dictionary<string, ulong> values)
		{
			ulong fullValue = 0;
			var block = AddBlock();
			foreach (var value in values)
			{
				block.AddLine(value.Key, GameManager.Current.GetNumberString(value.Value));
				fullValue += value.Value;
			}
			block.SetTitleText(statName, GameManager.Current.GetNumberString(fullValue));
		}

		protected void ShowStatistic(string statName, string value)
		{
			var block = AddBlock();
			block.SetTitleText(statName, value);
		}

		protected delegate string FormatUlongDelegate(ulong obj);
		protected void ShowFromLocations(string statName, Dictionary<string, ulong> values, FormatUlongDelegate toString)
		{
			ulong fullValue = 0;
			var block = AddBlock();
			foreach (var value in values)
			{
				block.AddLine(Variables.GetTextVar("main", GameManager.Current.GetLocationFromID(value.Key).name), toString(value.Value));
				fullValue += value.Value;
			}
			block.SetTitleText(statName, toString(fullValue));
		}

		protected void ShowStatistic(string statName, Dictionary<GameTag, ulong> values, GameTag filter)
		{
			ulong fullValue = 0;
			var block = AddBlock();
			foreach (var value in values)
			{
				// A tag is counted when it shares any flag bit with the filter, so one key can
				// appear under several categories.
				if ((filter & value.Key) != 0)
				{
					block.AddLine(GameManager.Current.GetTagName(value.Key), value.Value);
					fullValue += value.Value;
				}
			}
			block.SetTitleText(statName, fullValue.ToString());
		}

		protected void ShowStatistic(string statName, Dictionary<BonusKitType, ulong> values)
		{
			ulong fullValue = 0;
			var block = AddBlock();
			foreach (var value in values)
			{
				// None is left out of both the lines and the total.
				if (value.Key != BonusKitType.None)
				{
					block.AddLine(GameManager.Current.GetCrateName(value.Key), value.Value);
					fullValue += value.Value;
				}
			}
			block.SetTitleText(statName, fullValue.ToString());
		}

		protected void ShowDailyMissions(string statName, Dictionary<int, ulong> values)
		{
			ulong fullValue = 0;
			string[] difficult = new string[3] { "easy", "medium", "hard" };
			var block = AddBlock();
			foreach (var value in values)
			{
				// Keys index the difficulty names, so they must be 0, 1 or 2.
				block.AddLine(Variables.GetTextVar("main", difficult[value.Key]), value.Value);
				fullValue += value.Value;
			}
			block.SetTitleText(statName, fullValue.ToString());
		}

		protected void ShowAverageDouble(string statName, Queue<double> values, FormatUlongDelegate toString)
		{
			double fullValue = 0;
			var block = AddBlock();
			foreach (var value in values)
			{
				fullValue += value;
			}
			// An empty queue leaves the average at 0; the ulong cast truncates, so 100 and 251
			// give 175.
			if (values.Count > 0)
				fullValue /= values.Count;
			block.SetTitleText(statName, toString((ulong)fullValue));
		}

		protected void ShowAverageFloat(string statName, Queue<float> values, FormatUlongDelegate toString)
		{
			float fullValue = 0;
			var block = AddBlock();
			foreach (var value in values)
			{
				fullValue += value;
			}
			if (values.Count > 0)
				fullValue /= values.Count;
			block.SetTitleText(statName, toString((ulong)fullValue));
		}

		private void SetBlockPosition(StatisicBlock block)
		{
			block.selfRectTransform.localScale = Vector3.one;
			// Runs before blocks.Add, so the count is the new block's index: with a 60-unit
			// template the fourth block sits at y -180.
			block.selfRectTransform.anchoredPosition = new Vector2(blockDefPos.x, statBlockPrefab.selfRectTransform.sizeDelta.y * -blocks.Count);
		}

		internal IEnumerator FitSize()
		{
			// The component list is gathered only once, on the first call.
			if (layouts.Count == 0)
            {
				var selfLayoutElement = scroll.GetComponent<LayoutElement>();
				var selfLayoutGroup = scroll.GetComponent<LayoutGroup>();
				var selfFitter = scroll.GetComponent<ContentSizeFitter>();

				if (selfLayoutElement != null)
					layouts.Add(selfLayoutElement);
				if (selfLayoutGroup != null)
					layouts.Add(selfLayoutGroup);
				if (selfFitter != null)
					layouts.Add(selfFitter);

				layouts.AddRange(scroll.GetComponentsInChildren<LayoutElement>());
				layouts.AddRange(scroll.GetComponentsInChildren<LayoutGroup>());
				layouts.AddRange(scroll.GetComponentsInChildren<ContentSizeFitter>());

				// remove disabled layouts
				for (int i = 0; i < this.layouts.Count; i++)
                {
					// Components already disabled in the scene are left out, so later calls never
					// switch them on.
					if (this.layouts[i].enabled == false)
                    {
						this.layouts.RemoveAt(i);
						i--;
                    }
                }
			}

            foreach (var layout in this.layouts)
            {
				layout.enabled = true;
            }
			// Two frames pass so the enabled layout components can lay out the new blocks before
			// their sizes are read.
			yield return null;
			yield return null;
			Vector2 size = scroll.content.sizeDelta;
			// The content height runs to the bottom of blocksContainer, e.g. a container at y -100
			// with height 900 gives 1000.
			scroll.content.sizeDelta = new Vector2(size.x, -blocksContainer.anchoredPosition.y + blocksContainer.sizeDelta.y);
			foreach (var layout in this.layouts)
			{
				var trans = layout.transform as RectTransform;
				if (!poses.ContainsKey(trans))
					poses.Add(trans, new KeyValuePair<Vector2, Vector2>(trans.anchoredPosition, trans.sizeDelta));
				else
					poses[trans] = new KeyValuePair<Vector2, Vector2>(trans.anchoredPosition, trans.sizeDelta);

				// Direct children of each laid-out transform are recorded too.
				foreach (RectTransform childTrans in trans)
                {
					if (!poses.ContainsKey(childTrans))
						poses.Add(childTrans, new KeyValuePair<Vector2, Vector2>(childTrans.anchoredPosition, childTrans.sizeDelta));
					else
						poses[childTrans] = new KeyValuePair<Vector2, Vector2>(childTrans.anchoredPosition, childTrans.sizeDelta);
				}
			}
			// The layouts stay off between calls, so sizes a StatisicBlock sets on toggle are not
			// overridden until the next FitSize.
			foreach (var layout in this.layouts)
			{
				layout.enabled = false;
			}
			foreach (var pos in poses)
            {
				// Reapplies the recorded values so the transforms keep the layout result after the
				// components are off.
				pos.Key.anchoredPosition = pos.Value.Key;
				pos.Key.sizeDelta = pos.Value.Value;
			}
		}

		internal void DisableLayouts()
		{
		}

		protected StatisicBlock AddBlock()
        {
			var block = GameObject.Instantiate(statBlockPrefab, blocksContainer);
			block.selfPanel = this;
			SetBlockPosition(block);
			block.gameObject.SetActive(true);
			blocks.Add(block);
			return block;
        }

		/// <summary>
		/// Writes the name straight to the title field instead of going through SetTitleText.
		/// </summary>
		protected StatisicBlock AddBlock(string blockName)
		{
			var block = GameObject.Instantiate(statBlockPrefab, blocksContainer);
			block.selfPanel = this;
			SetBlockPosition(block);
			block.titleField.SetText(blockName);
			block.gameObject.SetActive(true);
			blocks.Add(block);
			return block;
		}
	}
}
