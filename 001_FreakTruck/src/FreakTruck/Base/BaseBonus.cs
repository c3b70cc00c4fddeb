/*
 * Implements timed power-up bonuses. BaseBonus holds the shared data and UI: TryUseBonus refuses
 * while usedBonus is set, StartBonusEffect shows the indicator, FillBonusBar updates it and raises
 * the warning once three or fewer seconds remain, and StopBonus clears usedBonus, cancels the
 * running coroutine and reports the use to missions. NitroBonus claims both usedBonus and its own
 * static current, stops a running WarpBonus, and runs UseBonus as a LevelManager action. That
 * action raises the player's TowardSpeed and counts down in unscaled time while the game is
 * unpaused.
 */
using UnityEngine;
using System.Collections;
using Alnolix.Unity.Sound;

namespace FreakTruck.Base
{
  [System.Serializable]
  public class BaseBonus
  {
    public static BaseBonus usedBonus;

    public BonusType type;
    public int bonusPrice;
    public float priceMultiplier = 1.3f;
    public int maxLevels = 30;
    public Sprite bonusIcon;
    public Texture2D bonusBoxTexture;
    public Color glowColor = Color.white;
    public int chance;
    public AudioClip startSound;
    public AudioClip endSound;

    protected bool isActive;
    internal bool IsActive { get { return isActive; } }

    internal float bonusLevel;
    public virtual void SetBonusLevel(float bonusLevel)
    {
      this.bonusLevel = bonusLevel;
    }

    private GameSound playingEndsound;
    /// <summary>
    /// The base class only checks the shared slot; subclasses are the ones that set usedBonus once
    /// they start.
    /// </summary>
    public virtual bool TryUseBonus()
    {
      if (usedBonus != null)
      {
        return false;
      }
      return true;
    }
    protected IEnumerator useBonusAction;
    public virtual IEnumerator UseBonus()
    {
      yield break;
    }
    public virtual void StartBonusEffect()
    {
      if (startSound != null)
      {
        GameManager.Current.PlayUISoundEffect(startSound);
      }

      LevelManager.Current.bonusIcon.sprite = bonusIcon;
      LevelManager.Current.bonusFill.fillAmount = 1;
      LevelManager.Current.bonusIndicator.gameObject.SetActive(true);
    }
    public virtual void FillBonusBar(float timer, float time)
    {
      float progress = timer / time;
      LevelManager.Current.bonusFill.fillAmount = progress;
      LevelManager.Current.bonusTimeField.SetText(timer.ToString("f0"));

      // The null check starts the warning once; when endSound is null, playingEndsound stays null,
      // so BonusWarning runs again on every later call.
      if (timer <= 3 && playingEndsound == null)
      {
        BonusWarning();
      }
    }
    public virtual void StopBonus()
    {
      isActive = false;
      if (usedBonus == this)
      {
        usedBonus = null;
      }
      if (useBonusAction != null)
      {
        LevelManager.Current.EndAction(useBonusAction);
        useBonusAction = null;
      }

      if (playingEndsound != null)
      {
        playingEndsound.DestroyGameSound();
        playingEndsound = null;
      }

      LevelManager.Current.bonusIndicator.gameObject.SetActive(false);
      LevelManager.Current.bonusWarning.gameObject.SetActive(false);

      // Missions are told about the bonus only while the game is not over: every daily mission in
      // free mode, otherwise the single campaign mission.
      if (!LevelManager.Current.isGameOver)
      {
        if (LevelManager.Current.freeMode)
        {
          foreach (BaseMission mission in LevelManager.dailyMissions)
          {
            mission.OnBonusUsed(this);
          }
        }
        else
        {
          LevelManager.campaignMission.OnBonusUsed(this);
        }
      }
    }
    public virtual void BonusWarning()
    {
      if (endSound != null)
      {
        playingEndsound = GameManager.Current.PlayUISoundEffect(endSound, -1 /*No need to find free channel - it last sometimes*/);
      }

      LevelManager.Current.bonusWarning.gameObject.SetActive(true);
    }
  }

  [System.Serializable]
  public class NitroBonus : BaseBonus
  {
    internal static NitroBonus current;

    public NitroBonus()
    {
      type = BonusType.Nitro;
    }

    public DelayEffect skillEffect;
    public AudioClip nitroSound;
    protected float time;

    [Range(1f, 2f)]
    public float speedUp = 1.4f;

    [Header("Upgrades")]
    public float minTime = 5;
    public float timeMultiplier = 1.034f;

    /// <summary>
    /// Starting from minTime, multiplies the time by timeMultiplier once per 0.1 step while i ≤
    /// bonusLevel. Example: level 0 gives one step, 5 × 1.034 = 5.17, which is then scaled by the
    /// player's bonusTimeMutiply.
    /// </summary>
    public override void SetBonusLevel(float bonusLevel)
    {
      base.SetBonusLevel(bonusLevel);

      float i = 0;
      time = minTime;
      while (i <= bonusLevel)
      {
        i += 0.1f;
        time *= timeMultiplier;
      }
      time *= LevelManager.Current.player.bonusTimeMutiply;

    }
    public override bool TryUseBonus()
    {
      if (current != null)
      {
        return false;
      }
      if (!base.TryUseBonus())
      {
        return false;
      }

      // A running warp bonus is stopped so its effect does not overlap with nitro.
      if (WarpBonus.current != null)
      {
        WarpBonus.current.StopBonus();
      }

      usedBonus = this;

      current = this;

      useBonusAction = LevelManager.Current.BeginAction(UseBonus());

      return true;
    }
    public override IEnumerator UseBonus()
    {
      StartBonusEffect();

      if (skillEffect != null)
      {
        LevelManager.Current.ShowDelayEffect(skillEffect, LevelManager.Current.playerPos);
      }
      GameManager.Current.PlayUISoundEffect(nitroSound);
      LevelManager.Current.StartBonusGlow(new Color(1, 0.5f, 0), 1.5f);

      PlayerVehicle player = LevelManager.Current.player; 

      ParticleSystem.EmissionModule em = player.nitroSmoke.emission;
      em.enabled = true;

      // The speed before the boost is saved so StopBonus can restore it; for example, with speedUp
      // 1.4, a speed of 20 becomes 28 and later returns to 20.
      defSpeed = player.TowardSpeed;
      player.TowardSpeed *= speedUp;

      float timer = time;
      while (timer > 0)
      {
        // Leaving the loop early in a script scene still reaches StopBonus, so the speed and
        // effects are restored.
        if (LevelManager.Current.IsScriptScene) break;

        // The timer only runs down when no pause states are active, and it uses unscaled time so
        // time slowdown does not stretch the bonus.
        if (LevelManager.Current.pauseStates.Count == 0)
        {
          timer -= Time.unscaledDeltaTime;
        }
        FillBonusBar(timer, time);

        yield return null;
      }

      StopBonus();
    }
    private float defSpeed;
    /// <summary>
    /// The base call clears usedBonus and cancels the coroutine before the speed and smoke are
    /// restored. current is cleared last, which lets a new nitro start.
    /// </summary>
    public override void StopBonus()
    {
      base.StopBonus();

      LevelManager.Current.StopBonusGlow();

      PlayerVehicle player = LevelManager.Current.player; 
      player.TowardSpeed = defSpeed;

      ParticleSystem.EmissionModule em = player.nitroSmoke.emission;
      em.enabled = false;

      current = null;
    }
  }
}
