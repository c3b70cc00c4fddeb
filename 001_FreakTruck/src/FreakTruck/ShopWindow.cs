/*
 * Shop window that switches between two panels with an animation. Both panels are moved into
 * animated left and right containers for the transition and then put back under their own parents.
 * blockImage stays active for the whole switch, and the running switch is tracked so that a new
 * call stops it first.
 */
using System.Collections;
using Alnolix.Unity.Core;
using UnityEngine;

namespace FreakTruck
{
	public class ShopWindow : UIWindow
	{
		public Transform leftPanelContainer;
		public Transform rightPanelContainer;
		public AnimationController switchPanelAnim;
		public string backwardAnimName = "backward";
		public string forwardAnimName = "forward";

		IEnumerator doSwitchPanel;

		public void SwitchPanel(RectTransform prevPanel, RectTransform nextPanel, bool backward)
		{
			if (doSwitchPanel != null)
				EndAction(doSwitchPanel);
			doSwitchPanel = BeginAction(DoSwitchPanel(prevPanel, nextPanel, backward));
		}
		
		/// <summary>
		/// Positions and sizes are saved before reparenting and written back after each SetParent,
		/// so each panel keeps its own layout values inside the animated container and again after
		/// it is returned.
		/// </summary>
		System.Collections.IEnumerator DoSwitchPanel (RectTransform prevPanel, RectTransform nextPanel, bool backward)
		{
			blockImage.gameObject.SetActive(true);
			var prevPos = prevPanel.anchoredPosition;
			var prevSize = prevPanel.sizeDelta;
			var prevParent = prevPanel.parent;
			var nextPos = nextPanel.anchoredPosition;
			var nextSize = nextPanel.sizeDelta;
			var nextParent = nextPanel.parent;
			// Backward puts the outgoing panel on the right and the incoming one on the left;
			// forward does the reverse.
			if (backward)
			{
				switchPanelAnim.SetNormalizedTime(backwardAnimName, 0);
				prevPanel.SetParent(rightPanelContainer);
				nextPanel.SetParent(leftPanelContainer);
			}
			else
			{
				switchPanelAnim.SetNormalizedTime(forwardAnimName, 0);
				prevPanel.SetParent(leftPanelContainer);
				nextPanel.SetParent(rightPanelContainer);
			}
			prevPanel.anchoredPosition = prevPos;
			prevPanel.sizeDelta = prevSize;
			nextPanel.gameObject.SetActive(true);
			nextPanel.anchoredPosition = nextPos;
			nextPanel.sizeDelta = nextSize;
		
			switchPanelAnim.IsPlaying = true;
			// Waits until the switch animation stops playing before restoring the panels.
			while (switchPanelAnim.IsPlaying)
				yield return null;

			prevPanel.SetParent(prevParent);
			prevPanel.anchoredPosition = prevPos;
			prevPanel.sizeDelta = prevSize;
			// The outgoing panel ends hidden and the incoming one stays active.
			prevPanel.gameObject.SetActive(false);
			nextPanel.SetParent(nextParent);
			nextPanel.anchoredPosition = nextPos;
			nextPanel.sizeDelta = nextSize;

			blockImage.gameObject.SetActive(false);
		}
	}
}
