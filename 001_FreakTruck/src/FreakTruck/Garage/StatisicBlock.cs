/*
 * Renders one collapsible statistics entry: a title line with a value and a hidden list of detail
 * lines created from a template. Awake records the template's position and the collapsed sizes.
 * The title button toggles the lines, resizes the block to fit them, refreshes the +/- marker and
 * asks the owning StatisticPanel to refit its scroll content. AddLine stacks each new line one
 * template height below the previous one and leaves it hidden until the block is expanded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Alnolix.Unity.Core;
using FreakTruck.UI;

namespace FreakTruck.Garage
{
	public class StatisicBlock : BaseObject
	{
		public RectTransform selfRectTransform;
		public FakeShadowedText titleField;
		public BaseGarageButton titleButton;
		public RectTransform linesContainer;
		public StatisticLine linePrefab;

		/// <summary>
		/// Set by StatisticPanel.AddBlock; used to run the panel's FitSize after each toggle.
		/// </summary>
		internal StatisticPanel selfPanel;

		private bool expanded;
		private Vector2 minSizeDelta;
		private Vector2 lineDefPos;
		private Vector2 minLinesSizeDelta;
		/// <summary>
		/// Last title and value passed to SetTitleText, kept so a toggle can redraw the title with
		/// the other marker.
		/// </summary>
		private string title, value;
		private List<StatisticLine> lines = new List<StatisticLine>();

		protected override void Awake()
		{
			base.Awake();

			this.lineDefPos = this.linePrefab.selfRectTransform.anchoredPosition;
			linePrefab.gameObject.SetActive(false);
			minSizeDelta = this.selfRectTransform.sizeDelta;
			minLinesSizeDelta = this.linesContainer.sizeDelta;

			this.titleButton.button.onClick.AddListener(() =>
			{
				// Blocks without lines ignore clicks, which also keeps lastLine non-null below.
				if (this.lines.Count == 0)
					return;

				this.expanded = !this.expanded;
				StatisticLine lastLine = null;
				foreach (var line in this.lines)
				{
					line.gameObject.SetActive(this.expanded);
					lastLine = line;
				}
				// Both the parent and grandparent are marked for rebuild so the changed block
				// height reaches the enclosing containers.
				LayoutRebuilder.MarkLayoutForRebuild(this.SelfTransform.parent as RectTransform);
				LayoutRebuilder.MarkLayoutForRebuild(this.SelfTransform.parent.parent as RectTransform);

				if (this.expanded)
				{
					// The expanded height reaches the bottom of the last line: a line at y -80
					// with height 40 gives 120, and with the container at y -50 the block becomes
					// 170 tall.
					this.linesContainer.sizeDelta = new Vector2(this.minLinesSizeDelta.x, -lastLine.selfRectTransform.anchoredPosition.y + lastLine.selfRectTransform.sizeDelta.y);
					this.selfRectTransform.sizeDelta = new Vector2(this.minSizeDelta.x, -this.linesContainer.anchoredPosition.y + this.linesContainer.sizeDelta.y);
				}

				else
				{
					this.linesContainer.sizeDelta = this.minLinesSizeDelta;
					this.selfRectTransform.sizeDelta = this.minSizeDelta;
				}

				// Re-applies the stored title so the marker switches between + and -.
				this.SetTitleText(title, value);
				this.selfPanel.BeginAction(this.selfPanel.FitSize());
			});
		}

		public void SetTitleText(string title, string value)
		{
			this.title = title;
			this.value = value;
			if (this.lines.Count > 0)
			{
				var sym = this.expanded ? "- " : "+ ";
				this.titleField.SetRichText(sym + title + ": <color=#ffffff>" + value + "</color>", sym + title + ": " + value);
			}

			else
			{
				// Without lines the marker is still written but fully transparent, so these titles
				// stay aligned with expandable ones.
				var sym = this.expanded ? "<color=#ffffff00>- </color>" : "<color=#ffffff00>+ </color>";
				this.titleField.SetRichText(sym + title + ": <color=#ffffff>" + value + "</color>", sym + title + ": " + value);
			}
		}

		void SetLinePosition(StatisticLine line)
		{
			line.selfRectTransform.localScale = Vector3.one;
			// Runs before lines.Add, so the count is the new line's index: with a 40-unit template
			// the third line lands at y -80.
			line.selfRectTransform.anchoredPosition = new Vector2(lineDefPos.x, this.linePrefab.selfRectTransform.sizeDelta.y * -lines.Count);
		}

		/// <summary>
		/// Each overload differs only in the value type; the line starts hidden and joins the list
		/// shown on expand.
		/// </summary>
		public void AddLine(string lineName, string value)
		{
			var line = GameObject.Instantiate(linePrefab, this.linesContainer);
			line.titleField.SetRichText(lineName + ": <color=#ffffff>" + value + "</color>", lineName + ": " + value);
			SetLinePosition(line);
			line.gameObject.SetActive(false);
			lines.Add(line);
		}

		public void AddLine(string lineName, int value)
		{
			var line = GameObject.Instantiate(linePrefab, this.linesContainer);
			line.titleField.SetRichText(lineName + ": <color=#ffffff>" + value + "</color>", lineName + ": " + value);
			SetLinePosition(line);
			line.gameObject.SetActive(false);
			lines.Add(line);
		}

		public void AddLine(string lineName, ulong value)
		{
			var line = GameObject.Instantiate(linePrefab, this.linesContainer);
			line.titleField.SetRichText(lineName + ": <color=#ffffff>" + value + "</color>", lineName + ": " + value);
			SetLinePosition(line);
			line.gameObject.SetActive(false);
			lines.Add(line);
		}

		public void AddLine(string lineName, float value)
		{
			var line = GameObject.Instantiate(linePrefab, this.linesContainer);
			line.titleField.SetRichText(lineName + ": <color=#ffffff>" + value + "</color>", lineName + ": " + value);
			SetLinePosition(line);
			line.gameObject.SetActive(false);
			lines.Add(line);
		}

		public void AddLine(string lineName, double value)
		{
			var line = GameObject.Instantiate(linePrefab, this.linesContainer);
			line.titleField.SetRichText(lineName + ": <color=#ffffff>" + value + "</color>", lineName + ": " + value);
			SetLinePosition(line);
			line.gameObject.SetActive(false);
			lines.Add(line);
		}
	}
}
