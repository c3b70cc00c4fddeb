/*
 * Drives one garage stat row: a title, a value text and two horizontal bars, an outer scale bar
 * and an inner fill bar, whose widths grow from zero over about one second. SetCarParam and
 * SetAddonParam turn a CarParam into text and bar widths and pass them to SetFillSize or
 * SetFillPercent, which stop any running bar animation before starting a new one. The static
 * GetCarParams and GetAddonParams build dictionaries of CarParam keyed by stat name: car stats
 * first, then each addon folded into the same dictionary. Repeated flat values are summed and
 * multipliers are multiplied. CarParam keeps a car part and an addon part, with flags telling
 * which were set.
 */
using UnityEngine;
using FreakTruck.UI;
using FreakTruck.Base;
using Alnolix.Unity.Core;
using Alnolix.Utils;
using System.Collections;
using System.Collections.Generic;

namespace FreakTruck.Garage
{
	#region Properties
	
	public class CarParamLine : BaseObject
	{
		public FakeShadowedText titleField;
		public RectTransform titleFieldTransform;
		public FakeShadowedText valueField;
		public RectTransform scaleTransform;
		public RectTransform fillTransform;
		
        /// <summary>
        /// Upper bound for the bar widths that SetCarParam and SetAddonParam set; a third of it is
        /// the baseline width for addon stats.
        /// </summary>
        public float maxScaleSize = 500.0f;
        /// <summary>
        /// Width used for secret addon stats, where the bar and its fill are both drawn at this
        /// size.
        /// </summary>
        public float minFillScaleSize = 250.0f;

		/// <summary>
		/// Handle of the running bar animation, or null; each coroutine clears it when it finishes,
		/// so a finished animation is not passed to EndAction.
		/// </summary>
		private IEnumerator applyScaleSize = null;
		
		/// <summary>
		/// Animates only the outer bar. Like the two setters below, it stops the running animation
		/// first, so two coroutines never write the same sizeDelta.
		/// </summary>
		public void SetScaleSize(float scaleSize)
		{
			if (applyScaleSize != null)
			{
				EndAction(applyScaleSize);
			}
			applyScaleSize = BeginAction(ApplyScaleSize(scaleSize));
		}
		
		/// <summary>
		/// The fill target is scaleSize times percent; for example, 250 and 1.0 give a fill as wide
		/// as the bar.
		/// </summary>
		public void SetFillPercent(float scaleSize, float percent)
		{
			if (applyScaleSize != null)
			{
				EndAction(applyScaleSize);
			}
			applyScaleSize = BeginAction(ApplyFillPercent(scaleSize, percent));
		}
		
		/// <summary>
		/// The fill target is an absolute width, not a fraction of the bar.
		/// </summary>
		public void SetFillSize(float scaleSize, float fillSize)
		{
			if (applyScaleSize != null)
			{
				EndAction(applyScaleSize);
			}
			applyScaleSize = BeginAction(ApplyFillSize(scaleSize, fillSize));
		}
		
		/// <summary>
		/// Hides the fill, resets the bar to zero and eases it to scaleSize; timer counts seconds,
		/// so the run takes about one second at any frame rate.
		/// </summary>
		private IEnumerator ApplyScaleSize(float scaleSize)
		{
			fillTransform.gameObject.SetActive(false);
			Vector2 rect = scaleTransform.sizeDelta;
			rect.x = 0;
			scaleTransform.sizeDelta = rect;
			float lastSize = rect.x;
            float timer = 0f;
            while (timer < 1.0f)
            {
                // Yielding before the first update keeps the bar at zero for one frame;
                // Mathf.SmoothStep clamps t to 1, so the last frame lands exactly on the target
                // even when timer overshoots.
                yield return null;
                timer += Time.deltaTime;
                rect.x = Mathf.SmoothStep(lastSize, scaleSize, timer);
                scaleTransform.sizeDelta = rect;
            }
			applyScaleSize = null;
		}
		
		private IEnumerator ApplyFillPercent(float scaleSize, float percent)
		{
			// Both widths restart at zero, so every call replays the grow animation instead of
			// continuing from the current width.
			Vector2 fillRect = fillTransform.sizeDelta;
			fillRect.x = 0;
			fillTransform.sizeDelta = fillRect;
			float lastFillSize = fillRect.x;
			float fillSize = scaleSize * percent;
			
			fillTransform.gameObject.SetActive(true);
			Vector2 rect = scaleTransform.sizeDelta;
			rect.x = 0;
			scaleTransform.sizeDelta = rect;
			float lastSize = rect.x;
            float timer = 0f;
            while (timer < 1.0f)
            {
                yield return null;
                timer += Time.deltaTime;
                rect.x = Mathf.SmoothStep(lastSize, scaleSize, timer);
                scaleTransform.sizeDelta = rect;
				// The fill eases on the same timer as the bar, so both finish together.
				fillRect.x = Mathf.SmoothStep(lastFillSize, fillSize, timer);
                fillTransform.sizeDelta = fillRect;
            }
			applyScaleSize = null;
		}
		
		private IEnumerator ApplyFillSize(float scaleSize, float fillSize)
		{
			Vector2 fillRect = fillTransform.sizeDelta;
			fillRect.x = 0;
			fillTransform.sizeDelta = fillRect;
			float lastFillSize = fillRect.x;
			
			fillTransform.gameObject.SetActive(true);
			Vector2 rect = scaleTransform.sizeDelta;
			rect.x = 0;
			scaleTransform.sizeDelta = rect;
			float lastSize = rect.x;
            float timer = 0f;
            while (timer < 1.0f)
            {
                yield return null;
                timer += Time.deltaTime;
                rect.x = Mathf.SmoothStep(lastSize, scaleSize, timer);
                scaleTransform.sizeDelta = rect;
				fillRect.x = Mathf.SmoothStep(lastFillSize, fillSize, timer);
                fillTransform.sizeDelta = fillRect;
            }
			applyScaleSize = null;
		}
		
		/// <summary>
		/// Each field gets a rich-text form and a plain form of its text.
		/// </summary>
		private void SetParam(string titleRich, string title, string valueRich, string valueText)
		{
			titleField.SetRichText(titleRich, title);
			// Asks the title text to rebuild its mesh right away instead of at its next update.
			titleField.generalText.ForceMeshUpdate();
			valueField.SetRichText(valueRich, valueText);
		}
		
		/// <summary>
		/// Maps the car's base value to a width of twice that base and scales the actual value by
		/// its ratio to the base; the longer width becomes the bar and the shorter one the fill.
		/// </summary>
		public void SetCarParam(string title, CarParam carParam, float actualValue)
		{
			if (!carParam.IsSecret)
			{
				float originalDefValue = carParam.ValueFromCar;  
				float sizeDefValue = originalDefValue * 2.0f;
				// Example: base 100 and actual 150 give a default width of 200 and an actual width
				// of 300, so SetFillSize(300, 200); an actual of 50 gives a width of 100, so
				// SetFillSize(200, 100).
				float sizeActValue = sizeDefValue * (actualValue / originalDefValue);
				
				if (sizeActValue >= sizeDefValue)
				{
					SetFillSize((sizeActValue < this.maxScaleSize ? sizeActValue : this.maxScaleSize), sizeDefValue);
				}
				else
				{
					SetFillSize((sizeDefValue < this.maxScaleSize ? sizeDefValue : this.maxScaleSize), sizeActValue);
				}
				
				// Shown with no decimals, so 149.6 prints as 150.
				string valueString = actualValue.ToString("f0"); 
				SetParam(title, title, valueString, valueString);
			}
			else
			{
				// A secret stat shows the secret label and no value; no bar call is made, so the
				// bars keep their previous widths.
				string secretString = Variables.GetTextVar("main", "secret1");
				SetParam("<color=#8AFFFF>"+secretString+"</color>", secretString, string.Empty, string.Empty);
			}
		}
		
		private string GetColorCarParamString(CarParam carParam)
		{
			if (float.IsNaN(carParam.ValueFromAddon))
			{
				return string.Empty;
			}else if (carParam.HasAddonValue)
			{
				return GetColorSignFloatString(carParam.ValueFromCar, carParam.IsMultiplier, string.Empty) + "  " +
				       GetColorSignFloatString(carParam.ValueFromAddon, carParam.IsMultiplier, string.Empty);
			}
			else if (carParam.HasCarValue)
			{
				return GetColorSignFloatString(carParam.ValueFromCar, carParam.IsMultiplier, string.Empty); 
			}
			return string.Empty;
		}
		
		private string GetCarParamString(CarParam carParam)
		{		
			if (float.IsNaN(carParam.ValueFromAddon))
			{
				return string.Empty;
			}else if (carParam.HasAddonValue)
			{
				return GetSignFloatString(carParam.ValueFromCar, carParam.IsMultiplier, string.Empty) + "  " +
				       GetSignFloatString(carParam.ValueFromAddon, carParam.IsMultiplier, string.Empty);
			}
			else if (carParam.HasCarValue)
			{
				return GetSignFloatString(carParam.ValueFromCar, carParam.IsMultiplier, string.Empty); 
			}
			return string.Empty;
		}
		
		public void SetAddonParam(string title, CarParam carParam)
		{
			if (!carParam.IsSecret)
			{
				SetParam(title, title, GetColorAddonParamString(carParam), GetAddonParamString(carParam));
				if (carParam.IsMultiplier)
				{
					// A multiplier is drawn against a baseline of one third of maxScaleSize: 0.8
					// shrinks the fill to 133.3 inside a 166.7 bar (with maxScaleSize 500), and
					// 1.5 grows the bar to 250 around a 166.7 fill.
					float maxFill = this.maxScaleSize / 3;
                    float actScale = maxFill;
					if (carParam.ValueFromAddon < 1.0f)
					{
						actScale = maxFill * carParam.ValueFromAddon;
					}
					else
					{
						maxFill = maxFill * carParam.ValueFromAddon;
					}
					// Past 3x the bar is capped, and the fill shrinks to maxScaleSize / value so
					// that fill and bar keep a ratio of 1 to value; 4x gives a bar of 500 and a
					// fill of 125.
					if (maxFill > this.maxScaleSize)
					{
						maxFill = this.maxScaleSize;
						actScale = this.maxScaleSize / carParam.ValueFromAddon;
					}
					SetFillSize(maxFill, actScale);
				}
				else if (float.IsNaN(carParam.ValueFromAddon))
				{
					// A NaN amount marks a flag-like entry (a bonus breaker or an opened skill)
					// with nothing to measure: baseline bar, no fill.
					SetFillSize(this.maxScaleSize / 3, 0); 
				}
				else if (carParam.defaultValue == 0)
				{
					// With no baseline, the bar is one third times the value and there is no fill;
					// value 2 gives 333.3.
					float actScale = (this.maxScaleSize / 3) * carParam.ValueFromAddon;
					SetFillSize((actScale < this.maxScaleSize ? actScale : this.maxScaleSize), 0); 
				}
				else
				{
					float defScale = this.maxScaleSize / 3;
					// The addon adds its ratio to defaultValue on top of a third: with default
					// 100, +50 gives 250, so bar 250 and fill 166.7; -50 gives 83.3, so bar 166.7
					// and fill 83.3.
					float actScale = defScale + defScale * (carParam.ValueFromAddon / carParam.defaultValue);
					if (actScale > defScale)
					{
						SetFillSize((actScale < this.maxScaleSize ? actScale : this.maxScaleSize), (defScale < this.maxScaleSize ? defScale : this.maxScaleSize));
					}
					else
					{
						SetFillSize(defScale < this.maxScaleSize ? defScale :this.maxScaleSize, (actScale < this.maxScaleSize ? actScale : this.maxScaleSize)); 
					}			
				}
			}
			else
			{
				string secretString = Variables.GetTextVar("main", "secret1");
				SetParam("<color=#8AFFFF>"+secretString+"</color>", secretString, "????", "????");
				// Secret addon stat: the fill is as wide as the bar, both at minFillScaleSize.
				SetFillPercent(minFillScaleSize, 1.0f);
			}
		}
		
		private string GetColorAddonParamString(CarParam carParam)
		{		
			// Text appears only when an addon value was set, and a NaN value gives no text.
			if (float.IsNaN(carParam.ValueFromAddon))
			{
				return string.Empty;
			}else if (carParam.HasAddonValue)
			{
				return GetColorSignFloatString(carParam.ValueFromAddon, carParam.IsMultiplier, "+");
			}
			return string.Empty;
		}
		
		private string GetAddonParamString(CarParam carParam)
		{		
			if (float.IsNaN(carParam.ValueFromAddon))
			{
				return string.Empty;
			}else if (carParam.HasAddonValue)
			{
				return GetSignFloatString(carParam.ValueFromAddon, carParam.IsMultiplier, "+");
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Multipliers show as their percent change from 1, truncated to an integer (1.25 gives
		/// 25%, 0.8 gives 20%); flat values use float ToString. A value equal to the neutral one (1
		/// or 0) is gray, a higher one green with signPlus in front, a lower one red.
		/// </summary>
		private string GetColorSignFloatString(float value, bool multiplier, string signPlus)
		{
			float defValue = multiplier ? 1.0f : 0;
			string plusSign = multiplier ? signPlus : signPlus;
			// Flat negatives already carry a minus from ToString, so only multipliers, whose
			// percent is absolute, get an explicit minus.
			string minusSign = multiplier ? "-" : string.Empty;
			string valueString = multiplier ? ((int)(Mathf.Abs(value - 1.0f) * 100)).ToString() + "%" : value.ToString();
			return value == defValue ? "<color=#808080>" + valueString + "</color>" :
			       value > defValue ? "<color=#56FF56>" + plusSign + valueString + "</color>" :
			       "<color=#FF5454>" + minusSign + valueString + "</color>";
		}
		
		/// <summary>
		/// Same formatting as GetColorSignFloatString without the color tags; SetParam gets it as
		/// the plain form.
		/// </summary>
		private string GetSignFloatString(float value, bool multiplier, string signPlus)
		{
			float defValue = multiplier ? 1.0f : 0;
			string plusSign = multiplier ? signPlus : signPlus;
			string minusSign = multiplier ? "-" : string.Empty; 
			string valueString = multiplier ? ((int)(Mathf.Abs(value - 1.0f) * 100)).ToString() + "%" : value.ToString();
			return value == defValue ? valueString :
			       value > defValue ? plusSign + valueString :
			       minusSign + valueString;
		}
		
		private string GetFloatString(float value)
		{
			return value != 0 ? value.ToString("f4").TrimEnd(new char[]{'0'}).TrimEnd(new char[]{'.'}) : "0";
		}
		
		/// <summary>
		/// Health, regeneration and skill charge go in as car values, each with vehicleHealth as
		/// defaultValue; a stat of zero creates no entry.
		/// </summary>
		public static Dictionary<string, CarParam> GetCarParams(PlayerVehicle playerCar)
		{
			Dictionary<string, CarParam> dict = new Dictionary<string, CarParam>();
			TryAddParam(dict, "dur", playerCar.vehicleHealth, false, false, playerCar.vehicleHealth);
			TryAddParam(dict, "regen", playerCar.baseRegeneration, false, false, playerCar.vehicleHealth);
			TryAddParam(dict, "util", playerCar.baseSkillCharge, false, false, playerCar.vehicleHealth);
			return dict;
		} 
		
		/// <summary>
		/// Adds one addon's effects into dict. Flat values add up and multipliers multiply across
		/// addons. Secret values go under a separate key ending in _isSecret, so they never mix
		/// with visible totals. A dur, regen or util key missing from carDict counts as a base
		/// value of 0.
		/// </summary>
		public static void GetAddonParams(Dictionary<string, CarParam> dict, BaseAddon baseAddon, Dictionary<string, CarParam> carDict)
		{
			// Flat addon values use the car's own stat as defaultValue, which SetAddonParam then
			// treats as the baseline for the bar.
			TryAddParam(dict, "dur", baseAddon.addedHealth, baseAddon.isAddedHealthSecret, GetCarValue(carDict, "dur"));
			TryAddParam(dict, "regen", baseAddon.addedRegeneration, baseAddon.isAddedRegenerationSecret, GetCarValue(carDict, "regen"));
			TryAddOrMultiplyParam(dict, "durMult", baseAddon.healthMultiply, baseAddon.isHealthMultiplySecret);
			TryAddOrMultiplyParam(dict, "moneyMult", baseAddon.moneyMultiply, baseAddon.isMoneyMultiplySecret);
			TryAddOrMultiplyParam(dict, "carsMoneyMult", baseAddon.carsMoneyMultiply, baseAddon.isCarsMoneyMultiplySecret);
			TryAddOrMultiplyParam(dict, "heavyMoneyMult", baseAddon.heavyMoneyMultiply, baseAddon.isHeavyMoneyMultiplySecret);
			TryAddOrMultiplyParam(dict, "humanMoneyMult", baseAddon.humanMoneyMultiply, baseAddon.isHumanMoneyMultiplySecret);
			TryAddOrMultiplyParam(dict, "bikeMoneyMult", baseAddon.bikeMoneyMultiply, baseAddon.isBikeMoneyMultiplySecret);
			TryAddOrMultiplyParam(dict, "signMoneyMult", baseAddon.roadSignMoneyMultiply, baseAddon.isRoadSignMoneyMultiplySecret);
			TryAddOrMultiplyParam(dict, "heavyBumpBon", baseAddon.heavySideMoneyMultiply, baseAddon.isHeavySideMoneyMultiplySecret);
			TryAddParam(dict, "freeResu", baseAddon.freeResurrection, baseAddon.isFreeResurrectionSecret, 0);
			TryAddOrMultiplyParam(dict, "diffMult", baseAddon.difficultyAccelMultiply, baseAddon.isDifficultyAccelMultiplySecret);
			// The bonus box count is measured against a default of 1.
			TryAddParam(dict, "platformBonus", baseAddon.addedBonusBoxCount, baseAddon.isAddedBonusBoxCountSecret, 1);
			if (baseAddon.bonusBreaker)
			{
				// NaN != 0, so a NaN amount still creates the entry, and adding to NaN keeps it
				// NaN, so the key acts as a flag.
				TryAddParam(dict, "platformBlocked", float.NaN, baseAddon.isBonusBreakerSecret, 0);
			}
			TryAddOrMultiplyParam(dict, "bonusTimeMult", baseAddon.bonusTimeMutiply, baseAddon.isBonusTimeMutiplySecret);
			TryAddOrMultiplyParam(dict, "startSpeedMult", baseAddon.startSpeedMultiply, baseAddon.isStartSpeedMultiplySecret);
			TryAddOrMultiplyParam(dict, "timeSlow", baseAddon.timeSlowdown, baseAddon.isTimeSlowdownSecret);
			TryAddOrMultiplyParam(dict, "score2Money", baseAddon.fromScoreToMoney, baseAddon.isFromScoreToMoneySecret);
			// Skills that apply to all types share keys ending in 1; the others get per-skill keys
			// prefixed with [sk] and ending with the skill type.
			foreach (BaseAddon.Skillptions skill in baseAddon.addedSkills)
			{
				if (skill.openSkill)
				{
					TryAddParam(dict, "[sk]skillOpen:"+skill.skillType, float.NaN, false, 0);
				}
				if (skill.forAll)
				{
					TryAddParam(dict, "skillCharge1", skill.addedCount, false, GetCarValue(carDict, "util"));
					TryAddParam(dict, "fullCharge1", skill.addedFullCharge, false, 1f);
					TryAddOrMultiplyParam(dict, "skillChargeMult1", skill.chargeMultiply, false);
				}
				else
				{
					TryAddParam(dict, "[sk]skillCharge:"+skill.skillType, skill.addedCount, false, GetCarValue(carDict, "util"));
					TryAddParam(dict, "[sk]fullCharge:"+skill.skillType, skill.addedFullCharge, false, 1f);
					TryAddOrMultiplyParam(dict, "[sk]skillChargeMult:"+skill.skillType, skill.chargeMultiply, false);
				}
			}
		}
		
		private static float GetCarValue(Dictionary<string, CarParam> carDict, string pName)
		{
			CarParam param;
			// Returns 0 for an absent stat, for example a car with no regeneration, because zero
			// stats are never stored.
			return carDict.TryGetValue(pName, out param) ? param.ValueFromCar : 0;
		}
		
		private static void CreateParam(Dictionary<string, CarParam> dict, string pName, bool isSecret, float defValue)
		{
			pName = (isSecret ? pName+"_isSecret" : pName); 
			if (!dict.ContainsKey(pName))
			{
				dict.Add(pName, new CarParam(isSecret, 0, 0, defValue));
			}
		}
		
		/// <summary>
		/// Car overload: fromAddon picks which part receives addValue. An existing entry
		/// accumulates, and the latest call overwrites its defaultValue; a new entry is created
		/// only for a nonzero addValue, so zero contributions leave no key.
		/// </summary>
		private static void TryAddParam(Dictionary<string, CarParam> dict, string pName, float addValue, bool isSecret, bool fromAddon, float defValue)
		{
			pName = (isSecret ? pName+"_isSecret" : pName); 
			CarParam param;
			if (dict.TryGetValue(pName, out param))
			{  
				if (fromAddon)
				{
					dict[pName].ValueFromAddon = dict[pName].ValueFromAddon + addValue;
				}
				else
				{
					dict[pName].ValueFromCar = dict[pName].ValueFromCar + addValue;
				}
				dict[pName].defaultValue = defValue; 
			}
			else if (addValue != 0)
			{
				if (fromAddon)
				{
					dict.Add(pName, new CarParam(isSecret, 0, addValue, defValue));
				}
				else
				{
					dict.Add(pName, new CarParam(isSecret, addValue, 0, defValue));
				}
			}
		}
		
		/// <summary>
		/// Addon-only form of the overload above; it always adds into ValueFromAddon.
		/// </summary>
		private static void TryAddParam(Dictionary<string, CarParam> dict, string pName, float addValue, bool isSecret, float defValue)
		{
			pName = (isSecret ? pName+"_isSecret" : pName); 
			CarParam param;
			if (dict.TryGetValue(pName, out param))
			{  
				dict[pName].ValueFromAddon = dict[pName].ValueFromAddon + addValue;
				dict[pName].defaultValue = defValue; 
			}
			else if (addValue != 0)
			{
				dict.Add(pName, new CarParam(isSecret, 0, addValue, defValue)); 
			}
		}
		
		/// <summary>
		/// Multiplies into an existing entry, so 1.2 then 1.5 gives 1.8; 1.0 is neutral and never
		/// creates an entry or changes one.
		/// </summary>
		private static void TryAddOrMultiplyParam(Dictionary<string, CarParam> dict, string pName, float multValue, bool isSecret, float defValue = 1.0f)
		{
			pName = (isSecret ? pName+"_isSecret" : pName); 
			CarParam param;
			if (dict.TryGetValue(pName, out param))
			{  
				if (multValue != 1.0f)
				{
					dict[pName].ValueFromAddon = dict[pName].ValueFromAddon * multValue;
				}
				dict[pName].defaultValue = defValue;
			}
			else if (multValue != 1.0f)
			{       
				dict.Add(pName, new CarParam(isSecret, 0, multValue, true, defValue));
			}
		}
		
		/// <summary>
		/// One stat: a car part and an addon part, each with a flag that only its property setter
		/// raises, plus defaultValue, which serves as the baseline reference.
		/// </summary>
		public class CarParam
		{
			public float defaultValue;
			protected float valueFromCar;
			protected bool hasCarValue;
			protected float valueFromAddon;
			protected bool hasAddonValue;
			protected bool isMultiplier;
			protected bool isSecret;
			
			public CarParam(bool secret, float fromCar, float fromAddon, float defValue)
			{
				defaultValue = defValue;
				isSecret = secret;
				// A neutral argument (0 here) leaves the matching flag false, so HasCarValue and
				// HasAddonValue report only real contributions.
				if (fromCar != 0)
				{
					ValueFromCar = fromCar;
				}
				if (fromAddon != 0)
				{
					ValueFromAddon = fromAddon;
				}
			}
			
			public CarParam(bool secret, float fromCar, float fromAddon, bool multiplier, float defValue)
			{
				defaultValue = defValue;
				isSecret = secret;
				if (!multiplier)
				{
					if (fromCar != 0)
					{
						ValueFromCar = fromCar;
					}
					if (fromAddon != 0)
					{
						ValueFromAddon = fromAddon;
					}
				}
				else
				{
					// For multipliers, 1.0 is the neutral value instead of 0.
					if (fromCar != 1.0f)
					{
						ValueFromCar = fromCar;
					}
					if (fromAddon != 1.0f)
					{
						ValueFromAddon = fromAddon;
					}
				}
				isMultiplier = multiplier;
			}
			
			public bool IsMultiplier
			{
				get
				{
					return isMultiplier;
				}
			}
			
			public bool IsSecret
			{
				get
				{
					return isSecret;
				}
			}
			
			public bool HasCarValue
			{
				get
				{
					return hasCarValue;
				}
			}
			
			public bool HasAddonValue
			{
				get
				{
					return hasAddonValue;
				}
			}
			
			public float ValueFromCar
			{
				get
				{
					return valueFromCar;
				}
				set
				{
					// Any assignment, including 0 or NaN, marks this part as present.
					valueFromCar = value;
					hasCarValue = true;
				}
			}
			
			public float ValueFromAddon
			{
				get
				{
					return valueFromAddon;
				}
				set
				{
					valueFromAddon = value;
					hasAddonValue = true;
				}
			}
		}
		
	}
	#endregion Properties
}
