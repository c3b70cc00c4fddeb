/*
 * Builds the garage stats panel. When the panel opens, it reads the player vehicle and the addons
 * fitted at active mount points, and folds their effects into health, regeneration and skill
 * utility figures. It then spawns one slot per figure into a scrolling list. Car slots compare
 * each computed value with the vehicle's own parameter to choose a plus or minus line. Addon slots
 * show each addon parameter with the icon of the addon that changed it most. Closing the window
 * destroys every spawned slot, so each opening rebuilds the list from scratch.
 */
using System.Collections.Generic;

using Alnolix.Unity.Core;
using Alnolix.Utils;

using FreakTruck.Base;

using UnityEngine;
using UnityEngine.UI;

namespace FreakTruck.Garage
{
    public class StatsPanel : UIWindow
    {
        public ScrollRect slotsScroll;
        public RectTransform slotsContainer;
        public StatsPanelSlot carSlotPrefab;
        public StatsPanelSlot addonSlotPrefab;
        public BaseGarageButton closeButton;
        /// <summary>
        /// Wires the close button once, when the component wakes, so that reopening the window does
        /// not add the listener again.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            closeButton.button.onClick.AddListener(delegate
            {
                CloseWindow();
            });
        }
        /// <summary>
        /// Starts from the vehicle's base health, regeneration and skill charge, then applies
        /// addons in the order of player.addonLocations. A location counts only if its container is
        /// active and playerAddons holds an addon for its position type.
        /// </summary>
        public override void OpenWindow()
        {
            base.OpenWindow();
            PlayerVehicle player = GarageManager.Current.player;
            PlayerSkills skills = PlayerSkills.GetInstance(GarageManager.Current.playerSkills);
            Dictionary<string, CarParamLine.CarParam> carParams = CarParamLine.GetCarParams(player);
            float health = player.vehicleHealth, regeneration = player.baseRegeneration, utility = player.baseSkillCharge;
            // Collects the charge multipliers of actions that apply to all skills; GetAddedUtility
            // applies it last, after any skill-specific bonus.
            float generalUtilityMult = 1f;
            // Records the skill type of the last action that opened a skill; only that skill's
            // bonus and multiplier reach the utility figure.
            SkillType? activeSkillType = null;
            // Holds skills changed by skill-specific actions, keyed by type, so later addons keep
            // stacking onto the same BaseSkill object.
            Dictionary<SkillType, BaseSkill> skillsUtilityDict = new Dictionary<SkillType, BaseSkill>();
            // Gathers the parameters of all counted addons; each key here becomes one addon slot.
            Dictionary<string, CarParamLine.CarParam> carAddonResultParams = new Dictionary<string, CarParamLine.CarParam>();
            // For each parameter key, keeps the single addon value with the strongest effect;
            // addonResults names the addon that supplied it.
            Dictionary<string, CarParamLine.CarParam> resultParams = new Dictionary<string, CarParamLine.CarParam>();
            Dictionary<string, BaseAddon> addonResults = new Dictionary<string, BaseAddon>();
            foreach(var addonLoc in player.addonLocations)
            {
                if(addonLoc.container.gameObject.activeSelf) {
                    if (GarageManager.Current.playerAddons.TryGetValue(addonLoc.positionType, out BaseAddon baseAddon)) {
                        var newParams = new Dictionary<string, CarParamLine.CarParam>();
                        // newParams holds only this addon's parameters, for the strongest-effect
                        // comparison further down.
                        CarParamLine.GetAddonParams(newParams, baseAddon, carParams);

                        CarParamLine.GetAddonParams(carAddonResultParams, baseAddon, carParams);

                        // Each addon multiplies first and adds second, and later addons act on the
                        // running total. For example, health 100 with healthMultiply 1.5 and
                        // addedHealth 20 gives 100 × 1.5 + 20 = 170, and the next addon starts
                        // from 170.
                        regeneration *= baseAddon.regenerationMultiply;
                        health *= baseAddon.healthMultiply;
                        health += baseAddon.addedHealth;
                        regeneration += baseAddon.addedRegeneration;
                        foreach (var action in baseAddon.addedSkills)
                        {
                            // The first use of a skill type takes the skill from skillsDict; later
                            // uses reuse the object already in skillsUtilityDict, so their effects
                            // compound.
                            if (!skillsUtilityDict.TryGetValue(action.skillType, out BaseSkill skill))
                            {
                                skill = skills.skillsDict[action.skillType];
                            }
                            // All-skill actions change the shared utility and multiplier; other
                            // actions change only their own skill's chargeMult and chargeBonus.
                            if (action.forAll)
                            {
                                generalUtilityMult *= action.chargeMultiply;
                                utility += action.addedCount;
                            }
                            else
                            {
                                skill.chargeMult *= action.chargeMultiply;
                                skill.chargeBonus += action.addedCount;
                                if (!skillsUtilityDict.ContainsKey(action.skillType))
                                    skillsUtilityDict.Add(action.skillType, skill);
                            }
                            // Opening a skill grants addedFullCharge full charges. For example,
                            // addedFullCharge 2 with oneCharge 25 adds 50.
                            if (action.openSkill)
                            {
                                if (action.forAll)
                                {
                                    utility += (action.addedFullCharge * skill.oneCharge);
                                }
                                else
                                {
                                    skill.chargeBonus += action.addedFullCharge * skill.oneCharge;
                                    if (!skillsUtilityDict.ContainsKey(action.skillType))
                                        skillsUtilityDict.Add(action.skillType, skill);
                                }
                                activeSkillType = action.skillType;
                            }
                        }

                        // Decides, per key, which addon's value to keep. A strict greater-than
                        // keeps the earlier addon on ties.
                        foreach (var item in newParams)
                        {
                            if (item.Value.IsMultiplier)
                            {
                                if (resultParams.ContainsKey(item.Key))
                                {
                                    // A multiplier's strength is its distance from 1. An existing
                                    // 1.2 (distance 0.2) is replaced by a new 0.7 (distance 0.3).
                                    float deltaValue = Mathf.Abs(1f - item.Value.ValueFromAddon);
                                    if (deltaValue > Mathf.Abs(1f - resultParams[item.Key].ValueFromAddon))
                                    {
                                        resultParams[item.Key] = item.Value;
                                        addonResults[item.Key] = baseAddon;
                                    }
                                }
                                else
                                {
                                    resultParams.Add(item.Key, item.Value);
                                    addonResults.Add(item.Key, baseAddon);
                                }
                            }
                            else
                            {
                                if (resultParams.ContainsKey(item.Key))
                                {
                                    // An additive value's strength is its absolute size. An
                                    // existing 5 is replaced by a new -8.
                                    float deltaValue = Mathf.Abs(item.Value.ValueFromAddon);
                                    if (deltaValue > Mathf.Abs(resultParams[item.Key].ValueFromAddon))
                                    {
                                        resultParams[item.Key] = item.Value;
                                        addonResults[item.Key] = baseAddon;
                                    }
                                }
                                else
                                {
                                    resultParams.Add(item.Key, item.Value);
                                    addonResults.Add(item.Key, baseAddon);
                                }
                            }
                        }
                    }
                }
            }
            // Unity defers Destroy to the end of the frame, so the skill objects gathered from
            // this instance can still be read by GetAddedUtility below.
            Destroy(skills);
            // The "dur", "regen" and "util" entries must exist in this dictionary, or the indexers
            // below throw.
            Dictionary<string, CarParamLine.CarParam> actualParams =
                CarParamLine.GetCarParams(GarageManager.Current.player);
            SpawnCarSlot("dur", actualParams["dur"], health, Variables.GetTextVar("main", "durInfo"));
            SpawnCarSlot("regen", actualParams["regen"], regeneration, Variables.GetTextVar("main", "regenInfo"));
            SpawnCarSlot("util", actualParams["util"], GetAddedUtility(utility, generalUtilityMult, skillsUtilityDict, activeSkillType), Variables.GetTextVar("main", "utilInfo"));
            foreach (var param in carAddonResultParams)
            {
                // Every key in carAddonResultParams is looked up in addonResults to pick the icon
                // of the addon credited with that parameter.
                SpawnAddonSlot(param.Key, param.Value, addonResults[param.Key]);
            }
            // A normalized position of 1 scrolls the list back to the top.
            slotsScroll.verticalNormalizedPosition = 1f;
        }
        /// <summary>
        /// Returns (utility + active skill chargeBonus) × that skill's chargeMult × utilityMult.
        /// With utility 10, bonus 5, chargeMult 2 and utilityMult 1.5, the result is 45. If there
        /// is no tracked active skill, the result is just 10 × 1.5 = 15.
        /// </summary>
        public static float GetAddedUtility(float utility, float utilityMult, Dictionary<SkillType, BaseSkill> skillsUtility, SkillType? activeSkillType)
        {
            float resultUtility = utility;
            if (activeSkillType != null)
            {
                // A skill opened only by all-skill actions is never added to skillsUtility, so its
                // per-skill bonus is skipped here.
                if(skillsUtility.ContainsKey(activeSkillType.Value))
                {
                    var skill = skillsUtility[activeSkillType.Value];
                    resultUtility += skill.chargeBonus;
                    resultUtility *= skill.chargeMult;
                }
            }
            resultUtility *= utilityMult;
            return resultUtility;
        }
        protected override void OnWindowClosed()
        {
            base.OnWindowClosed();
            // Detaching each child drops childCount at once, so the loop ends even though Destroy
            // itself is deferred until the end of the frame.
            while(slotsContainer.childCount > 0)
            {
                Transform child = slotsContainer.GetChild(0);
                child.gameObject.SetActive(false);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Hides all three lines of the new slot, then shows exactly one. Secret parameters take
        /// priority; otherwise a value below the car's own parameter value shows as minus.
        /// </summary>
        private void SpawnCarSlot(string titleId, CarParamLine.CarParam carParam, float actualValue, string info)
        {
            string title = Variables.GetTextVar("main", titleId);
            StatsPanelSlot newSlot = Instantiate(carSlotPrefab, slotsContainer);
            newSlot.plusParamLine.gameObject.SetActive(false);
            newSlot.minusParamLine.gameObject.SetActive(false);
            newSlot.secretParamLine.gameObject.SetActive(false);
            if (carParam.IsSecret)
            {
                newSlot.secretParamLine.SetCarParam(title, carParam, actualValue);
                newSlot.secretParamLine.gameObject.SetActive(true);
            }
            else
            if (carParam.IsMultiplier)
            {
                if (actualValue < carParam.ValueFromCar)
                {
                    newSlot.minusParamLine.SetCarParam(title, carParam, actualValue);
                    newSlot.minusParamLine.gameObject.SetActive(true);
                }
                else
                {
                    newSlot.plusParamLine.SetCarParam(title, carParam, actualValue);
                    newSlot.plusParamLine.gameObject.SetActive(true);
                }
            }
            else
            {
                // For additive parameters, a NaN value is shown on the minus line.
                if(float.IsNaN(actualValue))
                {
                    newSlot.minusParamLine.SetCarParam(title, carParam, actualValue);
                    newSlot.minusParamLine.gameObject.SetActive(true);
                }
                else
                if (actualValue < carParam.ValueFromCar)
                {
                    newSlot.minusParamLine.SetCarParam(title, carParam, actualValue);
                    newSlot.minusParamLine.gameObject.SetActive(true);
                }
                else
                {
                    newSlot.plusParamLine.SetCarParam(title, carParam, actualValue);
                    newSlot.plusParamLine.gameObject.SetActive(true);
                }
            }
            newSlot.infoField.SetText(info);
            newSlot.gameObject.SetActive(true);
        }
        /// <summary>
        /// Chooses the slot line from the addon value alone. Multipliers below 1 show as minus, and
        /// exactly 1 shows as plus. Additive values show as minus when negative or NaN, and as plus
        /// when zero or above.
        /// </summary>
        private void SpawnAddonSlot(string titleId, CarParamLine.CarParam carParam, BaseAddon baseAddon)
        {
            string title;
            StatsPanelSlot newSlot = Instantiate(addonSlotPrefab, slotsContainer);
            newSlot.plusParamLine.gameObject.SetActive(false);
            newSlot.minusParamLine.gameObject.SetActive(false);
            newSlot.secretParamLine.gameObject.SetActive(false);
            if(carParam.IsSecret)
            {
                // Secret parameters always use the fixed "secret1" title, whatever their key.
                title = Variables.GetTextVar("main", "secret1");
                newSlot.secretParamLine.SetAddonParam(title, carParam);
                newSlot.secretParamLine.gameObject.SetActive(true);
            }
            else
            {
                // A key such as "[sk]abc:xyz" is split into the text key "abc", used as a format
                // string, and the skill id "xyz", whose name fills the format string. The key
                // needs a colon after the prefix, or titleInfo[1] throws.
                if(titleId.StartsWith("[sk]"))
                {
                    string[] titleInfo = titleId.Substring(4).Split(':');
                    title = string.Format(Variables.GetTextVar("main", titleInfo[0]), GameManager.Current.GetSkillName(titleInfo[1]));
                }
                else
                    title = Variables.GetTextVar("main", titleId);
                if (carParam.IsMultiplier)
                {
                    if(carParam.ValueFromAddon < 1f)
                    {
                        newSlot.minusParamLine.SetAddonParam(title, carParam);
                        newSlot.minusParamLine.gameObject.SetActive(true);
                    }
                    else
                    {
                        newSlot.plusParamLine.SetAddonParam(title, carParam);
                        newSlot.plusParamLine.gameObject.SetActive(true);
                    }                        
                }
                else
                {
                    if (float.IsNaN(carParam.ValueFromAddon))
                    {
                        newSlot.minusParamLine.SetAddonParam(title, carParam);
                        newSlot.minusParamLine.gameObject.SetActive(true);
                    }
                    else if (carParam.ValueFromAddon < 0f)
                    {
                        newSlot.minusParamLine.SetAddonParam(title, carParam);
                        newSlot.minusParamLine.gameObject.SetActive(true);
                    }
                    else
                    {
                        newSlot.plusParamLine.SetAddonParam(title, carParam);
                        newSlot.plusParamLine.gameObject.SetActive(true);

                    }
                }
            }
            // The icon comes from the addon credited for this parameter in OpenWindow.
            newSlot.mainIcon.sprite = baseAddon.icon;
            newSlot.gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// Prefab component of one stats row: an icon, three alternative parameter lines and an info
    /// text.
    /// </summary>
    public class StatsPanelSlot : BaseObject
    {
        public Image mainIcon;
        public CarParamLine plusParamLine;
        public CarParamLine minusParamLine;
        public CarParamLine secretParamLine;
        public FreakTruck.UI.FakeShadowedText infoField;
    }
}
