/*
 * Shows a box cell in one of three states (locked, unlocked or opened) by enabling only that
 * state's object and stopping, or starting from a set point, the opening animation and particles.
 */
using UnityEngine;
using FreakTruck.Garage;
using Alnolix.Unity.Core;

public class BoxCellButton : BaseGarageButton
{
	public AnimationController anim;
	public GameObject locked, unlocked, opened;
	public BaseGarageButton cellButton;
	public UIParticleSystem particles;
	
	public void Locked()
	{
		locked.SetActive(true);
		unlocked.SetActive(false);
		anim.IsPlaying = false;
		opened.SetActive(false);
        particles.gameObject.SetActive(false);
	}
	
	public void Unlocked()
	{
		locked.SetActive(false);
		opened.SetActive(false);
		unlocked.SetActive(true);
		anim.IsPlaying = false;
        particles.gameObject.SetActive(false);
    }
	
	public void Opened(bool force)
	{
		locked.SetActive(false);
		unlocked.SetActive(false);
		opened.SetActive(true);
		if (!force)
		{
			anim.SetNormalizedTime(0);
			anim.IsPlaying = true;
			particles.gameObject.SetActive(true);
		}
		else
		{
			// Forced opening starts the animation near its end with no particles, so an already
			// opened box shows without replaying.
			anim.SetNormalizedTime(0.95f);
			anim.IsPlaying = true;
			particles.gameObject.SetActive(false);
		}	
	}
}
