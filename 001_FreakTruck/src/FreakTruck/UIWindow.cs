/*
 * Animated window that runs its open or close clip in a single coroutine at a time. blockImage is
 * shown while a clip plays, and onWindowOpened or onWindowClosed is raised when the clip ends.
 */
using UnityEngine.UI;

using System.Collections;
using Alnolix.Unity.Core;
using System;

namespace FreakTruck
{
	public class UIWindow : BaseObject
	{
		public AnimationController windowAnim;
		public Image blockImage;

		public string openAnimName = "simpleOpen";
		public string closeAnimName = "simpleClose";

		internal Action onWindowOpened;
		internal Action onWindowClosed;

		IEnumerator openCloseAnimate;

		public virtual void OpenWindow()
		{
			// Starting either animation ends any one still running, so closing mid-open cancels
			// the open and its callback.
			if (openCloseAnimate != null)
			{
				EndAction(openCloseAnimate);
			}
			openCloseAnimate = BeginAction(DoOpenWindow());
		}

		public virtual void CloseWindow()
		{
			if (openCloseAnimate != null)
			{
				EndAction(openCloseAnimate);
			}
			openCloseAnimate = BeginAction(DoCloseWindow());
		}

		private IEnumerator DoOpenWindow()
		{
			blockImage.gameObject.SetActive(true);
			// The window is activated before its clip plays; DoCloseWindow deactivates it only
			// after its clip finishes.
			gameObject.SetActive(true);
			windowAnim.SetNormalizedTime(openAnimName, 0);
			windowAnim.IsPlaying = true;

			// Waits one frame at a time until the animation controller reports that the clip has
			// stopped.
			while (windowAnim.IsPlaying)
			{
				yield return null;
			}

			blockImage.gameObject.SetActive(false);

			// Cleared before the callback, so a handler can open or close the window again without
			// ending its own coroutine.
			openCloseAnimate = null;

			OnWindowOpened();
		}

		protected virtual void OnWindowOpened()
		{
			if (onWindowOpened != null) onWindowOpened();
		}

		private IEnumerator DoCloseWindow()
		{
			blockImage.gameObject.SetActive(true);
			windowAnim.SetNormalizedTime(closeAnimName, 0);
			windowAnim.IsPlaying = true;

			while (windowAnim.IsPlaying)
			{
				yield return null;
			}

			gameObject.SetActive(false);
			blockImage.gameObject.SetActive(false);

			openCloseAnimate = null;
			
			OnWindowClosed();
		}

		protected virtual void OnWindowClosed()
		{
			if (onWindowClosed != null) onWindowClosed();
		}
	}
}
