/*
 * Holds a skill's charge and draws it as a stack of on-screen bars. InitSkillScales lays out one
 * bar per full charge from the LevelManager's bar prefab and stores the values to show. AddCharge
 * and TryUseSkill change the charge and store new values through SetScalesValues, and RedrawScales
 * turns the last stored values into bar fill amounts and colors. The static fields are shared by
 * every skill, so only one skill's values are held at a time. TryUseSkill starts the UseSkill
 * coroutine that subclasses override, and the subclasses here end it by calling StopSkill, which
 * reports the use to statistics and missions.
 */
using System;

namespace FreakTruck.Base
{
    [Serializable]
    public class BaseSkill
    {
        /// <summary>
        /// Set by TryUseSkill and cleared by StopSkill only when it still points at the same skill.
        /// </summary>
        public static BaseSkill usedSkill;

        public SkillType type;
        /// <summary>
        /// Charge spent per use; AddCharge also counts whole multiples of it to decide when to play
        /// the one-charge sound.
        /// </summary>
        public float oneCharge = 20f;
        public UnityEngine.Sprite icon;

        /// <summary>
        /// Shared by all skills and added to chargeBonus before the multipliers, so the cap is
        /// (chargeBonus + globalChargeBonus) * chargeMult * globalChargeMult, e.g. (50 + 10) * 1 *
        /// 1 = 60.
        /// </summary>
        internal static float globalChargeBonus;
        internal float chargeBonus;
        internal float charge = 1f;
        internal float chargeMult = 1f;

        internal static float globalChargeMult = 1f;

        internal static float globalScoreBonus;
        internal float scoreBonus;

        /// <summary>
        /// Scales every amount passed to AddCharge; InitSkillScales multiplies it by maxCharge /
        /// 100 and halves it again when the cap had to be raised to one charge.
        /// </summary>
        internal float addChargeMultiply = 1f;
        /// <summary>
        /// Set by InitSkillScales when the computed cap was below one charge and chargeBonus was
        /// raised to reach it.
        /// </summary>
        internal bool lessThanOneCharge;

        protected bool isActive = false;

        internal bool IsActive
        {
            get
            {
                return isActive;
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: value fields are copied, while references such as
        /// icon and any subclass prefab fields stay shared with the source.
        /// </summary>
        public static T Clone<T>(T source) where T : BaseSkill
        {
            return (T)source.MemberwiseClone();
        }

        /// <summary>
        /// Smallest oneCharge among the player's skills; each bar's height is scaled relative to
        /// it.
        /// </summary>
        static float smallestSkillCharge;
        /// <summary>
        /// Values stored by SetScalesValues and read by RedrawScales, so nothing new is drawn until
        /// RedrawScales runs after them.
        /// </summary>
        static float lastUpdatedCharge;
        static float lastUpdatedOneCharge;
        static float lastUpdatedMaxCharge;

        /// <summary>
        /// Builds the bar stack starting from lm.skillBarFirst; with a null skill it draws a single
        /// bar for 80 charge with zero charge shown. Every bar is appended to lm.activeSkillBars,
        /// whose order RedrawScales relies on.
        /// </summary>
        public static void InitSkillScales(BaseSkill baseSkill)
        {
            LevelManager lm = LevelManager.Current;
            smallestSkillCharge = float.MaxValue;
            foreach (var item in lm.playerSkills.skillsDict)
            {
                if (item.Value.oneCharge < smallestSkillCharge)
                {
                    smallestSkillCharge = item.Value.oneCharge;
                }
            }

            float oneSkillCharge = baseSkill != null ? baseSkill.oneCharge : 80f;
            float maxCharge = baseSkill != null ? (baseSkill.chargeBonus + globalChargeBonus) * baseSkill.chargeMult * globalChargeMult : 0f;
            var bar = lm.skillBarFirst;

            // Example: a cap of 50 turns a multiplier of 1 into 0.5, so each point passed to
            // AddCharge adds half a point.
            if (baseSkill != null) baseSkill.addChargeMultiply *= maxCharge / 100f;

            // Cap below one charge: chargeBonus is raised so the cap equals oneCharge. With
            // oneCharge 80, chargeBonus 40 and both multipliers 1, maxCharge is 40, chargeBonus
            // becomes 80, addChargeMultiply goes to 0.4 and then 0.2, and a single red bar is
            // drawn. A null skill also lands here, since its maxCharge is 0.
            if (maxCharge < oneSkillCharge)
            {
                if (baseSkill != null)
                {
                    baseSkill.chargeBonus += (oneSkillCharge - maxCharge) / (baseSkill.chargeMult * globalChargeMult);
                    baseSkill.addChargeMultiply *= 0.5f;
                    baseSkill.lessThanOneCharge = true;
                }
                maxCharge = oneSkillCharge;
                // Height is scaled by the bar's share of the smallest skill charge but never
                // shrinks below the prefab height.
                bar.minBarSize = bar.barTransform.sizeDelta.y;
                bar.maxFillCharge = oneSkillCharge;
                bar.barTransform.sizeDelta = new UnityEngine.Vector2(bar.barTransform.sizeDelta.x, UnityEngine.Mathf.Max(bar.minBarSize, bar.minBarSize * (bar.maxFillCharge / smallestSkillCharge)));
                bar.fullColor = UnityEngine.Color.red;
                lm.activeSkillBars.Add(bar);
            }
            else
            {
                // One bar per oneCharge step, with the last bar holding the remainder. With
                // oneCharge 20 and a cap of 50 the bars hold 20, 20 and 10, and the last is red
                // because it is less than a full charge.
                for (float i = 0f; i < maxCharge; i += oneSkillCharge)
                {
                    // Read before resizing, so for new instances this is the prefab's height.
                    bar.minBarSize = bar.barTransform.sizeDelta.y;
                    float maxF = i + oneSkillCharge;
                    if (maxF >= maxCharge)
                    {
                        bar.maxFillCharge = maxCharge - i;
                        bar.barTransform.sizeDelta = new UnityEngine.Vector2(bar.barTransform.sizeDelta.x, UnityEngine.Mathf.Max(bar.minBarSize, bar.minBarSize * (bar.maxFillCharge / smallestSkillCharge)));
                        if (bar.maxFillCharge < oneSkillCharge) bar.fullColor = UnityEngine.Color.red;
                        lm.activeSkillBars.Add(bar);
                    }
                    else
                    {
                        bar.maxFillCharge = oneSkillCharge;
                        bar.barTransform.sizeDelta = new UnityEngine.Vector2(bar.barTransform.sizeDelta.x, UnityEngine.Mathf.Max(bar.minBarSize, bar.minBarSize * (bar.maxFillCharge / smallestSkillCharge)));
                        lm.activeSkillBars.Add(bar);
                        var anchorPos = bar.barTransform.anchoredPosition;
                        // Each next bar is placed above the current one; the gap after the first
                        // bar uses firstSkillBarInterval and later gaps use
                        // secondSkillBarInterval.
                        anchorPos.y += bar.barTransform.sizeDelta.y + (bar == lm.skillBarFirst ? lm.firstSkillBarInterval : lm.secondSkillBarInterval);
                        bar = UnityEngine.Object.Instantiate(lm.skillBarPref, lm.skillBarPref.barTransform.parent);
                        bar.barTransform.anchoredPosition = anchorPos;
                        bar.gameObject.SetActive(true);
                    }
                }
            }

            // The background is stretched to the top edge of the last bar.
            lm.skillBarBg.sizeDelta = new UnityEngine.Vector2(lm.skillBarBg.sizeDelta.x, bar.barTransform.anchoredPosition.y + bar.barTransform.sizeDelta.y);
            if (baseSkill != null)
            {
                // The cap is recomputed here because chargeBonus may have been raised above.
                SetScalesValues(baseSkill.charge, oneSkillCharge, (baseSkill.chargeBonus + globalChargeBonus) * baseSkill.chargeMult * globalChargeMult);
            }
            else
            {
                SetScalesValues(0f, oneSkillCharge, oneSkillCharge);
            }
        }

        /// <summary>
        /// Adds charge scaled by addChargeMultiply, clamps it to the cap, plays sounds and a signal
        /// when a charge boundary is crossed, and reports to missions. fromLevelStart only
        /// suppresses the sounds and the signal.
        /// </summary>
        public virtual void AddCharge(float value, bool fromLevelStart)
        {
            float lastCharge = charge;
            int lastChargeValue = UnityEngine.Mathf.FloorToInt(lastCharge / oneCharge);

            value *= addChargeMultiply;

            // An active NitroBonus triples the gain; otherwise an active ShellBonus makes the call
            // return with no change and no mission report.
            if (NitroBonus.current != null) value *= 3f;
            else if (ShellBonus.current != null) return;

            charge += value;
            float maxCharge = (chargeBonus + globalChargeBonus) * chargeMult * globalChargeMult;
            if (charge >= maxCharge)
            {
                // value is cut to the amount actually added, so missions see 5, not 15, when a
                // charge of 45 plus 15 hits a cap of 50.
                value -= charge - maxCharge;
                charge = maxCharge;
                // Both sounds play only if charge really rose, so adding to an already full skill
                // is silent.
                if (lastCharge != charge && !fromLevelStart)
                {
                    GameManager.Current.PlayUISoundEffect(LevelManager.Current.skillOneCharge, 0);
                    GameManager.Current.PlayUISoundEffect(LevelManager.Current.skillFullCharge, 0);
                    LevelManager.Current.BeginAction(LevelManager.Current.PlaySkillSignal());
                }
            }
            else if (lastChargeValue < UnityEngine.Mathf.FloorToInt(charge / oneCharge))
            {
                // Reached when the floor of charge / oneCharge rose, e.g. with oneCharge 20 a
                // charge going from 15 to 25 moves from 0 to 1 whole charges.
                if (!fromLevelStart)
                {
                    GameManager.Current.PlayUISoundEffect(LevelManager.Current.skillOneCharge, 0);
                    LevelManager.Current.BeginAction(LevelManager.Current.PlaySkillSignal());
                }
            }

            // In free mode every daily mission is told, otherwise only the campaign mission. The
            // third argument is the charge counted in charges, e.g. 25 / 20 = 1.25.
            if (LevelManager.Current.freeMode)
            {
                foreach (var item in LevelManager.dailyMissions)
                {
                    item.OnPlayerSkillCharged(this, maxCharge, charge / oneCharge, value);
                }
            }
            else
            {
                LevelManager.campaignMission.OnPlayerSkillCharged(this, maxCharge, charge / oneCharge, value);
            }

            SetScalesValues(charge, oneCharge, (chargeBonus + globalChargeBonus) * chargeMult * globalChargeMult);
        }

        /// <summary>
        /// Bar i measures its fill from i * oneCharge, so each bar shows the part of the charge
        /// that falls inside its own step.
        /// </summary>
        internal static void RedrawScales()
        {
            var lm = LevelManager.Current;
            UnityEngine.Color cyan = UnityEngine.Color.cyan;
            UnityEngine.Color progressBlueColor = new UnityEngine.Color(0.68f, 0.68f, 0.68f);
            for (int i = 0; i < lm.activeSkillBars.Count; i++)
            {
                float from = i * lastUpdatedOneCharge;
                float to = from + lastUpdatedOneCharge;

                if (to >= lastUpdatedMaxCharge)
                {
                    to = lastUpdatedMaxCharge;
                }

                var bar = lm.activeSkillBars[i];
                var barRT = bar.fillImage.rectTransform;
                // With oneCharge 20 and charge 45, bar 0 gets 45 / 20, bar 1 gets 25 / 20 and bar
                // 2 gets 5 / 20 = 0.25. Unity clamps fillAmount to 0..1, so the first two show
                // fullColor and the third shows progressColor.
                bar.fillImage.fillAmount = (lastUpdatedCharge - from) / bar.maxFillCharge;
                bar.fillImage.color = bar.fillImage.fillAmount >= 1 ? bar.fullColor : bar.progressColor;
            }
        }

        internal static void SetScalesValues(float charge, float oneCharge, float maxCharge)
        {
            lastUpdatedCharge = charge;
            lastUpdatedOneCharge = oneCharge;
            lastUpdatedMaxCharge = maxCharge;
        }

        /// <summary>
        /// Needs at least one full charge; it spends that charge, marks the skill active and runs
        /// UseSkill through LevelManager.BeginAction.
        /// </summary>
        public virtual bool TryUseSkill()
        {
            if (charge < oneCharge) return false;
            usedSkill = this;
            isActive = true;
            charge -= oneCharge;

            SetScalesValues(charge, oneCharge, (chargeBonus + globalChargeBonus) * chargeMult * globalChargeMult);
            LevelManager.Current.BeginAction(UseSkill());
            return true;
        }

        public virtual System.Collections.IEnumerator UseSkill()
        {
            yield break;
        }

        /// <summary>
        /// Statistics and mission reports are skipped once the game is over, so a skill ending
        /// after game over is not counted as used.
        /// </summary>
        public virtual void StopSkill()
        {
            isActive = false;
            if (usedSkill == this) usedSkill = null;
            if (!LevelManager.Current.isGameOver)
            {
                GameStatistic.AddUsedSkill(type, 1);
                if (LevelManager.Current.freeMode)
                {
                    foreach (var item in LevelManager.dailyMissions)
                    {
                        item.OnSkillUsed(this);
                    }
                }
                else
                {
                    LevelManager.campaignMission.OnSkillUsed(this);
                }
            }
        }

    }
}
