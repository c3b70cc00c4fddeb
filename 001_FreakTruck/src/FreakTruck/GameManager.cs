/*
 * Keeps the game running across scene loads as a lazily created singleton. It stores player
 * progress in PlayerPrefs, runs bonus-crate opening and reward screens, owns shared windows, music
 * and effects, and handles scene changes behind a loading screen plus game-service and purchase
 * setup. Saved values pass through the self-inverse Encrypt/Decrypt shift. Lists are stored as
 * comma-terminated strings and maps as "key:value," pairs, keyed per car by the car id plus a
 * suffix. Crates flow through ShowKitBoxWindow, then OpenBonisKit or OpenCell (which save rewards
 * first), then ShowBonusKitRewards and CloseBonusKitBox. Long tasks run through BeginAction, with
 * one IEnumerator field per task so a newer request can cancel the older one.
 */
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Text;
using System;
using System.Text.RegularExpressions;
using FreakTruck.Base;
using FreakTruck.MainScene;
using FreakTruck.Garage;
using FreakTruck.Social;
using FreakTruck.UI;
using Alnolix.Utils;
using Alnolix.Unity.Core;
using Alnolix.Unity.Sound;
using NativeServicesUtils;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;


namespace FreakTruck
{
    /// <summary>
    /// BeginAction and EndAction come from BaseObject and are used here to start and cancel
    /// IEnumerator tasks. The static members work without an instance except where they go through
    /// Current.
    /// </summary>
    public class GameManager : BaseObject
    {
        #region BASE_VARS

        /// <summary>
        /// created turns true once Current has instantiated the prefab. From then on Current
        /// returns the stored instance without checking it again.
        /// </summary>
        private static bool created = false;
        private static GameManager current;

        #endregion

        #region BASE_FUNCS

        #region Classes

        /// <summary>
        /// Repeat rule for a special offer. None keeps only the single window built from startTime.
        /// The other values move that window forward by a week, a month, a year or
        /// customDaysInterval days until it covers or passes the present moment.
        /// </summary>
        [Serializable]
        public enum SpecialOfferInterval
        {
            None,
            Week,
            Month,
            Year,
            CustomDays
        }

        /// <summary>
        /// Inspector-configured purchase offer. CheckAndUpdateOffer turns the configured start,
        /// duration, repeat rule and store state into offerEnable, a concrete window in startDate
        /// and endDate, and the price to display.
        /// </summary>
        [Serializable]
        public class SpecialOffer
        {
            /// <summary>
            /// Store product id. It is looked up with ServiceManager.TryGetProductFromID and also
            /// registered as a consumable product in Initiate, where Dictionary.Add throws on a
            /// repeat. It must therefore differ from every spanner pack id and every other offer
            /// id.
            /// </summary>
            public string serviceID = "spec1";
            /// <summary>
            /// FindCurrentSpecialOffer picks the active offer with the highest priority. When two
            /// active offers tie, the later array entry wins.
            /// </summary>
            public int priority = 1;
            public SpecialOfferInterval interval;

            public SpecialOffer()
            {

            }

            /// <summary>
            /// Start of the first window. It behaves as UTC because CheckAndUpdateOffer compares it
            /// with DateTime.UtcNow, and DateTime comparison ignores the Kind of either value.
            /// </summary>
            public SpecialOfferSlot.SpecialOfferDate startTime = new SpecialOfferSlot.SpecialOfferDate
            {
                year = 2017,
                month = 10,
                days = 21,
                hours = 0,
                minutes = 0
            };
            /// <summary>
            /// Window length in hours. endDate is startDate plus this value, so 48 gives a two-day
            /// window.
            /// </summary>
            public float durationInHours = 48f;
            public float discount = 0.8f;
            [Space]
            public SpecialOfferSlot.SpecialCrates[] crates =
            {
                new SpecialOfferSlot.SpecialCrates(){type = BonusKitType.Diamond, amount = 1}
            };

            /// <summary>
            /// Step in days used by CustomDays. It must be positive, because the repeat loop ends
            /// only once a shifted window starts after now or contains now.
            /// </summary>
            public int customDaysInterval = 7;
            public uint money;
            public uint spanners;

            /// <summary>
            /// Inspector switch. When false, offerEnable is false whatever the dates or the store
            /// state are.
            /// </summary>
            public bool isActive = true;

            /// <summary>
            /// Result of CheckAndUpdateOffer. It is true only when isActive is set, the store
            /// product exists and is purchasable, and now lies strictly inside the original window
            /// or a shifted one.
            /// </summary>
            internal bool offerEnable = true;
            /// <summary>
            /// Reset to the fallback on every check and replaced by the localized store price only
            /// when the product can be bought.
            /// </summary>
            internal decimal price = 250;
            internal string isoCurrencyCode = "RUB";

            /// <summary>
            /// After CheckAndUpdateOffer these hold the active window when the offer is on. When it
            /// is off they hold the first shifted window that starts after now, or the original
            /// window when no repeat rule applies. now is the UTC time of that check.
            /// </summary>
            internal DateTime startDate;
            internal DateTime endDate;
            internal DateTime now;

            internal void CheckAndUpdateOffer()
            {
                // Rebuilt from startTime on every call, so repeated calls do not add up the shifts
                // made by the loops below.
                startDate = new DateTime(startTime.year, startTime.month, startTime.days, startTime.hours, startTime.minutes, 0);
                endDate = startDate.AddHours((double)durationInHours);

                // Fallback values are restored before the lookup, so a product that has become
                // unavailable does not keep an earlier store price.
                price = 250;
                isoCurrencyCode = "RUB";

                offerEnable = isActive;

                // A null product is handled like an unavailable one: the offer is disabled and the
                // fallback price stays.
                var product = ServiceManager.TryGetProductFromID(serviceID);

                if (product == null || product.availableToPurchase == false)
                {
                    offerEnable = false;
                }
                else
                {
                    price = product.metadata.localizedPrice;
                    isoCurrencyCode = product.metadata.isoCurrencyCode;
                }
                // The date checks below run only if the store check left the offer enabled.
                now = DateTime.UtcNow;
                if (offerEnable)
                {
                    // Both bounds are strict: at exactly startDate or endDate the original window
                    // does not count as active.
                    if (now > startDate && now < endDate)
                    {
                        offerEnable = true;
                    }
                    else
                    {
                        offerEnable = false;
                    }

                    // When the original window is over, or has not begun yet, a repeat rule walks
                    // the window forward step by step.
                    if(interval != SpecialOfferInterval.None && offerEnable == false)
                    {
                        switch (interval)
                        {
                            case SpecialOfferInterval.Week:
                                // Each pass moves both ends by seven days. If the new start is
                                // after now, the next window is still ahead and the offer stays
                                // off. If now is before the new end, now falls inside the window.
                                // Example: window at day 0 hour 0 for 48 hours, now at day 8 hour
                                // 12. The first shift gives day 7 to day 9, the start is before
                                // now and now is before the end, so the offer turns on. If now is
                                // before the original start, the first shift already lands after
                                // now and the loop stops.
                                while (true)
                                {
                                    startDate = startDate.AddDays(7.0);
                                    endDate = endDate.AddDays(7.0);

                                    if (startDate > now)
                                    {
                                        break;
                                    }
                                    else if(now < endDate)
                                    {
                                        offerEnable = true;
                                        break;
                                    }
                                }
                                break;
                            // Same walk, one calendar month per step. AddMonths keeps the day of
                            // the month where it exists and otherwise clamps it to the last day of
                            // the shorter month.
                            case SpecialOfferInterval.Month:
                                while (true)
                                {
                                    startDate = startDate.AddMonths(1);
                                    endDate = endDate.AddMonths(1);

                                    if (startDate > now)
                                    {
                                        break;
                                    }
                                    else if (now < endDate)
                                    {
                                        offerEnable = true;
                                        break;
                                    }
                                }
                                break;
                            // Same walk, one calendar year per step.
                            case SpecialOfferInterval.Year:
                                while (true)
                                {
                                    startDate = startDate.AddYears(1);
                                    endDate = endDate.AddYears(1);

                                    if (startDate > now)
                                    {
                                        break;
                                    }
                                    else if (now < endDate)
                                    {
                                        offerEnable = true;
                                        break;
                                    }
                                }
                                break;
                            // Same walk in steps of customDaysInterval days. With 3, a window
                            // starting on day 0 repeats on day 3, day 6 and so on.
                            case SpecialOfferInterval.CustomDays:
                                while (true)
                                {
                                    startDate = startDate.AddDays(customDaysInterval);
                                    endDate = endDate.AddDays(customDaysInterval);

                                    if (startDate > now)
                                    {
                                        break;
                                    }
                                    else if (now < endDate)
                                    {
                                        offerEnable = true;
                                        break;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inspector entry for a location, found by id through GetLocationFromID.
        /// </summary>
        [Serializable]
        public class GameLocation
        {
            public string id;
            public string name;
            public Sprite icon;
            public ColorSchemeType[] colorSchemes;

            public GameLocation()
            {

            }
        }

        /// <summary>
        /// Inspector entry for a player car. carName and carIcon fill the unlock and reward
        /// windows, and GetCarFromID matches carId against the ids kept in PlayerPrefs.
        /// </summary>
        [Serializable]
        public class PlayerCarItem
        {
            public string carId;
            public string carName;
            public Sprite carIcon;
            public int starsForOpen = 12;

            public PlayerCarItem()
            {

            }
        }

        /// <summary>
        /// In-app spanner pack. Initiate registers packId as a consumable product, and
        /// OnBuySpannersPack credits spanners after a successful purchase.
        /// </summary>
        [Serializable]
        public class SpannerPackItem
        {
            public string packId;
            public int spanners = 1;
            public float price = 0.99f;
            public bool enabled = true;

            /// <summary>
            /// Set by the purchase-init callback in Initiate to the store price with two decimals,
            /// a space and the currency code. It stays null if that setup fails or times out.
            /// </summary>
            internal string localizedPrice;

            public SpannerPackItem()
            {

            }
        }

        /// <summary>
        /// One parts reward waiting to be shown. data names the car item, added is how many parts
        /// this kit gave, and parts is the saved total after adding, capped at the item's
        /// partsToOpen.
        /// </summary>
        private class ShowAddonInfo
        {
            public CarItemsInfo.SearchAddonData data;
            public int added;
            public int parts;

            internal Sprite itemIcon;
            internal string itemTitle;

            /// <summary>
            /// Loads the skin or addon asset from the car's Skins or addons folder to get its icon
            /// and title. It runs just before display, and the asset must exist, or reading its
            /// properties throws.
            /// </summary>
            public void Init()
            {
                if (data.isSkin)
                {
                    var item = Resources.Load<BaseSkin>(ContentPath + "PlayerCars/" + data.carId + "/Skins/" + data.name);
                    itemIcon = item.icon;
                    itemTitle = item.skinName;
                }
                else
                {
                    var item = Resources.Load<BaseAddon>(ContentPath + "PlayerCars/" + data.carId + "/addons/" + data.name);
                    itemIcon = item.icon;
                    itemTitle = item.title;
                }
            }
        }


        #endregion

        #region Play settings

        /// <summary>
        /// Fallback car, used when nothing is saved or when the saved car's asset is missing.
        /// </summary>
        internal static string DefaultPlayerCarID
        {
            get
            {
                return "Car1";
            }
        }

        /// <summary>
        /// FirstLevelPlayerXP and LevelXPMultiply define the level curve: reaching level n takes
        /// FirstLevelPlayerXP * LevelXPMultiply^(n-1) more XP than reaching level n-1.
        /// </summary>
        internal static float FirstLevelPlayerXP
        {
            get
            {
                return 1000.0f;
            }
        }

        internal static float LevelXPMultiply
        {
            get
            {
                return 1.1f;
            }
        }

        /// <summary>
        /// Total XP needed to reach levelNum, found by summing the geometric steps. Example: level
        /// 3 needs 1000 + 1100 + 1210 = 3310. Level 0 and negative levels give 0.
        /// </summary>
        public static float GetXPOfPlayerLevel(int levelNum)
        {
            float result = 0;

            for(int i = 0; i < levelNum; i++)
            {
                result = result + FirstLevelPlayerXP * Mathf.Pow(LevelXPMultiply, i);
            }

            return result;
        }

        /// <summary>
        /// Inverse of GetXPOfPlayerLevel. It adds step after step until the running total reaches
        /// xp, then steps back one level if the total overshot. Example: xp 1500 produces totals
        /// 1000 and 2100, leaving i = 2; since 2100 &gt; 1500 the result is level 1. An xp of 0 or
        /// less returns 0.
        /// </summary>
        public static int GetLevelOfPlayerXP(float xp)
        {
            float totalXP = 0;
            int i = 0;

            while(totalXP < xp)
            {
                totalXP = totalXP + FirstLevelPlayerXP * Mathf.Pow(LevelXPMultiply, i);
                i++;
            }

            return totalXP > xp ? i - 1 : i;
        }

        /// <summary>
        /// Splits total XP into the current level, the next level, both XP thresholds and the
        /// fraction between them. Example: 1500 XP gives level 1, thresholds 1000 and 2100, and
        /// progress 500 / 1100 ≈ 0.45.
        /// </summary>
        public static void GetPlayerXPData(float currentXP, out int currentLevel, out int nextLevel, out float currentLevelXP, out float nextLevelXP, out float currentProgress)
        {
            currentLevel = GetLevelOfPlayerXP(currentXP);
            currentLevelXP = GetXPOfPlayerLevel(currentLevel);

            nextLevel = currentLevel + 1;
            nextLevelXP = GetXPOfPlayerLevel(nextLevel);

            currentProgress = (currentXP - currentLevelXP) / (nextLevelXP - currentLevelXP);
        }

        /// <summary>
        /// Same computation without returning the two thresholds.
        /// </summary>
        public static void GetPlayerXPData(float currentXP, out int currentLevel, out int nextLevel, out float currentProgress)
        {
            currentLevel = GetLevelOfPlayerXP(currentXP);
            var currentLevelXP = GetXPOfPlayerLevel(currentLevel);

            nextLevel = currentLevel + 1;
            var nextLevelXP = GetXPOfPlayerLevel(nextLevel);

            currentProgress = (currentXP - currentLevelXP) / (nextLevelXP - currentLevelXP);
        }

        /// <summary>
        /// Selected car. The key is a fixed literal and only the value goes through Encrypt. With
        /// nothing stored the getter returns DefaultPlayerCarID without saving it; the setter saves
        /// immediately.
        /// </summary>
        internal static string PlayerCarID
        {
            get
            {
                string str = PlayerPrefs.GetString(("jrb5676jrb5676"), string.Empty);

                if (string.IsNullOrEmpty(str))
                    return DefaultPlayerCarID;

                return Decrypt(str);
            }
            set
            {
                PlayerPrefs.SetString(("jrb5676jrb5676"), Encrypt(value));
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Loads the car prefab synchronously from the car's folder under ContentPath. If that
        /// asset is missing, carId is switched to the default so the caller learns which car it
        /// actually received.
        /// </summary>
        internal static PlayerVehicle LoadPlayerCar(ref string carId)
        {
            var result = Resources.Load<PlayerVehicle>(ContentPath + "PlayerCars/" + carId + "/Player");
            if(result == null)
            {
                carId = DefaultPlayerCarID;
                result = Resources.Load<PlayerVehicle>(ContentPath + "PlayerCars/" + carId + "/Player");
            }

            return result;
        }

        /// <summary>
        /// Coroutine form. It waits for the async request and then passes the id and prefab to
        /// onLoad. If the asset is missing it requests the default car and reports that id instead.
        /// onLoad is not called when neither request yields a prefab.
        /// </summary>
        internal static IEnumerator LoadPlayerCar(string carId, Action<string, PlayerVehicle> onLoad)
        {
            var req = Resources.LoadAsync<PlayerVehicle>(ContentPath + "PlayerCars/" + carId + "/Player");
            while (req.isDone == false)
                yield return null;
            if (req.asset != null)
            {
                var carPref = req.asset as PlayerVehicle;
                if (carPref != null)
                {
                    onLoad(carId, carPref);
                    yield break;
                }
            }

            carId = DefaultPlayerCarID;
            req = Resources.LoadAsync<PlayerVehicle>(ContentPath + "PlayerCars/" + carId + "/Player");
            if (req.asset != null)
            {
                var carPref = req.asset as PlayerVehicle;
                if (carPref != null)
                {
                    onLoad(carId, carPref);
                    yield break;
                }
            }
        }

        internal static string DefaultPlayerSkinID
        {
            get
            {
                return "skin1";
            }
        }

        /// <summary>
        /// Reads the unlocked cars into a new dictionary, as keys with empty values. The list is
        /// stored under an encrypted key but with a plain value, in the form "Car1,Car2,". Empty
        /// entries from the trailing comma are skipped, and a repeated id would make Dictionary.Add
        /// throw.
        /// </summary>
        internal static void GetAvailableCars(out Dictionary<string, string> availableCars)
        {
            availableCars = new Dictionary<string, string>();
            var str = PlayerPrefs.GetString(Encrypt("availableCars"), string.Empty);
            if (string.IsNullOrEmpty(str) == false)
            {
                var carList = str.Split(',');
                foreach (var car in carList)
                {
                    if (string.IsNullOrEmpty(car) == false)
                        availableCars.Add(car, string.Empty);
                }
            }
        }

        /// <summary>
        /// Writes the keys back in the comma-terminated form GetAvailableCars reads, without
        /// passing the value through Encrypt.
        /// </summary>
        internal static void SetAvailableCars(Dictionary<string, string> availableCars)
        {
            var carListStr = string.Empty;
            foreach (var carPair in availableCars)
            {
                carListStr = carListStr + carPair.Key + ",";
            }

            PlayerPrefs.SetString(Encrypt("availableCars"), carListStr);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// A car counts as bought exactly when its record under Encrypt(carId) exists. The record
        /// is "skinId;", and the selected skin is the text before the first ';'. Without a record
        /// the default skin is returned.
        /// </summary>
        internal static void GetPlayerCarData(string carId, out bool bought, out string skinId)
        {
            var str = PlayerPrefs.GetString(Encrypt(carId), string.Empty);

            if (string.IsNullOrEmpty(str))
            {
                skinId = DefaultPlayerSkinID;
                bought = false;
            }
            else
            {
                var data = Decrypt(str).Split(';');
                skinId = data[0];
                bought = true;
            }
        }

        /// <summary>
        /// Loads each skin listed under &lt;carId&gt;__boughtskins in turn and appends it to
        /// boughtSkins. With no list stored it loads only the default skin. LoadPlayerSkin
        /// substitutes the default skin when a listed asset is missing.
        /// </summary>
        internal static IEnumerator GetBoughtSkins(string carId, List<BaseSkin> boughtSkins)
        {
            var boughtSkinsData = PlayerPrefs.GetString(Encrypt(carId + "__boughtskins"), string.Empty);

            if (string.IsNullOrEmpty(boughtSkinsData) == false)
            {
                var boughtSkinsList = Decrypt(boughtSkinsData).Split(',');
                foreach (string skinId in boughtSkinsList)
                {
                    if (string.IsNullOrEmpty(skinId) == false)
                        yield return LoadPlayerSkin(carId, skinId, boughtSkins.Add);
                }
            }
            else
                yield return LoadPlayerSkin(carId, DefaultPlayerSkinID, boughtSkins.Add);
        }

        /// <summary>
        /// Same list returned as ids, without loading any assets. With nothing stored the result
        /// holds only the default skin id.
        /// </summary>
        internal static void GetBoughtSkins(string carId, out List<string> boughtSkins)
        {
            var boughtSkinsData = PlayerPrefs.GetString(Encrypt(carId + "__boughtskins"), string.Empty);
            boughtSkins = new List<string>();

            if (string.IsNullOrEmpty(boughtSkinsData) == false)
            {
                var boughtSkinsList = Decrypt(boughtSkinsData).Split(',');
                foreach (string skinId in boughtSkinsList)
                {
                    if (string.IsNullOrEmpty(skinId) == false)
                        boughtSkins.Add(skinId);
                }
            }
            else
                boughtSkins.Add(DefaultPlayerSkinID);
        }

        /// <summary>
        /// Unlocked skin ids from &lt;carId&gt;__availableSkins. The default skin is assumed only
        /// when nothing is stored, and the HashSet drops repeated ids.
        /// </summary>
        internal static void GetAvailableSkins(string carId, out HashSet<string> availableSkins)
        {
            var availableSkinsStr = PlayerPrefs.GetString(Encrypt(carId + "__availableSkins"), string.Empty);
            availableSkins = new HashSet<string>();

            if (string.IsNullOrEmpty(availableSkinsStr) == false)
            {
                var skinsList = Decrypt(availableSkinsStr).Split(',');
                foreach (var skin in skinsList)
                {
                    if (string.IsNullOrEmpty(skin) == false)
                        availableSkins.Add(skin);
                }
            }
            else
                availableSkins.Add(DefaultPlayerSkinID);
        }

        /// <summary>
        /// Equipped addons per mount position, stored as "Position:addonName," pairs. Each position
        /// name must parse as a BaseAddon.AddonPositions member, or Enum.Parse throws, and each
        /// must appear only once. A missing addon asset leaves a null value, because Resources.Load
        /// returns null.
        /// </summary>
        internal static void GetSelectedAddons(string carId, out Dictionary<BaseAddon.AddonPositions, BaseAddon> selectedAddons)
        {
            var selectedAddonsData = PlayerPrefs.GetString(Encrypt(carId + "__usedaddons"), string.Empty);
            selectedAddons = new Dictionary<BaseAddon.AddonPositions, BaseAddon>();

            if (string.IsNullOrEmpty(selectedAddonsData) == false)
            {
                var selectedAddonsList = Decrypt(selectedAddonsData).Split(',');
                foreach (var pair in selectedAddonsList)
                {
                    if (string.IsNullOrEmpty(pair) == false)
                    {
                        var pairData = pair.Split(':');
                        selectedAddons.Add((BaseAddon.AddonPositions)Enum.Parse(typeof(BaseAddon.AddonPositions), pairData[0]), LoadAddon(carId, pairData[1]));
                    }
                }
            }
        }

        /// <summary>
        /// Coroutine form that fills the caller's dictionary. LoadAddon skips its callback for a
        /// missing asset, so such a position is simply left out.
        /// </summary>
        internal static IEnumerator GetSelectedAddons(string carId, Dictionary<BaseAddon.AddonPositions, BaseAddon> selectedAddons)
        {
            var data = PlayerPrefs.GetString(Encrypt(carId + "__usedaddons"), string.Empty);
            if (string.IsNullOrEmpty(data) == false)
            {
                var selectedAddonsData = Decrypt(data).Split(',');
                foreach (var pair in selectedAddonsData)
                {
                    if (string.IsNullOrEmpty(pair) == false)
                    {
                        var pairData = pair.Split(':');
                        yield return LoadAddon(carId, pairData[1], (addon) =>
                        {
                            selectedAddons.Add((BaseAddon.AddonPositions)Enum.Parse(typeof(BaseAddon.AddonPositions), pairData[0]), addon);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Same pairs with the addon names kept as strings, without loading assets.
        /// </summary>
        internal static void GetSelectedAddons(string carId, out Dictionary<BaseAddon.AddonPositions, string> selectedAddons)
        {
            var selectedAddonsData = PlayerPrefs.GetString(Encrypt(carId + "__usedaddons"), string.Empty);
            selectedAddons = new Dictionary<BaseAddon.AddonPositions, string>();

            if (string.IsNullOrEmpty(selectedAddonsData) == false)
            {
                var selectedAddonsList = Decrypt(selectedAddonsData).Split(',');
                foreach (var pair in selectedAddonsList)
                {
                    if (string.IsNullOrEmpty(pair) == false)
                    {
                        var pairData = pair.Split(':');
                        selectedAddons.Add((BaseAddon.AddonPositions)Enum.Parse(typeof(BaseAddon.AddonPositions), pairData[0]), pairData[1]);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the bought addons from &lt;carId&gt;__boughtaddons into the caller's list in
        /// stored order. Missing assets are skipped, and nothing is added when no list is stored.
        /// </summary>
        internal static IEnumerator GetBoughtAddons(string carId, List<BaseAddon> boughtAddons)
        {
            var boughtAddonsData = PlayerPrefs.GetString(Encrypt(carId + "__boughtaddons"), string.Empty);

            if (string.IsNullOrEmpty(boughtAddonsData) == false)
            {
                var addonsList = Decrypt(boughtAddonsData).Split(',');
                foreach (var addon in addonsList)
                {
                    if (string.IsNullOrEmpty(addon) == false)
                        yield return LoadAddon(carId, addon, boughtAddons.Add);
                }
            }
        }

        /// <summary>
        /// Bought addon names without loading assets. The list is empty when nothing is stored.
        /// </summary>
        internal static void GetBoughtAddonsIDs(string carId, out List<string> boughtAddons)
        {
            var boughtAddonsData = PlayerPrefs.GetString(Encrypt(carId + "__boughtaddons"), string.Empty);
            boughtAddons = new List<string>();

            if (string.IsNullOrEmpty(boughtAddonsData) == false)
            {
                var addonsList = Decrypt(boughtAddonsData).Split(',');
                foreach (var addon in addonsList)
                {
                    if (string.IsNullOrEmpty(addon) == false)
                        boughtAddons.Add(addon);
                }
            }
        }

        /// <summary>
        /// Loads unlocked addons from &lt;carId&gt;__openaddons into the dictionary, keyed by asset
        /// name. SetAvailableAddons writes those same keys back as the id list.
        /// </summary>
        internal static IEnumerator GetAvailableAddons(string carId, Dictionary<string, BaseAddon> availableAddons)
        {
            var availableAddonsData = PlayerPrefs.GetString(Encrypt(carId + "__openaddons"), string.Empty);

            if (string.IsNullOrEmpty(availableAddonsData) == false)
            {
                var addonsList = Decrypt(availableAddonsData).Split(',');
                foreach (var addon in addonsList)
                {
                    if (!string.IsNullOrEmpty(addon))
                    {
                        yield return LoadAddon(carId, addon, (addonP) =>
                        {
                            availableAddons.Add(addonP.name, addonP);
                        });
                    }
                }
            }
        }

        internal static void GetAvailableAddonsIDs(string carId, out HashSet<string> availableAddons)
        {
            var availableAddonsData = PlayerPrefs.GetString(Encrypt(carId + "__openaddons"), string.Empty);
            availableAddons = new HashSet<string>();

            if (string.IsNullOrEmpty(availableAddonsData) == false)
            {
                var addonsList = Decrypt(availableAddonsData).Split(',');
                foreach (var addon in addonsList)
                {
                    if (string.IsNullOrEmpty(addon) == false)
                        availableAddons.Add(addon);
                }
            }
        }

        /// <summary>
        /// Collected parts per item from &lt;carId&gt;__parts, stored as "item:count," pairs. The
        /// try block drops any entry that has no count, a non-numeric count or a repeated item, so
        /// one bad entry does not lose the others.
        /// </summary>
        internal static void GetAddonsParts(string carId, out Dictionary<string, int> addonsParts)
        {
            var addonsPartsData = PlayerPrefs.GetString(Encrypt(carId + "__parts"), string.Empty);
            addonsParts = new Dictionary<string, int>();

            if (string.IsNullOrEmpty(addonsPartsData) == false)
            {
                var addonsPartsList = Decrypt(addonsPartsData).Split(',');
                foreach (var addon in addonsPartsList)
                {
                    if (string.IsNullOrEmpty(addon) == false)
                    {
                        var keys = addon.Split(':');
                        try
                        {
                            addonsParts.Add(keys[0], int.Parse(keys[1]));
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-item numbers from &lt;carId&gt;__changedaddons in the same "item:number," form.
        /// ApplyBonusKitRewards writes 2 for items it completes or unlocks. Bad or repeated entries
        /// are dropped, as in GetAddonsParts.
        /// </summary>
        internal static void GetChangedAddons(string carId, out Dictionary<string, int> changedAddons)
        {
            var changedAddonsData = PlayerPrefs.GetString(Encrypt(carId + "__changedaddons"), string.Empty);
            changedAddons = new Dictionary<string, int>();

            if (!string.IsNullOrEmpty(changedAddonsData))
            {
                var addonsList = Decrypt(changedAddonsData).Split(',');
                foreach (var addon in addonsList)
                {
                    if (!string.IsNullOrEmpty(addon))
                    {
                        var keys = addon.Split(':');
                        try
                        {
                            changedAddons.Add(keys[0], int.Parse(keys[1]));
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the whole stored map. Like every setter below, it does not merge, so callers
        /// read the data, modify it and write all of it back.
        /// </summary>
        internal static void SetChangedAddons(string carId, Dictionary<string, int> changedAddons)
        {
            var changedAddonsData = string.Empty;
            foreach (var pair in changedAddons)
            {
                changedAddonsData = changedAddonsData + pair.Key + ":" + pair.Value + ",";
            }

            PlayerPrefs.SetString(Encrypt(carId + "__changedaddons"), Encrypt(changedAddonsData));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Each pair is written as key:value followed by a comma. Item names must not contain ':'
        /// or ',', or they will not read back the same.
        /// </summary>
        internal static void SetAddonsParts(string carId, Dictionary<string, int> addonsParts)
        {
            var addonsPartsData = string.Empty;
            foreach (var pair in addonsParts)
            {
                addonsPartsData = addonsPartsData + pair.Key + ":" + pair.Value + ",";
            }

            PlayerPrefs.SetString(Encrypt(carId + "__parts"), Encrypt(addonsPartsData));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Stores the dictionary keys, which are the asset names, as the comma-terminated id list.
        /// </summary>
        internal static void SetAvailableAddons(string carId, Dictionary<string, BaseAddon> availableAddons)
        {
            var availableAddonsData = string.Empty;
            foreach (var pair in availableAddons)
            {
                availableAddonsData = availableAddonsData + pair.Key + ",";
            }

            PlayerPrefs.SetString(Encrypt(carId + "__openaddons"), Encrypt(availableAddonsData));
            PlayerPrefs.Save();
        }

        internal static void SetAvailableAddons(string carId, HashSet<string> availableAddons)
        {
            var availableAddonsData = string.Empty;
            foreach (var pair in availableAddons)
            {
                availableAddonsData = availableAddonsData + pair + ",";
            }

            PlayerPrefs.SetString(Encrypt(carId + "__openaddons"), Encrypt(availableAddonsData));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Stores each addon's asset name, which GetBoughtAddons later loads from the car's addons
        /// folder.
        /// </summary>
        internal static void SetBoughtAddons(string carId, List<BaseAddon> boughtAddons)
        {
            var boughtAddonsData = string.Empty;
            foreach (var addon in boughtAddons)
            {
                boughtAddonsData = boughtAddonsData + addon.name + ",";
            }

            PlayerPrefs.SetString(Encrypt(carId + "__boughtaddons"), Encrypt(boughtAddonsData));
            PlayerPrefs.Save();
        }

        internal static void SetBoughtAddons(string carId, List<string> boughtAddons)
        {
            var boughtAddonsData = string.Empty;
            foreach (var addon in boughtAddons)
            {
                boughtAddonsData = boughtAddonsData + addon + ",";
            }

            PlayerPrefs.SetString(Encrypt(carId + "__boughtaddons"), Encrypt(boughtAddonsData));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Writes each position's enum name and the addon's asset name, in the form
        /// GetSelectedAddons parses.
        /// </summary>
        internal static void SetSelectedAddons(string carId, Dictionary<BaseAddon.AddonPositions, BaseAddon> selectedAddons)
        {
            var selectedAddonsData = string.Empty;
            foreach (var pair in selectedAddons)
            {
                selectedAddonsData = selectedAddonsData + pair.Key + ":" + pair.Value.name + ",";
            }

            PlayerPrefs.SetString(Encrypt(carId + "__usedaddons"), Encrypt(selectedAddonsData));
            PlayerPrefs.Save();
        }

        internal static void SetSelectedAddons(string carId, Dictionary<BaseAddon.AddonPositions, string> selectedAddons)
        {
            var selectedAddonsData = string.Empty;
            foreach (var pair in selectedAddons)
            {
                selectedAddonsData = selectedAddonsData + pair.Key + ":" + pair.Value + ",";
            }

            PlayerPrefs.SetString(Encrypt(carId + "__usedaddons"), Encrypt(selectedAddonsData));
            PlayerPrefs.Save();
        }

        internal static void SetBoughtSkins(string carId, List<BaseSkin> boughtSkins)
        {
            var boughtSkinsData = string.Empty;
            foreach (var skin in boughtSkins)
            {
                boughtSkinsData = boughtSkinsData + skin.name + ",";
            }

            PlayerPrefs.SetString(Encrypt(carId + "__boughtskins"), Encrypt(boughtSkinsData));
            PlayerPrefs.Save();
        }

        internal static void SetBoughtSkins(string carId, List<string> boughtSkins)
        {
            var boughtSkinsData = string.Empty;
            foreach (var skin in boughtSkins)
            {
                boughtSkinsData = boughtSkinsData + skin + ",";
            }

            PlayerPrefs.SetString(Encrypt(carId + "__boughtskins"), Encrypt(boughtSkinsData));
            PlayerPrefs.Save();
        }

        internal static void SetAvailableSkins(string carId, HashSet<string> availableSkins)
        {
            var availableSkinsData = string.Empty;
            foreach (var skin in availableSkins)
            {
                availableSkinsData = availableSkinsData + skin + ",";
            }

            PlayerPrefs.SetString(Encrypt(carId + "__availableSkins"), Encrypt(availableSkinsData));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Saves a full car record. It first writes "skinId;" under Encrypt(carId), which also
        /// marks the car as bought for GetPlayerCarData. It then writes the bought skins, equipped
        /// addons, bought addons, available addons and parts. The changed-addon flags and the
        /// available skins are left as they are.
        /// </summary>
        internal static void SetPlayerCarData(string carId, string skinId,
            Dictionary<BaseAddon.AddonPositions, BaseAddon> selectedAddons,
            List<BaseAddon> boughtAddons,
            List<BaseSkin> boughtSkins,
            HashSet<string> availableAddons, Dictionary<string, int> addonsParts)
        {
            var data = skinId + ";";

            PlayerPrefs.SetString(Encrypt(carId),
                Encrypt(data)
                );

            PlayerPrefs.Save();

            SetBoughtSkins(carId, boughtSkins);
            SetSelectedAddons(carId, selectedAddons);
            SetBoughtAddons(carId, boughtAddons);
            SetAvailableAddons(carId, availableAddons);
            SetAddonsParts(carId, addonsParts);
        }

        /// <summary>
        /// Crates owned outside a level, read from the "cratesBoxes" entry and grouped by kit type
        /// by BaseBonusKit.ParseKits.
        /// </summary>
        internal static Dictionary<BonusKitType, List<BaseBonusKit>> GetPlayerCrates()
        {
            return BaseBonusKit.ParseKits(Decrypt(PlayerPrefs.GetString(Encrypt("cratesBoxes"), string.Empty)));
        }

        /// <summary>
        /// Writes all crate lists at once. Callers in this class call it only when
        /// LevelManager.Current is null.
        /// </summary>
        internal static void SetPlayerCrates(Dictionary<BonusKitType, List<BaseBonusKit>> crates)
        {
            PlayerPrefs.SetString(Encrypt("cratesBoxes"), Encrypt(BaseBonusKit.GetKitsString(crates)));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Loads a skin from the car's Skins folder, falling back to the default skin id. Returns
        /// null when neither asset exists.
        /// </summary>
        internal static BaseSkin LoadPlayerSkin(string carId, string skinId)
        {
            var path = ContentPath + "PlayerCars/" + carId + "/Skins/" + skinId;
            var result = Resources.Load<BaseSkin>(path);

            if (result == null)
            {
                skinId = DefaultPlayerSkinID;
                path = ContentPath + "PlayerCars/" + carId + "/Skins/" + skinId;
                result = Resources.Load<BaseSkin>(path);
            }

            return result;
        }

        /// <summary>
        /// Coroutine form. It passes the found skin, or the default one, to onLoad, and does not
        /// call onLoad when neither is found.
        /// </summary>
        internal static IEnumerator LoadPlayerSkin(string carId, string skinId, Action<BaseSkin> onLoad)
        {
            var path = ContentPath + "PlayerCars/" + carId + "/Skins/" + skinId;
            var req = Resources.LoadAsync<BaseSkin>(path);
            while (req.isDone == false)
                yield return null;

            if(req.asset != null)
            {
                var skin = req.asset as BaseSkin;
                if (skin != null)
                {
                    onLoad(skin);
                    yield break;
                }
            }

            skinId = DefaultPlayerSkinID;
            path = ContentPath + "PlayerCars/" + carId + "/Skins/" + skinId;
            req = Resources.LoadAsync<BaseSkin>(path);
            if (req.asset != null)
            {
                var skin = req.asset as BaseSkin;
                if (skin != null)
                {
                    onLoad(skin);
                    yield break;
                }
            }
        }

        /// <summary>
        /// The literal folder prefix here equals ContentPath, so changing ContentPath alone would
        /// leave addon loading on the old folder. A missing addon returns null, with no default
        /// fallback.
        /// </summary>
        internal static BaseAddon LoadAddon(string carId, string addonId)
        {
            return Resources.Load<BaseAddon>("FreakTruck/PlayerCars/" + carId + "/addons/" + addonId);
        }

        /// <summary>
        /// Calls onLoad only when the asset exists and is a BaseAddon; otherwise it ends quietly.
        /// The list loaders above rely on this to skip missing entries.
        /// </summary>
        internal static IEnumerator LoadAddon(string carId, string addonId, Action<BaseAddon> onLoad)
        {
            var req = Resources.LoadAsync<BaseAddon>("FreakTruck/PlayerCars/" + carId + "/addons/" + addonId);
            while (req.isDone == false)
                yield return null;
            if (req.asset != null)
            {
                var addon = req.asset as BaseAddon;
                if (addon != null)
                {
                    onLoad(addon);
                    yield break;
                }
            }
        }

        /// <summary>
        /// Loads the addons named ex1, ex2 and so on in order, passing each to onLoad. It stops at
        /// the first missing number, so a gap in the numbering hides every later addon.
        /// </summary>
        internal static IEnumerator LoadAllAddonForCar(string carId, Action<BaseAddon> onLoad)
        {
            int addonId = 1;

            while(true)
            {
                var req = Resources.LoadAsync<BaseAddon>("FreakTruck/PlayerCars/" + carId + "/addons/ex" + addonId);
                while (req.isDone == false)
                    yield return null;
                if (req.asset == null)
                {
                    yield break;
                }
                var addon = req.asset as BaseAddon;
                if (addon == null)
                {
                    yield break;
                }

                onLoad(addon);
                addonId++;
            }
        }

        /// <summary>
        /// Decrypt applies the same character mapping as Encrypt, so Decrypt(puwerUpId) is the key
        /// SetPowerUpLevel writes. A missing or unparsable value reads as 0.
        /// </summary>
        internal static float GetPowerUpLevel(string puwerUpId)
        {
            var result = PlayerPrefs.GetString(Decrypt(puwerUpId), string.Empty);
            if (string.IsNullOrEmpty(result))
                return 0;

            try
            {
                return float.Parse(Decrypt(result));
            }
            catch
            {

            }

            return 0;
        }

        /// <summary>
        /// Stores the level with float.ToString; GetPowerUpLevel reads it back with float.Parse.
        /// </summary>
        internal static void SetPowerUpLevel(string puwerUpId, float powerUpLevel)
        {
            PlayerPrefs.SetString(Encrypt(puwerUpId), Encrypt(powerUpLevel.ToString()));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Reads the "mapLevel_&lt;n&gt;" entry, whose key is mapped as in GetPowerUpLevel, and
        /// casts the stored integer to MapLevelStatus. No entry or a bad number gives Disable.
        /// </summary>
        internal static MapLevelStatus GetCompanyLevelStatus(int levelNum)
        {
            var result = PlayerPrefs.GetString(Decrypt("mapLevel_" + levelNum), string.Empty);
            if (string.IsNullOrEmpty(result))
                return MapLevelStatus.Disable;

            try
            {
                return (MapLevelStatus)int.Parse(Decrypt(result));
            }
            catch
            {

            }

            return MapLevelStatus.Disable;
        }

        /// <summary>
        /// Reads the same "mapLevel_&lt;n&gt;" entry as a plain integer. It returns 0 when the
        /// entry is absent or cannot be parsed.
        /// </summary>
        internal static int GetCompanyLevelStars(int levelNum)
        {
            var result = PlayerPrefs.GetString(Decrypt("mapLevel_" + levelNum), string.Empty);
            if (string.IsNullOrEmpty(result))
                return 0;

            try
            {
                return int.Parse(Decrypt(result));
            }
            catch
            {

            }

            return 0;
        }

        /// <summary>
        /// Writes the status as its integer value under the key both readers above use.
        /// </summary>
        internal static void SetCompanyLevelStatus(int levelNum, MapLevelStatus status)
        {
            PlayerPrefs.SetString(Encrypt("mapLevel_" + levelNum), Encrypt(((int)status).ToString()));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Walks levels from 1 while the stored number is above 2, adding its excess over 2, and
        /// stops at the first level at or below 2. Example: stored values 5, 4 and 2 for levels 1
        /// to 3 give (5 - 2) + (4 - 2) = 5.
        /// </summary>
        internal static int GetCompanyStars()
        {
            int stars = 0;

            int levelNum = 1;
            var levelStars = GetCompanyLevelStars(levelNum);
            while(levelStars > 2)
            {
                stars = stars + levelStars - 2;

                levelNum = levelNum + 1;
                levelStars = GetCompanyLevelStars(levelNum);
            }

            return stars;
        }

        /// <summary>
        /// Total score kept as decimal text. Missing or unparsable data reads as 0, and the setter
        /// saves immediately.
        /// </summary>
        internal static ulong PlayerScores
        {
            get
            {
                string str = PlayerPrefs.GetString(("n6fg83b3bf893vfg83bvt"), string.Empty);

                if (string.IsNullOrEmpty(str))
                    return 0UL;

                try
                {
                    return ulong.Parse(Decrypt(str));
                }
                catch
                {

                }

                return 0UL;
            }
            set
            {
                PlayerPrefs.SetString(("n6fg83b3bf893vfg83bvt"), Encrypt(value.ToString()));
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Read-only. Every change goes through ChangeMoneyAmount, which reads, adjusts and
        /// rewrites this same entry.
        /// </summary>
        internal static ulong PlayerMoney
        {
            get
            {
                string str = PlayerPrefs.GetString(("dkj457fgdkj457fg"), string.Empty);

                if (string.IsNullOrEmpty(str))
                    return 0UL;

                try
                {
                    return ulong.Parse(Decrypt(str));
                }
                catch
                {

                }

                return 0UL;
            }
        }

        /// <summary>
        /// Adds a positive value or subtracts the size of a negative one, then saves immediately.
        /// Only the spent part is added to GameStatistic.SpentMoney and written out.
        /// </summary>
        internal static void ChangeMoneyAmount(int value)
        {
            var money = value >= 0 ? PlayerMoney + (ulong)value : PlayerMoney - (ulong)(-value);
            PlayerPrefs.SetString("dkj457fgdkj457fg", Encrypt(money.ToString()));
            PlayerPrefs.Save();
            if(value < 0)
            {
                GameStatistic.SpentMoney += (ulong)(-value);
                GameStatistic.WriteChanges();
            }
        }

        /// <summary>
        /// The cast truncates toward zero: 2.9 adds 2, and -2.9 spends 2 and records 2 as spent.
        /// </summary>
        internal static void ChangeMoneyAmount(float value)
        {
            var money = value >= 0 ? PlayerMoney + (ulong)value : PlayerMoney - (ulong)(-value);
            PlayerPrefs.SetString("dkj457fgdkj457fg", Encrypt(money.ToString()));
            PlayerPrefs.Save();
            if (value < 0)
            {
                GameStatistic.SpentMoney += (ulong)(-value);
                GameStatistic.WriteChanges();
            }
        }

        /// <summary>
        /// Same as the float form, with the same truncation.
        /// </summary>
        internal static void ChangeMoneyAmount(double value)
        {
            var money = value >= 0 ? PlayerMoney + (ulong)value : PlayerMoney - (ulong)(-value);
            PlayerPrefs.SetString("dkj457fgdkj457fg", Encrypt(money.ToString()));
            PlayerPrefs.Save();
            if (value < 0)
            {
                GameStatistic.SpentMoney += (ulong)(-value);
                GameStatistic.WriteChanges();
            }
        }

        /// <summary>
        /// Add-only form used for rewards. It does not change the spent-money statistic.
        /// </summary>
        internal static void ChangeMoneyAmount(ulong value)
        {
            var money = PlayerMoney + value;
            PlayerPrefs.SetString("dkj457fgdkj457fg", Encrypt(money.ToString()));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Spanner balance, read the same way as PlayerMoney. Missing or unparsable data reads as
        /// 0.
        /// </summary>
        internal static ulong PlayerSpanners
        {
            get
            {
                string str = PlayerPrefs.GetString(("63f72fq763f72fq7"), string.Empty);

                if (string.IsNullOrEmpty(str))
                    return 0UL;

                try
                {
                    return ulong.Parse(Decrypt(str));
                }
                catch
                {

                }

                return 0UL;
            }
        }

        /// <summary>
        /// The crate-unlock and cell-open handlers call this with -1 only after checking
        /// PlayerSpanners &gt;= 1. Spending is added to GameStatistic.SpentSpanners.
        /// </summary>
        internal static void ChangeSpannersAmount(int value)
        {
            var spanners = value >= 0 ? PlayerSpanners + (ulong)value : PlayerSpanners - (ulong)(-value);
            PlayerPrefs.SetString("63f72fq763f72fq7", Encrypt(spanners.ToString()));
            PlayerPrefs.Save();
            if (value < 0)
            {
                GameStatistic.SpentSpanners += (ulong)(-value);
                GameStatistic.WriteChanges();
            }
        }

        /// <summary>
        /// Add-only form used for rewards and purchases, with no statistic update.
        /// </summary>
        internal static void ChangeSpannersAmount(ulong value)
        {
            var spanners = PlayerSpanners + value;
            PlayerPrefs.SetString("63f72fq763f72fq7", Encrypt(spanners.ToString()));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Accumulated XP stored as float text. Pass it to GetPlayerXPData to get the level and the
        /// progress toward the next one.
        /// </summary>
        internal static float PlayerXP
        {
            get
            {
                string str = PlayerPrefs.GetString(("n49dht5zvbrp5gbedwnow9387bf"), string.Empty);

                if (string.IsNullOrEmpty(str))
                    return 0f;

                try
                {
                    return float.Parse(Decrypt(str));
                }
                catch
                {

                }

                return 0f;
            }
            set
            {
                PlayerPrefs.SetString(("n49dht5zvbrp5gbedwnow9387bf"), Encrypt(value.ToString()));
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// With no stored value this reads true. Otherwise it is true only when the decoded value
        /// equals the marker the setter writes for true, so any other content reads as false.
        /// </summary>
        internal static bool AdsEnabled
        {
            get
            {
                string str = PlayerPrefs.GetString(("k8vx238vx257gd3x23dh"), string.Empty);

                if (string.IsNullOrEmpty(str))
                    return true;

                try
                {
                    return Decrypt(str) == "kdnywfg";
                }
                catch
                {

                }

                return true;
            }
            set
            {
                PlayerPrefs.SetString(("k8vx238vx257gd3x23dh"), Encrypt(value == true ? "kdnywfg" : "j5sa73"));
                PlayerPrefs.Save();
            }
        }


        /// <summary>
        /// Same marker scheme with the opposite default: false until something is stored.
        /// </summary>
        internal static bool PowerUpsUpgradeEnabled
        {
            get
            {
                string str = PlayerPrefs.GetString(("lm546id2bw76f542su"), string.Empty);

                if (string.IsNullOrEmpty(str))
                    return false;

                try
                {
                    return Decrypt(str) == "ehfev7";
                }
                catch
                {

                }

                return false;
            }
            set
            {
                PlayerPrefs.SetString(("lm546id2bw76f542su"), Encrypt(value == true ? "ehfev7" : "pdk7s5"));
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Goes through Current, so it creates the manager if needed. The setter updates the field,
        /// applies the volume to the playing music and saves it.
        /// </summary>
        internal static float MusicVolume
        {
            get
            {
                return Current.musicVolume;
            }
            set
            {
                Current.musicVolume = value;

                Current.ApplyMusicVolume(value);

                PlayerPrefs.SetFloat("musicVolume", value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Effects counterpart: the setter rescales the live effects through ApplyEffectsVolume and
        /// saves the value.
        /// </summary>
        internal static float EffectsVolume
        {
            get
            {
                return Current.effectsVolume;
            }
            set
            {
                Current.effectsVolume = value;

                Current.ApplyEffectsVolume(value);

                PlayerPrefs.SetFloat("effectsVolume", value);
                PlayerPrefs.Save();
            }
        }

        #endregion

       

        /// <summary>
        /// Short number text with a suffix. With the space group separator set in Initiate: 1,234
        /// and 56,789 print in full as "1 234" and "56 789", 123,456 becomes "123 K", 2,500,000
        /// becomes "2.5 M", and 3,000,000,000 becomes "3.0 B". From 1000 T up no decimal is shown.
        /// The division is done in float, so very large values lose their low digits. letter is
        /// placed in front, for example "$".
        /// </summary>
        public string GetNumberString(ulong value, string letter = "")
        {
            if (value >= 1000000000000UL)
            {
                var returValue = value / 1000000000000f;
                if (returValue < 1000f)
                    return letter + GetSpacedNumberString(returValue, "N1") + " T";

                return letter + GetSpacedNumberString(returValue, "N0") + " T";
            }
            else if(value >= 1000000000UL)
            {
                var returValue = value / 1000000000f;
                return letter + GetSpacedNumberString(returValue, "N1") + " B";
            }
            else if (value >= 1000000UL)
            {
                var returValue = value / 1000000f;
                return letter + GetSpacedNumberString(returValue, "N1") + " M";
            }
            else if (value >= 1000UL)
            {
                var returValue = value / 1000f;
                if (returValue < 10f)
                    return letter + GetSpacedNumberString(value);

                if (returValue < 100f)
                    return letter + GetSpacedNumberString(value);

                if (returValue < 1000f)
                    return letter + GetSpacedNumberString(returValue, "N0") + " K";

                return letter + GetSpacedNumberString(returValue, "N0") + " K";
            }

            return letter + GetSpacedNumberString(value);
        }

        /// <summary>
        /// Like GetNumberString, but values below one billion keep all digits, so 2,500,000 prints
        /// as "2 500 000". Crate money and spanner rewards use this form.
        /// </summary>
        public string GetDetailNumberString(ulong value, string letter)
        {
            if (value >= 1000000000000UL)
            {
                var returValue = value / 1000000000000f;
                if (returValue < 1000f)
                    return letter + GetSpacedNumberString(returValue, "N1") + " T";

                return letter + GetSpacedNumberString(returValue, "N0") + " T";
            }
            else if (value >= 1000000000UL)
            {
                var returValue = value / 1000000000f;
                return letter + GetSpacedNumberString(returValue, "N1") + " B";
            }
            else
            {
                return letter + GetSpacedNumberString(value);
            }
        }

        /// <summary>
        /// en-US number format, so the decimal separator is '.' on every device. Initiate later
        /// sets the group separator to a space; until then digits are grouped with ','.
        /// </summary>
        NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
        public string GetSpacedNumberString(ulong value)
        {
            return value.ToString("N0", nfi);
        }

        public string GetSpacedNumberString(float value, string format = "N0")
        {
            return value.ToString(format, nfi);
        }

        #region EXTENSION_CLASS_METHODS

        /// <summary>
        /// On first access this instantiates the GameManager prefab from under ContentPath and
        /// keeps it across scene loads. The instance is returned before its startup work has
        /// finished, so code that needs loaded data should wait on WaitInitiation or check
        /// Initiated.
        /// </summary>
        internal static GameManager Current
        {
            get
            {
                if (!created)
                {
                    current = Instantiate(Resources.Load<GameManager>(ContentPath + "GameManager"));
                    DontDestroyOnLoad(current.gameObject);
                    created = true;
                }

                return current;
            }
        }

        /// <summary>
        /// Time for the loading-screen timer to go from 0 to 1 when nothing holds it. Half of it
        /// passes before the scene load starts and half after the load has finished.
        /// </summary>
        public float loadingMinTime = 2;

        [BeginGroup("Special Offers", true, true)]
        public SpecialOffer[] specialOffers;

        /// <summary>
        /// Refreshes every offer, then returns the active one with the highest priority, or null if
        /// none is active. Because the comparison is &gt;=, two active offers with priority 3
        /// resolve to the later one in the array.
        /// </summary>
        public SpecialOffer FindCurrentSpecialOffer()
        {
            var offers = new List<SpecialOffer>();
            foreach (var specialOffer in specialOffers)
            {
                specialOffer.CheckAndUpdateOffer();
                if(specialOffer.offerEnable)
                {
                    offers.Add(specialOffer);
                }
            }

            SpecialOffer bestOffer = null;

            int priority = int.MinValue;
            foreach(var offer in offers)
            {
                if(offer.priority >= priority)
                {
                    priority = offer.priority;
                    bestOffer = offer;
                }
            }

            return bestOffer;
        }

        [BeginGroup("Event Location", true, true)]
        public SpecialOfferSlot.SpecialOfferDate eventLocationDate;
        /// <summary>
        /// Length of the event window in hours, counted from eventLocationDate.
        /// </summary>
        public uint eventLocationHours;
        public GameLocation eventLocation;

        /// <summary>
        /// Set only by CheckEventLocation during Initiate, so it keeps its startup value even if
        /// the event window ends while the game runs.
        /// </summary>
        bool eventLocationEnabled = false;
        public bool EventLocationEnabled
        {
            get
            {
                return eventLocationEnabled;
            }
        }

        public GameLocation[] gameLocations;

        /// <summary>
        /// Searches the regular locations first, then the event location whether or not the event
        /// is enabled. Returns null when nothing matches.
        /// </summary>
        public GameLocation GetLocationFromID(string id)
        {
            foreach (var location in gameLocations)
            {
                if (location.id == id)
                    return location;
            }

            if (eventLocation.id == id)
                return eventLocation;

            return null;
        }

        /// <summary>
        /// Uniform pick among the regular locations. Random.Range with integer arguments excludes
        /// the upper bound, so every index can come up. At least one location is needed.
        /// </summary>
        public GameLocation GetRandomLocation()
        {
            var locationsList = new List<GameLocation>(gameLocations);
            return locationsList[UnityEngine.Random.Range(0, locationsList.Count)];
        }

        [BeginGroup("Cars", false, true)]
        public PlayerCarItem[] playerCars;

        public PlayerCarItem GetCarFromID(string id)
        {
            foreach (var playerCar in playerCars)
            {
                if (playerCar.carId == id)
                    return playerCar;
            }

            return null;
        }

        /// <summary>
        /// Returns null when fewer than two cars are configured; otherwise picks uniformly among
        /// all of them.
        /// </summary>
        public PlayerCarItem GetRandomPlayerCar()
        {
            var carsList = new List<PlayerCarItem>(playerCars);
            if(carsList.Count > 1)
            {
                return carsList[UnityEngine.Random.Range(0, carsList.Count)];
            }

            return null;
        }

        [BeginGroup("Spanner packs", false, true)]
        public SpannerPackItem[] spannerPacks;

        /// <summary>
        /// Linear search by packId. Returns null for an unknown id.
        /// </summary>
        public SpannerPackItem GetSpannerPackFromID(string id)
        {
            foreach (var pack in spannerPacks)
            {
                if (pack.packId == id)
                {
                    return pack;
                }
            }

            return null;
        }

        /// <summary>
        /// Shared between a waiting coroutine and a service callback. isComplete ends the wait, and
        /// isTimeout, set when the wait gives up, makes a late callback return without changing
        /// anything.
        /// </summary>
        private class RequestUtil
        {
            public bool isTimeout;
            public bool isComplete;
        }

        /// <summary>
        /// Shows the localized "service needs network" text in the info window.
        /// </summary>
        public void ShowConnectionError()
        {
            infoTextField.SetText(Variables.GetTextVar("main", "serviceNeedNet"));
            infoCanvas.OpenWindow();
        }

        #region GAME_SERVICES
        [BeginGroup("Achievements", false, true)]
        public ServiceManager.GameAchievement[] gameAchievements;
        /// <summary>
        /// True once the service has returned at least one achievement. ShowAchievements requests
        /// them again while it is false.
        /// </summary>
        bool achievementsLoaded = false;
        /// <summary>
        /// Built in Initiate from gameAchievements. Both maps point to the same objects, so
        /// progress set through one lookup is seen through the other. They are null until Initiate
        /// reaches that step.
        /// </summary>
        Dictionary<string, ServiceManager.GameAchievement> achievementsFromGameId;
        Dictionary<string, ServiceManager.GameAchievement> achievementsFromServiceId;

        /// <summary>
        /// Returns null for an unknown game id.
        /// </summary>
        public ServiceManager.GameAchievement GetAchievementFromGameID(string gameId)
        {
            if(achievementsFromGameId.ContainsKey(gameId))
            {
                return achievementsFromGameId[gameId];
            }

            return null;
        }
        /// <summary>
        /// For an unknown service id this creates a one-stage placeholder with gameId
        /// "missing_&lt;count&gt;" and registers it in both maps. Later lookups return that same
        /// object, so remote data can still be stored in it. Example: with 12 known achievements,
        /// the first unknown id becomes "missing_12".
        /// </summary>
        public ServiceManager.GameAchievement GetAchievementFromServiceID(string serviceId)
        {
            if (achievementsFromServiceId.ContainsKey(serviceId))
            {
                return achievementsFromServiceId[serviceId];
            }
            else
            {
                var bugAchivements = new ServiceManager.GameAchievement()
                {
                    gameId = "missing_" + achievementsFromServiceId.Count,
                    serviceId = serviceId,
                    stages = 1,
                    progress = 0,
                    isComplete = false
                };
                achievementsFromGameId.Add(bugAchivements.gameId, bugAchivements);
                achievementsFromServiceId.Add(bugAchivements.serviceId, bugAchivements);
                return bugAchivements;
            }
        }

        /// <summary>
        /// Latest requested progress per achievement, collected between uploads. A second request
        /// for the same achievement before the next upload overwrites the first.
        /// </summary>
        Dictionary<ServiceManager.GameAchievement, double> achievementsToUpdate = new Dictionary<ServiceManager.GameAchievement, double>();

        /// <summary>
        /// Clamps the value to int.MaxValue before calling the int overload.
        /// </summary>
        public void SetGameAchievementStages(string gameId, long stages)
        {
            SetGameAchievementStages(gameId, (stages < int.MaxValue) ? (int)stages : int.MaxValue);
        }
        public void SetGameAchievementStages(string gameId, ulong stages)
        {
            SetGameAchievementStages(gameId, (stages < int.MaxValue) ? (int)stages : int.MaxValue);
        }

        /// <summary>
        /// Turns stages into a fraction of the achievement's stage count, so 3 of 10 gives 0.3,
        /// queues it, and starts one upload task if none is running. The game id must exist in the
        /// map, or the indexer throws KeyNotFoundException.
        /// </summary>
        public void SetGameAchievementStages(string gameId, int stages)
        {
            var achiev = achievementsFromGameId[gameId];
            var progress = (double)stages / (double)achiev.stages;

            if (!achievementsToUpdate.ContainsKey(achiev))
                achievementsToUpdate.Add(achiev, progress);
            else
                achievementsToUpdate[achiev] = progress;

            if (waitUpdateAchievements == null)
                waitUpdateAchievements = BeginAction(WaitUpdateAchievements(0.1f));
        }

        IEnumerator waitUpdateAchievements;
        /// <summary>
        /// Upload task. After yielding waitTime it applies the queued values and clears the queue.
        /// If signed in, it sends each changed achievement, yielding 2f between sends.
        /// </summary>
        IEnumerator WaitUpdateAchievements(float waitTime)
        {
            yield return waitTime;

            HashSet<ServiceManager.GameAchievement> achievementsSet = new HashSet<ServiceManager.GameAchievement>();

            foreach (var pair in achievementsToUpdate)
            {
                var ach = pair.Key;
                // Progress only rises and is capped at 1. Lower values and already completed
                // achievements are ignored.
                if (!ach.isComplete && pair.Value > ach.progress)
                {
                    ach.progress = pair.Value;
                    if (ach.progress >= 1d)
                    {
                        ach.progress = 1d;
                        ach.isComplete = true;
                    }
                    achievementsSet.Add(ach);
                }
            }

            // Cleared before the uploads, which yield. Requests made during them refill the queue
            // and are handled at the end.
            achievementsToUpdate.Clear();

            // When not signed in, the local progress is still kept; only the upload is skipped.
            if (ServiceManager.GetServiceAuthStatus() == ServiceManager.ServiceAuthStatus.Success)
            {
                foreach (var ach in achievementsSet)
                {
                    bool servicesSuccess = false;
                    ServiceManager.UpdateGameAchievement(ach, (success) =>
                    {
                        servicesSuccess = success;
                    });
                    yield return 2f;
                }
            }

            // Values queued during the uploads start another round. Otherwise the field is
            // cleared, so the next request starts a fresh task.
            if (achievementsToUpdate.Count > 0)
                waitUpdateAchievements = BeginAction(WaitUpdateAchievements(0.1f));
            else
                waitUpdateAchievements = null;
        }
        #region LEADERBOARD
        [BeginGroup("Leaderboard", false, true)]
        public string leaderboardServiceID;
        internal ServiceManager.GameScore playerLeaderScore;
        internal ServiceManager.GameScore[] gameLeaders;
        #region UPLOAD_LEADERBOARD
        /// <summary>
        /// Latest score to submit. A retry sends whatever is stored here at that moment, so a newer
        /// value replaces an older one.
        /// </summary>
        long lastLeaderboardValue;
        IEnumerator doUpdateLeaderboard;
        /// <summary>
        /// Cancels any running submission and starts a new one for this value.
        /// </summary>
        public void UpdateLeaderboard(long value)
        {
            lastLeaderboardValue = value;

            if (doUpdateLeaderboard != null)
                EndAction(doUpdateLeaderboard);

            doUpdateLeaderboard = BeginAction(UpdateLeaderboard());
        }

        /// <summary>
        /// Sends the score and waits for the callback. On failure it yields 10f and starts a fresh
        /// submission, repeating until one succeeds or a newer UpdateLeaderboard call replaces it.
        /// </summary>
        IEnumerator UpdateLeaderboard()
        {
            bool complete = false;
            bool isDone = false;

            ServiceManager.UpdateGameLeaderboard(leaderboardServiceID, lastLeaderboardValue, (success) =>
            {
                Debug.Log("FreakTruck: UpdateLeaderboard is " + success);
                isDone = true;
                complete = success;
            });

            while (isDone == false)
                yield return null;

            if(complete == false)
            {
                yield return 10f;
                doUpdateLeaderboard = BeginAction(UpdateLeaderboard());
            }
        }
        #endregion

        /// <summary>
        /// Requires a signed-in service. It requests the top 100 scores and the player's own score.
        /// If the callback arrives before the 15f yield ends, the callback stores the results and
        /// starts the display coroutine. Otherwise the connection error is shown and a later
        /// callback is ignored.
        /// </summary>
        public IEnumerator ShowLeaderboard()
        {
            ShowSmallPreloader();
            if (ServiceManager.GetServiceAuthStatus() != ServiceManager.ServiceAuthStatus.Success)
            {
                HideSmallPreloader();
                ShowConnectionError();
                yield break;
            }

            {
                var requestTimer = new RequestUtil();

                ServiceManager.LoadGameLeaderboard(leaderboardServiceID, 1, 100, (playerScore, leaders) =>
                {
                    if (requestTimer.isTimeout)
                        return;
                    requestTimer.isComplete = true;

                    playerLeaderScore = playerScore;
                    gameLeaders = leaders;

                    BeginAction(ShowLeaderboard(playerLeaderScore, gameLeaders));
                });


                yield return 15f;
                requestTimer.isTimeout = true;

                if (requestTimer.isComplete == false)
                {
                    HideSmallPreloader();
                    ShowConnectionError();
                    yield break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list. It removes the old rows and fills the player's row, then creates one
        /// row per leader. It yields a frame after rows 0, 10, 20 and so on to spread the work over
        /// several frames. The rows are destroyed when the window closes.
        /// </summary>
        public IEnumerator ShowLeaderboard(ServiceManager.GameScore playerScore, ServiceManager.GameScore[] leaders)
        {
            while (leaderboardCont.childCount > 0)
            {
                // Detaching before Destroy makes childCount drop at once. Destroy itself takes
                // effect later in the frame, so without SetParent the loop would never end.
                var Tr = leaderboardCont.GetChild(0);
                Tr.SetParent(null);
                Destroy(Tr.gameObject);
            }

            leaderboardCont.GetComponent<VerticalLayoutGroup>().enabled = true;
            leaderboardCont.GetComponent<ContentSizeFitter>().enabled = true;

            playerLeaderboardSlot.numberField.SetText(playerScore.rank + ".");
            playerLeaderboardSlot.scoreField.SetText(playerScore.value.ToString());

            LeaderboardSlot[] slots = new LeaderboardSlot[0];
            if (leaders != null)
            {
                int num = 0;

                slots = new LeaderboardSlot[leaders.Length];

                foreach (var leader in leaders)
                {
                    var slot = Instantiate(leaderboardSlotPref, leaderboardCont);
                    slot.SelfTransform.localScale = Vector3.one;
                    // Even rows use leaderboardColor1 and odd rows use leaderboardColor2.
                    slot.bg.color = (num % 2 == 0) ? leaderboardColor1 : leaderboardColor2;
                    slot.numberField.SetText(leader.rank + ".");
                    slot.nameField.SetText(RemoveSpecialCharacters(leader.userName));
                    slot.scoreField.SetText(leader.value.ToString());
                    slot.gameObject.SetActive(true);


                    slots[num] = slot;

                    if (num % 10 == 0)
                        yield return null;
                    num++;
                }
            }

            leaderboardCanvas.OpenWindow();
            // Replaces any earlier close handler, so closing destroys only the rows of this build.
            leaderboardCanvas.onWindowClosed = () =>
            {
                foreach (var slot in slots)
                {
                    Destroy(slot.gameObject);
                }
            };

            HideSmallPreloader();
            // Forces the layout, so the rows have their final positions on the first visible
            // frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(leaderboardCont);
        }

        /// <summary>
        /// Returns the name unchanged.
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            return str;
        }

        #endregion
        #endregion
        #region ALARM_WINDOWS
        /// <summary>
        /// Fills the unlock window for a car from the inspector car list and plays the
        /// congratulation sound. Listeners are removed before new ones are added because the same
        /// buttons are rebound on every call. The id must be in playerCars, or carItem is null and
        /// reading it throws.
        /// </summary>
        internal void ShowOpenedPlayerCar(string carId)
        {
            var carItem = Current.GetCarFromID(carId);
            var locWindow = Current.unlockItemWindow;

            locWindow.itemIcon.sprite = carItem.carIcon;
            locWindow.itemNameField.SetText(carItem.carName);
            locWindow.closeButton.button.onClick.RemoveAllListeners();
            locWindow.closeButton.button.onClick.AddListener(() =>
            {
                locWindow.CloseWindow();
            });

            locWindow.toGarageButton.button.onClick.RemoveAllListeners();
            locWindow.toGarageButton.button.onClick.AddListener(() =>
            {
                locWindow.CloseWindow();
                // The garage can be reached only from the main scene; anywhere else the button
                // just closes the window.
                if (MainSceneManager.Current != null)
                {
                    MainSceneManager.Current.GotoGarage();
                }
            });

            PlayUISoundEffect(congratsSound, 0);
            locWindow.OpenWindow();
        }

        /// <summary>
        /// Same unlock flow for an addon, using the addon window and also showing which car the
        /// addon belongs to.
        /// </summary>
        internal void ShowOpenedCarAddon(string carId, BaseAddon openedAddon)
        {
            var carItem = Current.GetCarFromID(carId);
            var locWindow = Current.unlockAddonWindow;

            locWindow.itemIcon.sprite = openedAddon.icon;
            locWindow.itemNameField.SetText(openedAddon.title);
            locWindow.carNameField.SetText(carItem.carName);

            locWindow.closeButton.button.onClick.RemoveAllListeners();
            locWindow.closeButton.button.onClick.AddListener(() =>
            {
                locWindow.CloseWindow();
            });

            locWindow.toGarageButton.button.onClick.RemoveAllListeners();
            locWindow.toGarageButton.button.onClick.AddListener(() =>
            {
                locWindow.CloseWindow();
                if (MainSceneManager.Current != null)
                {
                    MainSceneManager.Current.GotoGarage();
                }
            });


            PlayUISoundEffect(congratsSound, 0);
            locWindow.OpenWindow();
        }

        /// <summary>
        /// Loads the skin synchronously, falling back to the default skin, and reuses the addon
        /// unlock window.
        /// </summary>
        internal void ShowOpenedCarSkin(string carId, string skinId)
        {
            var carItem = Current.GetCarFromID(carId);
            var skinItem = LoadPlayerSkin(carId, skinId);

            var locWindow = Current.unlockAddonWindow;

            locWindow.itemIcon.sprite = skinItem.icon;
            locWindow.itemNameField.SetText(skinItem.skinName);
            locWindow.carNameField.SetText(carItem.carName);

            locWindow.closeButton.button.onClick.RemoveAllListeners();
            locWindow.closeButton.button.onClick.AddListener(() =>
            {
                locWindow.CloseWindow();
            });

            locWindow.toGarageButton.button.onClick.RemoveAllListeners();
            locWindow.toGarageButton.button.onClick.AddListener(() =>
            {
                locWindow.CloseWindow();
                if (MainSceneManager.Current != null)
                {
                    MainSceneManager.Current.GotoGarage();
                }
            });


            PlayUISoundEffect(congratsSound, 0);
            locWindow.OpenWindow();
        }

        /// <summary>
        /// Sets the layer on obj and, recursively, on every descendant. A null root does nothing.
        /// </summary>
        public static void SetObjectLayer(Transform obj, int newLayer)
        {
            if (obj == null)
                return;

            obj.gameObject.layer = newLayer;

            foreach (Transform child in obj)
            {
                if (child == null)
                    continue;

                SetObjectLayer(child, newLayer);
            }
        }
        #endregion
        #region UI

        #region PLACES
        #region MAIN_MENU_OBJECTS
        [BeginGroup("Loading", false, true)]
        public Canvas loadingCanvas;
        public Image loadingPanelImage;
        public Image loadingLogoImage;
        public FakeShadowedText loadingTextField;
        public FakeShadowedText tipsText;
        public AnimationCurve loadingCurve;
        public Canvas smallPreloaderCanvas;
        public Image smallPreloaderFill;

        /// <summary>
        /// Filled in Initiate from the tip1, tip2, ... texts. Both loading screens pick a random
        /// entry, so at least one tip must exist before ChangeScene or ShowPreloader runs.
        /// </summary>
        List<string> tipsTexts = new List<string>();

        /// <summary>
        /// True while DoChangeScene or ShowPreloader shows the full loading screen. The small
        /// preloader does not change it.
        /// </summary>
        bool isPreloaderActive = false;
        [BeginGroup("Info", false, true)]
        public UIWindow infoCanvas;
        public Garage.BaseGarageButton closeInfo;
        public FakeShadowedText infoTextField;
        #endregion

        #region DAILY_OBJECTS
        /// <summary>
        /// Becomes true once the main text group has loaded. Until then InitTextField queues text
        /// fields instead of setting them up.
        /// </summary>
        bool localeTextsLoaded = false;
        [BeginGroup("Daily", false, true)]
        public UIWindow dailyCanvas;
        public ScrollRect dailyScroll;
        public DailyMissionSlot[] dailySlots;
        public DailyMissionAllSlot dailyAllSlot;
        public Garage.BaseGarageButton upDailySlots;
        public Garage.BaseGarageButton downDailySlots;
        public Garage.BaseGarageButton closeDailySlots;
        #endregion

        #region ACHIEVEMENTS_OBJECTS
        [BeginGroup("Achievements UI", false, true)]
        public UIWindow achievementsCanvas;
        public Garage.AchievementSlot achievementSlotPref;
        public RectTransform achievementsCont;
        public Garage.BaseGarageButton closeAchievements;
        #endregion

        #region SETTINGS_OBJECTS
        [BeginGroup("Settings", false, true)]
        public UIWindow settingsCanvas;
        public Slider musicSlider;
        public Slider soundsSlider;
        public Garage.BaseGarageButton closeSettingsButton1;
        public Garage.BaseGarageButton closeSettingsButton2;
        #endregion

        #region LEADERBOARD_OBJECTS
        [BeginGroup("Leaderboard UI", false, true)]
        public UIWindow leaderboardCanvas;
        public LeaderboardSlot playerLeaderboardSlot;
        public LeaderboardSlot leaderboardSlotPref;
        public RectTransform leaderboardCont;
        public Garage.BaseGarageButton closeLeaderboard;
        public Color leaderboardColor1;
        public Color leaderboardColor2;
        #endregion

        #region SPANNERS_SHOP_OBJECTS
        [BeginGroup("Spanner shop", false, true)]
        public UIWindow spannerShopCanvas;
        public SpannersShop spannerShop;
        public Garage.BaseGarageButton closeSpannerShop;
        #endregion

        #region SOCIAL_OBJECTS
        [BeginGroup("Social window", false, true)]
        public SocialWindow socialWindow;
        public Garage.BaseGarageButton closeSocialWindow;
        #endregion

        #region UNLOCKS_OBJECTS

        [BeginGroup("Unlock items", false, true)]
        public UnlockItemWindow unlockLocationWindow;
        public UnlockItemWindow unlockItemWindow;
        public UnlockItemWindow unlockAddonWindow;
        #endregion

        #region SOUNDS
        [BeginGroup("Global Sounds", false, true)]
        public PreparedAudioSource uiAudioSource;
        public AudioClip buttonClick;
        public AudioClip buyComplete;
        public AudioClip buySpannersSound;
        public AudioClip addonFromCrateSound;
        public AudioClip congratsSound;
        public AudioClip crateMoney;
        public AudioClip crateSpanners;
        #endregion

        #region KITS
        #region KITS_OBJECTS
        [BeginGroup("Box Render", false, true)]
        public UIWindow kitBoxCanvas;
        public Alnolix.Utils.RenderObjectToUI renderKitBoxToUI;
        public Garage.BaseGarageButton openKitButton;
        public RawImage openKitImage;
        public Garage.BaseGarageButton unlockKitButton;
        public Garage.BaseGarageButton closeKitButton;
        public GameObject tapToOpen;
        public FakeShadowedText unlockPriceField;
        public FakeShadowedText kitNumberField;
        public AnimationController kitEmptyAnim;
        public FakeShadowedText kitEmptyField;
        public AnimationController kitMoneyAnim;
        public FakeShadowedText kitMoneyField;
        public AnimationController kitSpannersAnim;
        public FakeShadowedText kitSpannersField;
        public AnimationController kitPartsAnim;
        public FakeShadowedText kitPartsField;
        public Image kitPartsIcon;
        public AnimationController kitAddonAnim;
        public Image kitAddonIcon;

        public AnimationController simpleLightAnim;
        public AnimationController metalLightAnim;
        public AnimationController goldLightAnim;
        public AnimationController diamondLightAnim;

        public UIWindow partsRewardWindow;
        public Image partsRewardIcon;
        public FakeShadowedText partsRewardNameField;
        public FakeShadowedText partsRewardNumberField;
        public FakeShadowedText partsRewardProgressField;
        public RectTransform partsRewardFill;
        public FakeShadowedText partsRewardCarField;
        public Garage.BaseGarageButton partsRewardCloseButton1;
        public Garage.BaseGarageButton partsRewardCloseButton2;

        public UIWindow addonRewardWindow;
        public Image addonRewardIcon;
        public FakeShadowedText addonRewardNameField;
        public FakeShadowedText addonRewardCarField;
        public Garage.BaseGarageButton addonRewardCloseButton1;
        public Garage.BaseGarageButton addonRewardCloseButton2;

        public UIWindow moneyRewardWindow;
        public FakeShadowedText moneyRewardNumberField;
        public Garage.BaseGarageButton moneyRewardCloseButton1;
        public Garage.BaseGarageButton moneyRewardCloseButton2;

        public UIWindow spannersRewardWindow;
        public FakeShadowedText spannersRewardNumberField;
        public Garage.BaseGarageButton spannersRewardCloseButton1;
        public Garage.BaseGarageButton spannersRewardCloseButton2;

        public UIWindow emptyRewardWindow;
        public FakeShadowedText emptyRewardField;
        public Garage.BaseGarageButton emptyRewardCloseButton1;
        public Garage.BaseGarageButton emptyRewardCloseButton2;

        public UIWindow cellsWindow;
        public BoxCellButton[] cellsIcons;
        public FakeShadowedText cellsOpenField;
        public FakeShadowedText cellsPriceField;
        public Garage.BaseGarageButton cellsOpenButton;
        public Garage.BaseGarageButton cellsCloseButton;
        #endregion

        #region KITS_UI
        [BeginGroup("Bonus warnings", false, true)]
        #region SKIP_WARNING
        public UIWindow skipBoxWindow;
        public FakeShadowedText skipBoxField;
        public Garage.BaseGarageButton skipBoxOpenButton;
        public Garage.BaseGarageButton skipBoxCloseButton1;
        public Garage.BaseGarageButton skipBoxCloseButton2;

        public UIWindow skipCellsWindow;
        public Garage.BaseGarageButton skipCellsOpenButton;
        public Garage.BaseGarageButton skipCellsCloseButton1;
        public Garage.BaseGarageButton skipCellsCloseButton2;
        #endregion

        /// <summary>
        /// Warns that bonusCount crates will be left behind, with the number in yellow rich text
        /// and a plain-text fallback. Both close buttons confirm leaving and hide the crate view.
        /// The open button only dismisses the warning, so the player can keep opening.
        /// </summary>
        internal void ShowBonusSkipWarning(int bonusCount)
        {
            var cratesText = Variables.GetTextVar("main", "cratesW1");
            skipBoxField.SetRichText("<color=#f3fa00>" + bonusCount + "</color> " + cratesText, (bonusCount + cratesText));

            skipBoxCloseButton1.button.onClick.RemoveAllListeners();
            skipBoxCloseButton2.button.onClick.RemoveAllListeners();

            skipBoxCloseButton1.button.onClick.AddListener(ApplyBonusSkipWarning);
            skipBoxCloseButton2.button.onClick.AddListener(ApplyBonusSkipWarning);
            skipBoxOpenButton.button.onClick.RemoveAllListeners();
            skipBoxOpenButton.button.onClick.AddListener(CancelBonusSkipWarning);

            skipBoxWindow.OpenWindow();
        }

        void CancelBonusSkipWarning()
        {
            skipBoxWindow.CloseWindow();
        }

        /// <summary>
        /// Stops the crate animation and clears its completion callback before hiding, so no
        /// pending callback restarts anything on the hidden box.
        /// </summary>
        void ApplyBonusSkipWarning()
        {
            skipBoxWindow.CloseWindow();
            if(showingKitBox != null)
            {
                showingKitBox.anim.IsPlaying = false;
                showingKitBox.anim.AnimationCompleted = null;
            }

            HideKitBoxWindow();
        }

        /// <summary>
        /// Warns before leaving a gold crate that has some cells used. Confirming records the crate
        /// as lost and removes it from its list, saving and redrawing only outside a level. It then
        /// closes the cells and crate views. The open button returns to the cells.
        /// </summary>
        internal void ShowCellsSkipWarning(Dictionary<BonusKitType, List<BaseBonusKit>> crates, BonusKitType boxType, int index, BaseBonusKit kit)
        {
            UnityAction onClose = () =>
                {
                    // The Contains check keeps the crate from being counted as lost twice if it
                    // was already removed.
                    if (crates[boxType].Count > 0)
                    {
                        if (crates[boxType].Contains(kit))
                        {
                            GameStatistic.AddLostBonusKit(kit.KitType, 1);
                            GameStatistic.WriteChanges();
                            crates[boxType].Remove(kit);

                            if (LevelManager.Current == null)
                            {
                                SetPlayerCrates(crates);
                                if (GarageManager.Current != null)
                                {
                                    GarageManager.Current.RedrawCratesWindow(crates);
                                }
                            }
                        }
                    }

                    CloseCellsWindow();
                    skipCellsWindow.CloseWindow();
                    if (showingKitBox != null)
                    {
                        showingKitBox.anim.IsPlaying = false;
                        showingKitBox.anim.AnimationCompleted = null;
                    }

                    HideKitBoxWindow();
                };
            skipCellsCloseButton1.button.onClick.RemoveAllListeners();
            skipCellsCloseButton2.button.onClick.RemoveAllListeners();
            skipCellsCloseButton1.button.onClick.AddListener(onClose);
            skipCellsCloseButton2.button.onClick.AddListener(onClose);
            skipCellsOpenButton.button.onClick.RemoveAllListeners();

            skipCellsOpenButton.button.onClick.AddListener(CancelCellsSkipWarning);
            skipCellsWindow.OpenWindow();
        }

        void CancelCellsSkipWarning()
        {
            skipCellsWindow.CloseWindow();
        }

        #endregion

        #region KITS_VAR
        [BeginGroup("EventWindow", false, true)]
        public UIWindow eventWindow;
        public Garage.BaseGarageButton closeEventButt;

        [BeginGroup("Other", false, true)]
        public Sprite simpleKitOpenIcon;
        public Sprite simpleKitCloseIcon;
        public BonusKitComponent simpleKitPrefab;
        public Sprite metalKitOpenIcon;
        public Sprite metalKitCloseIcon;
        public BonusKitComponent metalKitPrefab;
        public Sprite goldKitOpenIcon;
        public Sprite goldKitCloseIcon;
        public BonusKitComponent goldKitPrefab;
        public Sprite diamondKitOpenIcon;
        public Sprite diamondKitCloseIcon;
        public BonusKitComponent diamondKitPrefab;

        #region KITS_METHODS
        /// <summary>
        /// Box currently on screen. The skip warnings stop its animation before hiding it.
        /// </summary>
        BonusKitComponent showingKitBox;
        internal AnimationController kitLightAnim;
        /// <summary>
        /// True while CloseBonusKitBox runs its closing animation.
        /// </summary>
        internal bool closeBonusKitBox = false;

        /// <summary>
        /// Shows crates[boxType][index] as a 3D box rendered into the UI and binds its buttons.
        /// Only a metal crate can be locked, in which case a one-spanner unlock button appears. A
        /// gold crate opens the cells window; any other opened crate starts OpenBonisKit. An
        /// unknown kit type ends without showing anything. index must be valid for the list.
        /// </summary>
        internal IEnumerator ShowKitBoxWindow(Dictionary<BonusKitType, List<BaseBonusKit>> crates, BonusKitType boxType, int index)
        {
            var kit = crates[boxType][index];
            BonusKitComponent kitBox = null;
            // Every kit type except metal is treated as openable immediately.
            bool isOpened = true;

            switch (kit.KitType)
            {
                case BonusKitType.Simple:
                    kitBox = Instantiate(simpleKitPrefab);
                    // The light chosen here is also used by HideKitBoxWindow, CloseBonusKitBox and
                    // both opening tasks, so this method must run before any of them.
                    kitLightAnim = simpleLightAnim;
                    break;
                case BonusKitType.Metal:
                    kitBox = Instantiate(metalKitPrefab);
                    kitBox.lockTransform.gameObject.SetActive(!kit.IsOpened);
                    isOpened = kit.IsOpened;
                    kitLightAnim = metalLightAnim;
                    break;
                case BonusKitType.Gold:
                    kitBox = Instantiate(goldKitPrefab);
                    kitLightAnim = goldLightAnim;
                    break;
                case BonusKitType.Diamond:
                    kitBox = Instantiate(diamondKitPrefab);
                    kitLightAnim = diamondLightAnim;
                    break;
                default:
                    yield break;
            }

            showingKitBox = kitBox;
            renderKitBoxToUI.SetRenderObject(kitBox.SelfTransform, Vector3.zero, true);
            renderKitBoxToUI.gameObject.SetActive(true);

            // Number shown as "x<n>". By default it is the size of this type's list. In a level
            // that shows found crates it is the level's found count, and while the social window
            // is open it is that window's count. A value of 1 or less hides the number.
            int otherCount = crates[boxType].Count;
            if (LevelManager.Current != null && LevelManager.Current.showFoundBonusKits)
            {
                otherCount = LevelManager.Current.GetFoundKitBoxCount(boxType);
            }
            else if (socialWindow.gameObject.activeSelf)
            {
                otherCount = socialWindow.GetCratesCount(boxType);
            }

            if (otherCount > 1)
            {
                kitNumberField.SetText("<size=75%>x</size>" + otherCount);
            }
            else
            {
                kitNumberField.SetText(string.Empty);
            }

            // Restarts the idle loop from its first frame.
            kitBox.anim.SetNormalizedTime(kitBox.stayAnimName, 0);
            kitBox.anim.IsLoop = true;
            kitBox.anim.IsPlaying = true;

            tapToOpen.SetActive(true);
            unlockKitButton.gameObject.SetActive(false);
            kitBoxCanvas.OpenWindow();

            float showBoxTimer = 0f;
            // Scales the box in with SmoothStep over about a third of a second, since the timer
            // grows by 3 per second. If the box is destroyed meanwhile, the loop stops.
            while (showBoxTimer < 1f)
            {
                showBoxTimer += Time.deltaTime * 3f;
                if (kitBox == null)
                    break;
                kitBox.SelfTransform.localScale = Vector3.one * Mathf.SmoothStep(0f, 1f, showBoxTimer);
                yield return null;
            }

            if (isOpened)
            {
                unlockKitButton.gameObject.SetActive(false);
            }
            else
            {
                unlockKitButton.gameObject.SetActive(true);
                unlockPriceField.SetText("1");

                unlockKitButton.button.onClick.RemoveAllListeners();
                // Spends one spanner to open the lock, saves the crates outside a level, and
                // restarts this window for the same crate so it appears unlocked. Without a
                // spanner the shop opens instead.
                unlockKitButton.button.onClick.AddListener(() =>
                {
                    if (PlayerSpanners >= 1)
                    {
                        kit.OpenKit();

                        ChangeSpannersAmount(-1);

                        if (LevelManager.Current == null)
                        {
                            SetPlayerCrates(crates);
                        }

                        BeginAction(ShowKitBoxWindow(crates, boxType, index));

                        if (GarageManager.Current != null)
                        {
                            GarageManager.Current.RedrawCratesWindow(crates);
                        }
                    }
                    else
                    {
                        ShowSpannersShop();
                    }
                });
            }

            openKitButton.button.onClick.RemoveAllListeners();
            openKitButton.button.onClick.AddListener(() =>
            {
                // Ignores taps while an opening or a cell reward is running, or while the open
                // animation is already playing.
                if (openBonisKit != null)
                {
                    return;
                }

                if (kitBox.anim.AnimationName == kitBox.openAnimName)
                {
                    return;
                }

                if (kit.KitType == BonusKitType.Gold)
                {
                    ShowCellsWindow(kitBox, crates, boxType, index);
                }
                else if (isOpened)
                {
                    // Listeners are removed before the opening starts, so a second tap cannot
                    // start another one.
                    openKitButton.button.onClick.RemoveAllListeners();

                    if (openBonisKit != null)
                    {
                        return;
                    }

                    openBonisKit = BeginAction(OpenBonisKit(kitBox, crates, boxType, index));
                }
                else
                {
                    // For a locked crate, plays the closed animation once and then returns to the
                    // looping idle animation.
                    kitBox.anim.SetNormalizedTime(kitBox.closedAnimName, 0);
                    kitBox.anim.IsLoop = false;
                    kitBox.anim.IsPlaying = true;
                    kitBox.anim.AnimationCompleted = (kAnim) =>
                    {
                        kitBox.anim.SetNormalizedTime(kitBox.stayAnimName, 0);
                        kitBox.anim.IsLoop = true;
                        kitBox.anim.IsPlaying = true;
                    };
                }
            });

            closeKitButton.button.onClick.RemoveAllListeners();
            // In a level, ShowSkipBonusKitWarning may take over and return true; the box then
            // stays until the warning is answered. Otherwise the box is hidden at once.
            closeKitButton.button.onClick.AddListener(() =>
            {
                if (LevelManager.Current == null || LevelManager.Current.ShowSkipBonusKitWarning() == false)
                {
                    kitBox.anim.IsPlaying = false;
                    kitBox.anim.AnimationCompleted = null;
                    HideKitBoxWindow();
                }
            });
        }

        /// <summary>
        /// Resets and hides the light, detaches the box from the UI renderer, closes the window and
        /// stops any running reward task. kitLightAnim must already have been set by
        /// ShowKitBoxWindow.
        /// </summary>
        internal void HideKitBoxWindow()
        {
            kitLightAnim.SetNormalizedTime("lightOn", 0);
            kitLightAnim.IsPlaying = false;
            kitLightAnim.Speed = 1f;
            kitLightAnim.gameObject.SetActive(false);

            renderKitBoxToUI.SetRenderObject(null, Vector3.zero, true);
            kitBoxCanvas.CloseWindow();
            renderKitBoxToUI.gameObject.SetActive(false);

            StopOpenBonusKitAnims();
        }

        /// <summary>
        /// Ends the running opening task and hides every reward animation; whole crates and gold
        /// cells share openBonisKit, so a cell opening is ended too. Rewards are granted and saved
        /// before these animations start, so stopping here loses nothing.
        /// </summary>
        internal void StopOpenBonusKitAnims()
        {
            if (openBonisKit != null)
            {
                EndAction(openBonisKit);
                openBonisKit = null;
            }

            kitEmptyAnim.IsPlaying = false;
            kitEmptyAnim.gameObject.SetActive(false);
            kitMoneyAnim.IsPlaying = false;
            kitMoneyAnim.gameObject.SetActive(false);
            kitSpannersAnim.IsPlaying = false;
            kitSpannersAnim.gameObject.SetActive(false);
            kitPartsAnim.IsPlaying = false;
            kitPartsAnim.gameObject.SetActive(false);
            kitAddonAnim.IsPlaying = false;
            kitAddonAnim.gameObject.SetActive(false);
        }

        /// <summary>
        /// Grants and saves everything a crate or cell gave, before any of it is shown. Money and
        /// spanners are added and the active level or garage is told. Parts are added per item and
        /// capped at partsToOpen; an item that reaches the cap goes into items and into fullAdded
        /// with 1. Every entry in items is then unlocked, and premium ones are also marked as
        /// bought.
        /// </summary>
        void ApplyBonusKitRewards(List<ShowAddonInfo> partsAdded, Dictionary<CarItemsInfo.SearchAddonData, int> fullAdded,
            ulong money, ulong spanners, List<BaseAddon.ItemPartsSet> itemsParts, List<CarItemsInfo.SearchAddonData> items)
        {
            ChangeMoneyAmount(money);
            ChangeSpannersAmount(spanners);

            if (money > 0)
            {
                if (LevelManager.Current != null)
                {
                    LevelManager.Current.OnPlayerMoneyAdded(money);
                }
                else if (GarageManager.Current != null)
                {
                    GarageManager.Current.OnPlayerMoneyAdded(money);
                }
            }

            if (spanners > 0)
            {
                if (LevelManager.Current != null)
                {
                    LevelManager.Current.OnPlayerSpannersAdded(spanners);
                }
                else if (GarageManager.Current != null)
                {
                    GarageManager.Current.OnPlayerSpannersAdded(spanners);
                }
            }

            if (itemsParts != null)
            {
                foreach (var itemParts in itemsParts)
                {
                    // Parts and flags are read and written back for each entry, so several entries
                    // for the same car build on each other.
                    Dictionary<string, int> changedAddons;
                    GetChangedAddons(itemParts.item.carId, out changedAddons);

                    Dictionary<string, int> addonsParts;
                    GetAddonsParts(itemParts.item.carId, out addonsParts);

                    if (addonsParts.ContainsKey(itemParts.item.name) == false)
                    {
                        // Worked example with partsToOpen 10. A new item given 12 parts is stored
                        // as 10 and completed. An item that had 7 and gets 5 also caps at 10 and
                        // completes. An item that had 3 and gets 5 is stored as 8 and not
                        // unlocked.
                        if (itemParts.partsNumber >= itemParts.item.partsToOpen)
                        {
                            addonsParts.Add(itemParts.item.name, itemParts.item.partsToOpen);
                            items.Add(itemParts.item);

                            if (fullAdded.ContainsKey(itemParts.item) == false)
                            {
                                fullAdded.Add(itemParts.item, 1);
                            }

                            partsAdded.Add(new ShowAddonInfo()
                            {
                                added = itemParts.partsNumber,
                                data = itemParts.item,
                                parts = addonsParts[itemParts.item.name]
                            });

                            if (changedAddons.ContainsKey(itemParts.item.name) == false)
                            {
                                // Marks the item with 2 in the changed-addons map; the unlock loop
                                // below sets the same value again.
                                changedAddons.Add(itemParts.item.name, 2);
                            }
                            else
                            {
                                changedAddons[itemParts.item.name] = 2;
                            }
                        }
                        else
                        {
                            addonsParts.Add(itemParts.item.name, itemParts.partsNumber);

                            partsAdded.Add(new ShowAddonInfo()
                            {
                                added = itemParts.partsNumber,
                                data = itemParts.item,
                                parts = addonsParts[itemParts.item.name]
                            });
                        }
                    }
                    else
                    {
                        if (addonsParts[itemParts.item.name] + itemParts.partsNumber >= itemParts.item.partsToOpen)
                        {
                            addonsParts[itemParts.item.name] = itemParts.item.partsToOpen;
                            items.Add(itemParts.item);

                            if (fullAdded.ContainsKey(itemParts.item) == false)
                            {
                                fullAdded.Add(itemParts.item, 1);
                            }

                            partsAdded.Add(new ShowAddonInfo()
                            {
                                added = itemParts.partsNumber,
                                data = itemParts.item,
                                parts = addonsParts[itemParts.item.name]
                            });

                            if (changedAddons.ContainsKey(itemParts.item.name) == false)
                            {
                                changedAddons.Add(itemParts.item.name, 2);
                            }
                            else
                            {
                                changedAddons[itemParts.item.name] = 2;
                            }
                        }
                        else
                        {
                            addonsParts[itemParts.item.name] += itemParts.partsNumber;

                            partsAdded.Add(new ShowAddonInfo()
                            {
                                added = itemParts.partsNumber,
                                data = itemParts.item,
                                parts = addonsParts[itemParts.item.name]
                            });
                        }
                    }

                    SetChangedAddons(itemParts.item.carId, changedAddons);
                    SetAddonsParts(itemParts.item.carId, addonsParts);
                }
            }

            // items holds both whole items from the kit and the ones just completed through parts.
            // Whole items not yet in fullAdded get 0, so ShowFullAddonReward plays its extra
            // animation for them but not for items completed through parts, which have 1.
            if (items != null && items.Count > 0)
            {
                foreach (var addon in items)
                {
                    Dictionary<string, int> changedAddons;
                    GetChangedAddons(addon.carId, out changedAddons);

                    if (fullAdded.ContainsKey(addon) == false)
                    {
                        fullAdded.Add(addon, 0);
                    }

                    if (changedAddons.ContainsKey(addon.name) == false)
                    {
                        changedAddons.Add(addon.name, 2);
                    }
                    else
                    {
                        changedAddons[addon.name] = 2;
                    }

                    SetChangedAddons(addon.carId, changedAddons);

                    if (addon.isSkin == false)
                    {
                        HashSet<string> available;
                        GetAvailableAddonsIDs(addon.carId, out available);

                        // HashSet.Add returns false for an item that is already unlocked, so the
                        // statistic counts each unlock once.
                        if (available.Add(addon.name) == true)
                        {
                            GameStatistic.OpenedAddons++;
                            SetAvailableAddons(addon.carId, available);
                        }

                        // Premium items also go into the bought list so they count as purchased.
                        if (addon.addonType == BaseAddon.AddonType.Premium)
                        {
                            List<string> addonsList;
                            GetBoughtAddonsIDs(addon.carId, out addonsList);

                            if (addonsList.Contains(addon.name) == false)
                            {
                                addonsList.Add(addon.name);
                                SetBoughtAddons(addon.carId, addonsList);
                            }
                        }
                    }
                    else
                    {
                        HashSet<string> available;
                        GetAvailableSkins(addon.carId, out available);

                        if (available.Add(addon.name) == true)
                        {
                            GameStatistic.OpenedAddons++;
                            SetAvailableSkins(addon.carId, available);
                        }

                        if (addon.addonType == BaseAddon.AddonType.Premium)
                        {
                            List<string> addonsList;
                            GetBoughtSkins(addon.carId, out addonsList);

                            if (addonsList.Contains(addon.name) == false)
                            {
                                addonsList.Add(addon.name);
                                SetBoughtSkins(addon.carId, addonsList);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays the rewards in a fixed order: money, spanners, each parts reward, then the
        /// remaining whole items. An empty-crate message appears if none of these applied. Each
        /// step runs an animation that a click or a new touch skips, then opens a window and waits
        /// until the player closes it. This is display only; all rewards were applied earlier.
        /// </summary>
        IEnumerator ShowBonusKitRewards(BonusKitComponent kitBox,
            ulong money, ulong spanners, List<ShowAddonInfo> partsAdded,
            Dictionary<CarItemsInfo.SearchAddonData, int> fullAdded,
            Dictionary<BonusKitType, List<BaseBonusKit>> crates, BonusKitType boxType, int index)
        {
            yield return null;

            bool empty = true;
            if (money > 0)
            {
                PlayUISoundEffect(crateMoney);

                kitMoneyField.SetText(GetDetailNumberString(money, "$"));
                kitMoneyAnim.gameObject.SetActive(true);
                kitMoneyAnim.SetNormalizedTime(0f);
                kitMoneyAnim.IsPlaying = true;
                while (kitMoneyAnim.IsPlaying)
                {
                    // Skip check: a left mouse press, or the first touch beginning in this frame.
                    if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
                    {
                        break;
                    }
                    yield return null;
                }
                kitMoneyAnim.IsPlaying = false;
                kitMoneyAnim.gameObject.SetActive(false);

                ShowMoneyWindow(money);
                // Waits until the close button bound in ShowMoneyWindow deactivates the window.
                while(moneyRewardWindow.gameObject.activeSelf)
                {
                    yield return null;
                }

                empty = false;
            }

            yield return null;

            if (spanners > 0)
            {
                PlayUISoundEffect(crateSpanners);

                kitSpannersField.SetText(GetDetailNumberString(spanners, string.Empty));
                kitSpannersAnim.gameObject.SetActive(true);
                kitSpannersAnim.SetNormalizedTime(0f);
                kitSpannersAnim.IsPlaying = true;
                while (kitSpannersAnim.IsPlaying)
                {
                    if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
                    {
                        break;
                    }
                    yield return null;
                }
                kitSpannersAnim.IsPlaying = false;
                kitSpannersAnim.gameObject.SetActive(false);

                ShowSpannersWindow(spanners);
                while (spannersRewardWindow.gameObject.activeSelf)
                {
                    yield return null;
                }

                empty = false;
            }

            yield return null;

            if (partsAdded != null && partsAdded.Count > 0)
            {
                foreach (var info in partsAdded)
                {
                    info.Init();

                    PlayUISoundEffect(addonFromCrateSound);

                    kitPartsField.SetText(info.added.ToString());
                    kitPartsIcon.sprite = info.itemIcon;

                    kitPartsAnim.gameObject.SetActive(true);
                    kitPartsAnim.SetNormalizedTime(0f);
                    kitPartsAnim.IsPlaying = true;
                    while (kitPartsAnim.IsPlaying)
                    {
                        if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
                        {
                            break;
                        }
                        yield return null;
                    }
                    kitPartsAnim.IsPlaying = false;
                    kitPartsAnim.gameObject.SetActive(false);

                    ShowPartsWindow(info);
                    while (partsRewardWindow.gameObject.activeSelf)
                    {
                        yield return null;
                    }

                    // An item completed by these parts is shown right after its parts window, then
                    // removed from fullAdded so the loop below does not show it again. The removal
                    // is allowed because this loop walks partsAdded, not fullAdded.
                    if(fullAdded.ContainsKey(info.data))
                    {
                        int st = fullAdded[info.data];
                        var kvp = new KeyValuePair<CarItemsInfo.SearchAddonData, int>(info.data, st);
                        fullAdded.Remove(info.data);
                        yield return ShowFullAddonReward(kvp);
                    }
                }

                empty = false;
            }

            yield return null;

            // Items still here came whole from the kit.
            if (fullAdded != null && fullAdded.Count > 0)
            {
                foreach (var kvp in fullAdded)
                {
                    PlayUISoundEffect(addonFromCrateSound);
                    yield return ShowFullAddonReward(kvp);
                }

                empty = false;
            }

            yield return null;

            if(empty == true)
            {
                // The emptyCell text holds phrases separated by ';', and one of them is picked at
                // random.
                string[] randomPhrases = Variables.GetTextVar("main", "emptyCell").Split(';');
                kitEmptyField.SetText(randomPhrases[UnityEngine.Random.Range(0, randomPhrases.Length)]);
                kitEmptyAnim.gameObject.SetActive(true);
                kitEmptyAnim.SetNormalizedTime(0f);
                kitEmptyAnim.IsPlaying = true;
                while (kitEmptyAnim.IsPlaying)
                {
                    if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
                    {
                        break;
                    }
                    yield return null;
                }
                kitEmptyAnim.IsPlaying = false;
                kitEmptyAnim.gameObject.SetActive(false);

                ShowEmptyWindow(Variables.GetTextVar("main", "emptyCell1"));
                while (emptyRewardWindow.gameObject.activeSelf)
                {
                    yield return null;
                }
            }

            yield return null;
        }
        /// <summary>
        /// Shows the unlock window for one item, loaded from the skin or addon folder. A value of
        /// 1, meaning completed through parts, skips the pop animation; any other value plays it
        /// first.
        /// </summary>
        IEnumerator ShowFullAddonReward(KeyValuePair<CarItemsInfo.SearchAddonData, int> kvp)
        {
            Sprite icon;
            string title;

            if (kvp.Key.isSkin)
            {
                var item = Resources.Load<BaseSkin>(ContentPath + "PlayerCars/" + kvp.Key.carId + "/Skins/" + kvp.Key.name);
                icon = item.icon;
                title = item.skinName;
            }
            else
            {
                var item = Resources.Load<BaseAddon>(ContentPath + "PlayerCars/" + kvp.Key.carId + "/addons/" + kvp.Key.name);
                icon = item.icon;
                title = item.title;
            }

            if (kvp.Value != 1)
            {
                kitAddonIcon.sprite = icon;

                kitAddonAnim.gameObject.SetActive(true);
                kitAddonAnim.SetNormalizedTime(0f);
                kitAddonAnim.IsPlaying = true;
                while (kitAddonAnim.IsPlaying)
                {
                    if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
                    {
                        break;
                    }
                    yield return null;
                }
                kitAddonAnim.IsPlaying = false;
                kitAddonAnim.gameObject.SetActive(false);
            }

            PlayUISoundEffect(congratsSound);

            ShowAddonWindow(title, kvp.Key.carId, icon);
            while (addonRewardWindow.gameObject.activeSelf)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Plays the open animation and the light backwards, then shrinks the box over about a
        /// third of a second. Outside the main scene, and unless the level shows found crates, it
        /// then shows the next crate of the same type, or hides the view when none are left.
        /// </summary>
        IEnumerator CloseBonusKitBox(BonusKitComponent kitBox, Dictionary<BonusKitType, List<BaseBonusKit>> crates, BonusKitType boxType, int index)
        {
            closeBonusKitBox = true;
            kitBox.anim.SetNormalizedTime(kitBox.openAnimName, 1);
            kitBox.anim.Speed = -1f;
            kitBox.anim.IsLoop = false;
            kitBox.anim.IsPlaying = true;

            kitLightAnim.gameObject.SetActive(true);
            kitLightAnim.SetNormalizedTime("lightOn", 1);
            kitLightAnim.Speed = -1f;
            kitLightAnim.IsLoop = false;
            kitLightAnim.IsPlaying = true;

            while (kitBox.anim.IsPlaying == true)
            {
                yield return null;
            }

            float showBoxTimer = 0f;
            while (showBoxTimer < 1f)
            {
                showBoxTimer += Time.deltaTime * 3f;
                if (kitBox == null)
                    break;
                kitBox.SelfTransform.localScale = Vector3.one * Mathf.SmoothStep(1f, 0f, showBoxTimer);
                yield return null;
            }

            if (MainSceneManager.Current == null)
            {
                if (LevelManager.Current == null || LevelManager.Current.showFoundBonusKits == false)
                {
                    if (crates[boxType].Count > 0)
                    {
                        // The opened crate was already removed, so the same index now holds the
                        // next crate; past the end it wraps to the first. Example: crates at
                        // indices 0 to 2, opening index 2 leaves two crates, and index 2 wraps to
                        // 0.
                        if (index >= crates[boxType].Count)
                        {
                            index = 0;
                        }

                        BeginAction(ShowKitBoxWindow(crates, boxType, index));
                    }
                    else
                    {
                        HideKitBoxWindow();
                    }
                }
            }

            kitLightAnim.IsPlaying = false;
            closeBonusKitBox = false;
        }

        /// <summary>
        /// The single running opening task, shared by whole crates and gold cells. The buttons
        /// check it so only one opening runs at a time, and each task clears it when it ends.
        /// </summary>
        IEnumerator openBonisKit;
        /// <summary>
        /// Opens a whole crate. While the small preloader shows, the kit rolls money, spanners,
        /// parts and whole items, and the rewards are applied. The opening is counted, the crate
        /// removed from its list and the lists saved outside a level. Only then do the open
        /// animation, the rewards and the closing run. Since the crate is removed before any
        /// animation, stopping this task later cannot grant it twice.
        /// </summary>
        IEnumerator OpenBonisKit(BonusKitComponent kitBox, Dictionary<BonusKitType, List<BaseBonusKit>> crates, BonusKitType boxType, int index)
        {
            var kit = crates[boxType][index];
            Current.ShowSmallPreloader();
            var money = kit.GetMoney();
            var spanners = kit.GetSpanners();
            List<BaseAddon.ItemPartsSet> itemsParts = new List<BaseAddon.ItemPartsSet>();
            yield return kit.GetAddonParts(itemsParts);

            List<CarItemsInfo.SearchAddonData> items = new List<CarItemsInfo.SearchAddonData>();
            yield return kit.GetFullAddons(items);

            List<ShowAddonInfo> partsAdded = new List<ShowAddonInfo>();
            Dictionary<CarItemsInfo.SearchAddonData, int> fullAdded = new Dictionary<CarItemsInfo.SearchAddonData, int>();

            ApplyBonusKitRewards(partsAdded, fullAdded, (ulong)money, (ulong)spanners, itemsParts, items);

            GameStatistic.AddOpenedBonusKit(boxType, 1);

            // After this removal, index points at the next crate of the same type, which
            // CloseBonusKitBox relies on.
            crates[boxType].RemoveAt(index);

            if (LevelManager.Current == null)
            {
                SetPlayerCrates(crates);
            }

            if (GarageManager.Current != null)
            {
                GarageManager.Current.RedrawCratesWindow(crates);
            }

            kitBox.anim.SetNormalizedTime(kitBox.openAnimName, 0);
            kitBox.anim.IsLoop = false;
            kitBox.anim.IsPlaying = true;

            kitLightAnim.gameObject.SetActive(true);
            kitLightAnim.SetNormalizedTime("lightOn", 0);
            kitLightAnim.Speed = 1f;
            kitLightAnim.IsLoop = false;
            kitLightAnim.IsPlaying = true;

            tapToOpen.SetActive(false);

            Current.HideSmallPreloader();

            yield return ShowBonusKitRewards(kitBox, (ulong)money, (ulong)spanners, partsAdded, fullAdded, crates, boxType, index);

            yield return CloseBonusKitBox(kitBox, crates, boxType, index);

            // The statistics from this opening are written once the whole sequence has finished.
            GameStatistic.WriteChanges();
            openBonisKit = null;
        }

        /// <summary>
        /// Full width of the progress bar, captured on first use before any scaling, because each
        /// call overwrites the bar's sizeDelta.
        /// </summary>
        Vector2 partsRewardFillSize;
        void ShowPartsWindow(ShowAddonInfo info)
        {
            partsRewardIcon.sprite = info.itemIcon;
            partsRewardNameField.SetText(info.itemTitle);
            partsRewardNumberField.SetText(string.Format(Variables.GetTextVar("main", "piecesOf"), info.added));
            partsRewardProgressField.SetText(info.parts + "/" + info.data.partsToOpen);
            partsRewardCarField.SetText(GetCarFromID(info.data.carId).carName);

            if (partsRewardFillSize.x == 0)
            {
                partsRewardFillSize = partsRewardFill.sizeDelta;
            }
            var size = partsRewardFillSize;
            // Example: full width 300 with 4 of 10 parts gives a width of 120.
            size.x *= (info.parts / (float)info.data.partsToOpen);
            partsRewardFill.sizeDelta = size;

            partsRewardWindow.OpenWindow();
            partsRewardCloseButton1.button.onClick.RemoveAllListeners();
            partsRewardCloseButton1.button.onClick.AddListener(ClosePartsWindow);
            partsRewardCloseButton2.button.onClick.RemoveAllListeners();
            partsRewardCloseButton2.button.onClick.AddListener(ClosePartsWindow);
        }

        void ClosePartsWindow()
        {
            partsRewardWindow.CloseWindow();
        }

        void ShowAddonWindow(string title, string carId, Sprite icon)
        {
            addonRewardIcon.sprite = icon;
            addonRewardNameField.SetText(title);
            addonRewardCarField.SetText(GetCarFromID(carId).carName);

            addonRewardWindow.OpenWindow();
            addonRewardCloseButton1.button.onClick.RemoveAllListeners();
            addonRewardCloseButton1.button.onClick.AddListener(CloseAddonWindow);
            addonRewardCloseButton2.button.onClick.RemoveAllListeners();
            addonRewardCloseButton2.button.onClick.AddListener(CloseAddonWindow);
        }

        void CloseAddonWindow()
        {
            addonRewardWindow.CloseWindow();
        }

        void ShowMoneyWindow(ulong number)
        {
            moneyRewardNumberField.SetText(GetDetailNumberString(number, string.Empty));

            moneyRewardWindow.OpenWindow();
            moneyRewardCloseButton1.button.onClick.RemoveAllListeners();
            moneyRewardCloseButton1.button.onClick.AddListener(CloseMoneyWindow);
            moneyRewardCloseButton2.button.onClick.RemoveAllListeners();
            moneyRewardCloseButton2.button.onClick.AddListener(CloseMoneyWindow);
        }

        void CloseMoneyWindow()
        {
            moneyRewardWindow.CloseWindow();
        }

        void ShowSpannersWindow(ulong number)
        {
            spannersRewardNumberField.SetText(GetDetailNumberString(number, String.Empty));

            spannersRewardWindow.OpenWindow();
            spannersRewardCloseButton1.button.onClick.RemoveAllListeners();
            spannersRewardCloseButton1.button.onClick.AddListener(CloseSpannersWindow);
            spannersRewardCloseButton2.button.onClick.RemoveAllListeners();
            spannersRewardCloseButton2.button.onClick.AddListener(CloseSpannersWindow);
        }

        void CloseSpannersWindow()
        {
            spannersRewardWindow.CloseWindow();
        }

        void ShowEmptyWindow(string text)
        {
            emptyRewardField.SetText(text);

            emptyRewardWindow.OpenWindow();
            emptyRewardCloseButton1.button.onClick.RemoveAllListeners();
            emptyRewardCloseButton1.button.onClick.AddListener(CloseEmptyWindow);
            emptyRewardCloseButton2.button.onClick.RemoveAllListeners();
            emptyRewardCloseButton2.button.onClick.AddListener(CloseEmptyWindow);
        }

        void CloseEmptyWindow()
        {
            emptyRewardWindow.CloseWindow();
        }

        /// <summary>
        /// Updates the text showing how many cells are ready to open.
        /// </summary>
        void RedrawReadyToOpenCells(GoldBonusKit kit)
        {
            cellsOpenField.SetText(string.Format(Variables.GetTextVar("main", "canOpenCells"), kit.GetOpenedCellsCount()));
        }

        /// <summary>
        /// Sets up the gold crate's cell grid. Used cells show as opened. The others show as
        /// unlocked while the kit reports cells ready to open, and as locked otherwise. Each unused
        /// cell gets a click handler. cellsIcons needs at least GetCellsCount entries. The
        /// one-spanner open button stays visible while fewer cells are ready than unused cells
        /// remain.
        /// </summary>
        void ShowCellsWindow(BonusKitComponent kitBox, Dictionary<BonusKitType, List<BaseBonusKit>> crates, BonusKitType boxType, int kitIndex)
        {
            GoldBonusKit kit = (GoldBonusKit)crates[boxType][kitIndex];
            var cellsCount = kit.GetCellsCount();

            for (int i = 0; i < cellsCount; i++)
            {
                var cell = kit.GetCellAt(i);
                var cellIcon = cellsIcons[i];

                cellIcon.cellButton.button.onClick.RemoveAllListeners();

                // Every icon is reset to locked first, so no state from a previous crate remains.
                cellIcon.Locked();

                if (cell.IsUsed == true)
                {
                    cellIcon.Opened(true);
                    continue;
                }

                if(kit.GetOpenedCellsCount() > 0)
                {
                    cellIcon.Unlocked();
                }
                else
                {
                    cellIcon.Locked();
                }

                PrepareCell(kitBox, crates, boxType, kitIndex, i);
            }

            cellsOpenField.SetText(string.Format(Variables.GetTextVar("main", "canOpenCells"), kit.GetOpenedCellsCount()));
            cellsPriceField.SetText("1");

            cellsWindow.OpenWindow();
            cellsCloseButton.button.onClick.RemoveAllListeners();
            cellsCloseButton.button.onClick.AddListener(() =>
            {
                // If the same gold crate is still at kitIndex and is partly used, closing asks for
                // confirmation, since leaving loses the remaining cells. Otherwise the window
                // simply closes.
                if (crates[boxType].Count > kitIndex)
                {
                    var checkKit = crates[boxType][kitIndex];

                    if (checkKit.KitType == BonusKitType.Gold)
                    {
                        var goldKit = (GoldBonusKit)checkKit;

                        if (goldKit.HasUsedCells() && goldKit.IsAllCellsUsed() == false)
                        {
                            ShowCellsSkipWarning(crates, boxType, kitIndex, checkKit);
                            return;
                        }
                    }
                }


                CloseCellsWindow();
            });

            cellsOpenButton.button.onClick.RemoveAllListeners();

            if (kit.GetOpenedCellsCount() < kit.NotUsedCellsCount())
            {
                cellsOpenButton.gameObject.SetActive(true);
                cellsOpenButton.button.onClick.AddListener(() =>
                {
                    // For one spanner, makes one more cell ready to open. It saves outside a
                    // level, refreshes the unused icons and the counter, and hides the button once
                    // every unused cell is ready.
                    if (PlayerSpanners >= 1)
                    {
                        kit.OpenCell();

                        ChangeSpannersAmount(-1);

                        if (LevelManager.Current == null)
                        {
                            SetPlayerCrates(crates);
                        }

                        for (int i = 0; i < cellsCount; i++)
                        {
                            var cell = kit.GetCellAt(i);
                            var cellIcon = cellsIcons[i];

                            if (cell.IsUsed == true)
                                continue;

                            if (kit.GetOpenedCellsCount() > 0)
                            {
                                cellIcon.Unlocked();
                            }
                            else
                            {
                                cellIcon.Locked();
                            }
                        }

                        cellsOpenField.SetText(string.Format(Variables.GetTextVar("main", "canOpenCells"), kit.GetOpenedCellsCount()));

                        if (kit.GetOpenedCellsCount() >= kit.NotUsedCellsCount())
                        {
                            cellsOpenButton.gameObject.SetActive(false);
                        }

                        if (GarageManager.Current != null)
                        {
                            GarageManager.Current.RedrawCratesWindow(crates);
                        }
                    }
                    else
                    {
                        ShowSpannersShop();
                    }
                });
            }
            else
            {
                cellsOpenButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Binds a cell click that reads the kit from the list at click time, so it sees cells made
        /// ready since the window was built. The click is ignored if the list is empty, no cell is
        /// ready, or an opening is already running.
        /// </summary>
        void PrepareCell(BonusKitComponent kitBox, Dictionary<BonusKitType, List<BaseBonusKit>> crates, BonusKitType boxType, int kitIndex, int cellIndex)
        {
            var cellIcon = cellsIcons[cellIndex];

            cellIcon.cellButton.button.onClick.AddListener(() =>
            {
                if (crates[boxType].Count == 0)
                {
                    return;
                }

                var kit = (GoldBonusKit)crates[boxType][kitIndex];
                var cell = kit.GetCellAt(cellIndex);

                if (kit.GetOpenedCellsCount() == 0)
                {
                    return;
                }

                if (openBonisKit != null)
                {
                    return;
                }

                openBonisKit = BeginAction(OpenCell(kitBox, crates, boxType, kitIndex, cellIndex));
            });
        }

        /// <summary>
        /// Opens one gold-crate cell. The cell is marked used and its reward rolled and applied. If
        /// it was the last cell, the crate is counted as opened, removed from its list, and its
        /// open animation plays. The lists are saved outside a level and the reward is shown. After
        /// the last cell the cells window and the crate close; otherwise the unused cell icons are
        /// refreshed.
        /// </summary>
        IEnumerator OpenCell(BonusKitComponent kitBox, Dictionary<BonusKitType, List<BaseBonusKit>> crates, BonusKitType boxType, int kitIndex, int cellIndex)
        {
            var kit = (GoldBonusKit)crates[boxType][kitIndex];
            var cell = kit.GetCellAt(cellIndex);

            // Re-checks the state, which may have changed between the click and this frame. In
            // that case it yields once and clears openBonisKit so later clicks work.
            if (kit.GetOpenedCellsCount() == 0 || cell.isUsed == true)
            {
                yield return null;
                openBonisKit = null;
                yield break;
            }

            var cellIcon = cellsIcons[cellIndex];

            // The cell is marked used before its reward is rolled, so it cannot be opened twice.
            kit.UseCell(cellIndex);

            var money = new GoldBonusKit.GoldBonusKitCell.NumbewrReward();
            var spanners = new GoldBonusKit.GoldBonusKitCell.NumbewrReward();
            var itemsParts = new List<BaseAddon.ItemPartsSet>();
            var items = new List<CarItemsInfo.SearchAddonData>();

            Current.ShowSmallPreloader();

            yield return cell.GetReward(money, spanners, itemsParts);

            List<ShowAddonInfo> partsAdded = new List<ShowAddonInfo>();
            Dictionary<CarItemsInfo.SearchAddonData, int> fullAdded = new Dictionary<CarItemsInfo.SearchAddonData, int>();

            ApplyBonusKitRewards(partsAdded, fullAdded, (ulong)money.number, (ulong)spanners.number, itemsParts, items);

            RedrawReadyToOpenCells(kit);

            if (kit.IsAllCellsUsed() == true)
            {
                GameStatistic.AddOpenedBonusKit(boxType, 1);

                crates[boxType].RemoveAt(kitIndex);

                if (GarageManager.Current != null)
                {
                    GarageManager.Current.RedrawCratesWindow(crates);
                }

                kitBox.anim.SetNormalizedTime(kitBox.openAnimName, 0);
                kitBox.anim.IsLoop = false;
                kitBox.anim.IsPlaying = true;

                kitLightAnim.gameObject.SetActive(true);
                kitLightAnim.SetNormalizedTime("lightOn", 0);
                kitLightAnim.Speed = 1f;
                kitLightAnim.IsLoop = false;
                kitLightAnim.IsPlaying = true;

                tapToOpen.SetActive(false);
            }

            if (LevelManager.Current == null)
            {
                SetPlayerCrates(crates);
            }

            {
                cellIcon.Opened(false);
                Current.HideSmallPreloader();

                yield return ShowBonusKitRewards(kitBox, (ulong)money.number, (ulong)spanners.number, partsAdded, fullAdded, crates, boxType, kitIndex);

                if (kit.IsAllCellsUsed() == true)
                {
                    CloseCellsWindow();
                    yield return CloseBonusKitBox(kitBox, crates, boxType, kitIndex);
                }
                else
                {
                    var cellCount = kit.GetCellsCount();
                    for (int i = 0; i < cellCount; i++)
                    {
                        var availableCell = kit.GetCellAt(i);
                        var availableIcon = cellsIcons[i];

                        if (availableCell.IsUsed == true)
                            continue;

                        if (kit.GetOpenedCellsCount() > 0)
                        {
                            availableIcon.Unlocked();
                        }
                        else
                        {
                            availableIcon.Locked();
                        }
                    }
                }
            }



            GameStatistic.WriteChanges();
            openBonisKit = null;
        }

        void CloseCellsWindow()
        {
            cellsWindow.CloseWindow();
        }
        #endregion
        #endregion
        #endregion
        #endregion
        #endregion

        #region INIT

        /// <summary>
        /// Startup is spread over many frames, and Initiated stays false until its last step.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            BeginAction(Initiate());
        }

        /// <summary>
        /// Startup sequence whose order matters, because later steps use earlier results:
        /// achievement maps before any achievement call, locale texts before tips and text fields,
        /// saved volumes before the sliders. Each service step waits at most 30 seconds of game
        /// time, and late callbacks are dropped through RequestUtil. The small preloader stays
        /// visible until the end.
        /// </summary>
        private IEnumerator Initiate()
        {
            ShowSmallPreloader();

            // The intro plays only on the first start. It waits two end-of-frame points, then for
            // a portrait orientation, before the video switches to landscape, and the intro is
            // marked done afterwards.
            if(!PlayerPrefs.HasKey("firstStartIntro"))
            {
                yield return UpdateManager.AfterEndOfFrame;
                yield return UpdateManager.AfterEndOfFrame;
                while(Screen.orientation != ScreenOrientation.Portrait && Screen.orientation != ScreenOrientation.PortraitUpsideDown)
                {
                    yield return null;
                }
                yield return PlayIntroVideo(ContentPath + "fullIntro.mp4");
                PlayerPrefs.SetString("firstStartIntro", "done");
            }

            achievementsFromGameId = new Dictionary<string, ServiceManager.GameAchievement>();
            achievementsFromServiceId = new Dictionary<string, ServiceManager.GameAchievement>();

            foreach (var ach in gameAchievements)
            {
                // Placeholders until the service sends real names. ShowAchievements falls back to
                // completeDescription whenever description is empty.
                ach.name = "Not Loaded";
                ach.description = ach.gameId;

                // Game ids and service ids must each be unique across gameAchievements, since
                // Dictionary.Add throws on a repeat.
                achievementsFromGameId.Add(ach.gameId, ach);
                achievementsFromServiceId.Add(ach.serviceId, ach);
            }

            CheckEventLocation();

            yield return LoadContents();


            socialWindow.InitSocialWindow();

            // Collects tip1, tip2, ... up to the first missing one, formatting each with tipHeader
            // as argument {0}.
            int tipsCount = 1;
            string tipText = Variables.GetTextVar("main", "tip" + tipsCount, string.Empty);

            while(string.IsNullOrEmpty(tipText) == false)
            {
                tipsTexts.Add(string.Format(tipText, Variables.GetTextVar("main", "tipHeader")));
                tipsCount++;
                tipText = Variables.GetTextVar("main", "tip" + tipsCount, string.Empty);
            }
            // From here on, number strings group digits with spaces, so 1234567 prints as "1 234
            // 567".
            nfi.NumberGroupSeparator = " ";
            yield return null;

            // Initializes each social platform in turn. InitSocial waits for the platform's
            // callback without a time limit.
            foreach (var sp in Enum.GetValues(typeof(SocialManager.SocialPlatform)))
            {
                yield return InitSocial((SocialManager.SocialPlatform)sp);
            }

            BaseCombo.InitComboTags();

            // Saved volumes replace the defaults before the sliders are filled below.
            musicVolume = PlayerPrefs.GetFloat("musicVolume", musicVolume);
            effectsVolume = PlayerPrefs.GetFloat("effectsVolume", effectsVolume);

            closeSettingsButton1.button.onClick.AddListener(()=> 
            {
                settingsCanvas.CloseWindow();
            });

            closeSettingsButton2.button.onClick.AddListener(() =>
            {
                settingsCanvas.CloseWindow();
            });

            closeEventButt.button.onClick.AddListener(() =>
            {
                eventWindow.CloseWindow();
            });

            closeInfo.button.onClick.AddListener(() =>
            {
                infoCanvas.CloseWindow();
            });

            //Daily
            upDailySlots.button.onClick.AddListener(() =>
            {
                // Moves the scroll position by one slot's share, so 0.25 with four slots, and also
                // changes the scroll velocity.
                dailyScroll.verticalNormalizedPosition += 1f / dailySlots.Length;
                dailyScroll.velocity -= new Vector2(0, 1000);
            });

            downDailySlots.button.onClick.AddListener(() =>
            {
                dailyScroll.verticalNormalizedPosition -= 1f / dailySlots.Length;
                dailyScroll.velocity += new Vector2(0, 1000);
            });

            closeDailySlots.button.onClick.AddListener(() =>
            {
                dailyCanvas.CloseWindow();
            });

            //Achievements
            achievementSlotPref.gameObject.SetActive(false);
            // The row templates are hidden and detached, so clearing the containers never destroys
            // them.
            achievementSlotPref.SelfTransform.SetParent(null);
            closeAchievements.button.onClick.AddListener(() =>
            {
                achievementsCanvas.CloseWindow();
            });

            //Leaderboard
            leaderboardSlotPref.gameObject.SetActive(false);
            leaderboardSlotPref.SelfTransform.SetParent(null);
            closeLeaderboard.button.onClick.AddListener(() =>
            {
                leaderboardCanvas.CloseWindow();
            });

            //Spanner shop
            closeSpannerShop.button.onClick.AddListener(() =>
            {
                spannerShopCanvas.CloseWindow();
            });

            //Social
            closeSocialWindow.button.onClick.AddListener(() =>
            {
                socialWindow.CloseWindow();
            });

            // The slider handlers go through MusicVolume and EffectsVolume, which apply and save
            // every change.
            musicSlider.value = musicVolume;
            musicSlider.onValueChanged.AddListener((v) =>
            {
                MusicVolume = v;
            });

            soundsSlider.value = effectsVolume;
            soundsSlider.onValueChanged.AddListener((v) =>
            {
                EffectsVolume = v;
            });



            var nowDate = DateTime.UtcNow;
            var dailyMissions = Resources.Load<DailyMissions>(ContentPath + "DailyMissions");
            var dailyMissionsData = PlayerPrefs.GetString("lmdsvryt73456", string.Empty);
            if(string.IsNullOrEmpty(dailyMissionsData) == false)
            {
                try
                {
                    dailyMissionsData = Decrypt(dailyMissionsData);
                }
                catch
                {
                    dailyMissionsData = string.Empty;
                }
            }

            // The parser receives the current UTC time. An empty result makes a fresh set, which
            // is saved at once; this covers no saved data and data that could not be decoded.
            LevelManager.dailyMissions = DailyMissions.ParseDailyMissionsStringData(dailyMissionsData, nowDate);
            if (LevelManager.dailyMissions.Count == 0)
            {
                LevelManager.dailyMissions = dailyMissions.GenerateDailyMissions();
                SaveDailyMissions();
            }

            var requestTimer = new RequestUtil();
            bool servicesSuccess = false;
            // Signs in only when no attempt has been made yet. After a successful sign-in the
            // achievements and then the leaderboard are loaded, each with its own 30-second wait.
            if (ServiceManager.GetServiceAuthStatus() == ServiceManager.ServiceAuthStatus.None)
            {
                
                float reqTimer = 0;
                // reqTimer adds Time.deltaTime, so it measures scaled game time.
                ServiceManager.AuthService((result) =>
                {
                    if (requestTimer.isTimeout)
                        return;
                    requestTimer.isComplete = true;
                    servicesSuccess = result;
                });

                while (requestTimer.isComplete == false)
                {
                    reqTimer += Time.deltaTime;
                    if(reqTimer >= 30f)
                    {
                        requestTimer.isTimeout = true;
                        servicesSuccess = false;
                        break;
                    }
                    yield return null;
                }

                if (servicesSuccess)
                {
                    servicesSuccess = false;
                    requestTimer = new RequestUtil();
                    reqTimer = 0;

                    // Copies remote names, descriptions and progress into the local objects,
                    // capping progress at 1. Unknown service ids get placeholders through
                    // GetAchievementFromServiceID.
                    ServiceManager.LoadGameAchievements((result) =>
                    {
                        if (requestTimer.isTimeout)
                            return;
                        requestTimer.isComplete = true;

                        if (result != null && result.Count > 0)
                        {
                            foreach (var pair in result)
                            {
                                var localAchiev = GetAchievementFromServiceID(pair.Key);
                                var remoteAchiev = pair.Value;

                                localAchiev.name = remoteAchiev.name;
                                localAchiev.description = remoteAchiev.description;
                                localAchiev.progress = remoteAchiev.progress;
                                if (localAchiev.progress >= 1d)
                                {
                                    localAchiev.progress = 1d;
                                    localAchiev.isComplete = true;
                                }
                            }
                            achievementsLoaded = true;
                        }
                    });

                    while (requestTimer.isComplete == false)
                    {
                        reqTimer += Time.deltaTime;
                        if (reqTimer >= 30f)
                        {
                            requestTimer.isTimeout = true;
                            servicesSuccess = false;
                            break;
                        }
                        yield return null;
                    }

                    servicesSuccess = false;
                    requestTimer = new RequestUtil();
                    reqTimer = 0;
                    ServiceManager.LoadGameLeaderboard(leaderboardServiceID, 1, 100,
                        (playerScore, leaders) =>
                        {
                            if (requestTimer.isTimeout)
                                return;
                            requestTimer.isComplete = true;

                            playerLeaderScore = playerScore;
                            gameLeaders = leaders;
                        }
                        );

                    while (requestTimer.isComplete == false)
                    {
                        reqTimer += Time.deltaTime;
                        if (reqTimer >= 30f)
                        {
                            requestTimer.isTimeout = true;
                            servicesSuccess = false;
                            break;
                        }
                        yield return null;
                    }
                }
            }

            // Registers every spanner pack and special offer as a consumable product. All ids must
            // be distinct, since iapProducts.Add throws on a repeat.
            if (ServiceManager.PurchaseInitStatus == ServiceManager.ServiceAuthStatus.None)
            {
                requestTimer = new RequestUtil();
                float reqTimer = 0;
                servicesSuccess = false;

                var iapProducts = new Dictionary<string, ProductType>();
                var packs = new Dictionary<string, SpannerPackItem>();

                foreach (var pack in spannerPacks)
                {
                    iapProducts.Add(pack.packId, ProductType.Consumable);
                    packs.Add(pack.packId, pack);
                }

                foreach (var special in specialOffers)
                {
                    iapProducts.Add(special.serviceID, ProductType.Consumable);
                }


                ServiceManager.InitPurchaseProducts(iapProducts,
                    (result, dict) =>
                    {
                        if (requestTimer.isTimeout)
                            return;
                        requestTimer.isComplete = true;

                        if (result == true)
                        {
                            foreach (var pair in dict)
                            {
                                if (packs.ContainsKey(pair.Key))
                                {
                                    var pack = packs[pair.Key];

                                    // Localized price with two decimals in the device culture,
                                    // followed by the currency code.
                                    pack.localizedPrice = pair.Value.metadata.localizedPrice.ToString("N", System.Globalization.CultureInfo.CurrentCulture) + " " + pair.Value.metadata.isoCurrencyCode;
                                }
                            }
                        }
                    });

                while (requestTimer.isComplete == false)
                {
                    reqTimer += Time.deltaTime;
                    if (reqTimer >= 30f)
                    {
                        requestTimer.isTimeout = true;
                        servicesSuccess = false;
                        break;
                    }
                    yield return null;
                }
            }

            GameStatistic.ReadStatistic();

            HideSmallPreloader();

            // Set last, so WaitInitiation ends only after every step above, timeouts included.
            initiated = true;
        }
        #region IS_INIT
        bool initiated = false;
        public bool Initiated
        {
            get
            {
                return initiated;
            }
        }

        /// <summary>
        /// Yield this from a coroutine to continue only once Initiate has finished.
        /// </summary>
        public IEnumerator WaitInitiation()
        {
            while(initiated == false)
            {
                yield return null;
            }
        }
        #endregion

        /// <summary>
        /// Waits until the platform reports back, whatever the result. Initiate stays at this step
        /// until the callback runs.
        /// </summary>
        private IEnumerator InitSocial(SocialManager.SocialPlatform socialPlatform)
        {
            bool platformInitiated = false;
            SocialManager.Init(socialPlatform, (success) =>
            {
                platformInitiated = true;
            });

            while(platformInitiated == false)
            {
                yield return null;
            }
        }

        #region LOAD_CONTENT
        /// <summary>
        /// Enables the event location while UTC now is strictly inside the window from
        /// eventLocationDate lasting eventLocationHours. Example: a start at day 0 hour 12 with 72
        /// hours runs until day 3 hour 12. An empty event id always disables it.
        /// </summary>
        internal void CheckEventLocation()
        {
            if(string.IsNullOrEmpty(eventLocation.id))
            {
                eventLocationEnabled = false;
            }
            else
            {
                var date = new DateTime(eventLocationDate.year, eventLocationDate.month, eventLocationDate.days, eventLocationDate.hours, eventLocationDate.minutes, 0);
                var date2 = date.AddHours(eventLocationHours);
                var now = DateTime.UtcNow;
                if(now > date && now < date2)
                {
                    eventLocationEnabled = true;
                }
                else
                {
                    eventLocationEnabled = false;
                }
            }
        }

        /// <summary>
        /// Loads the main text group for the current locale. If loading or parsing fails it stops,
        /// and localeTextsLoaded stays false, so queued text fields stay unset. On success it runs
        /// and clears every queued InitTextField action.
        /// </summary>
        internal IEnumerator LoadContents()
        {
            bool firstContentLoaded = true;

            yield return LoadTextCollection("main", ContentPath + "Locale/" + Locale + "/main.txt",
                (www) =>
                {
                    firstContentLoaded = false;
                    Debug.LogError("Download: " + www.url);
                },
                (www) =>
                {
                    firstContentLoaded = false;
                    Debug.LogError("Parse: " + www.url);
                });

            if (firstContentLoaded == false)
            {
                yield break;
            }

            localeTextsLoaded = true;

            foreach (var initTextField in initWaitTextFields)
            {
                initTextField();
            }
            initWaitTextFields.Clear();
        }
        #endregion

        /// <summary>
        /// Plays a video full screen in landscape, where input cancels it. It then restores the
        /// previous orientation and allows automatic rotation between the two portrait orientations
        /// only.
        /// </summary>
        internal static IEnumerator PlayIntroVideo(string path)
        {
            var lastOrientation = Screen.orientation;
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            yield return UpdateManager.AfterEndOfFrame;
            Handheld.PlayFullScreenMovie(path, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);// Запускаем видео
            yield return UpdateManager.AfterEndOfFrame;
            yield return UpdateManager.AfterEndOfFrame;
            Debug.Log("The Video playback is now completed."); // Пишем в лог о завершении видео
            Screen.orientation = lastOrientation;
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;

            // возобновляем возможность поворачивать экран на все стороны
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;

            // разрешаем повороты экрана 
            Screen.orientation = ScreenOrientation.AutoRotation;
        }
        #region METHODS
        #region LOCALE
        /// <summary>
        /// Starts downloading a text file. On success the bytes are decoded as UTF-8, split and
        /// parsed into name/value pairs, and added to the Variables group. A download error goes to
        /// loadError. Any exception while parsing or adding goes to parseError, and nothing from
        /// the file is added.
        /// </summary>
        internal static WWWLoader LoadTextCollection(string groupName, string path, Action<WWW> loadError, Action<WWW> parseError)
        {
            WWWLoader.CompleteCallback loaderCallback = new WWWLoader.CompleteCallback((success, www) =>
                {
                    if(string.IsNullOrEmpty(www.error) == false)
                    {
                        if(loadError != null)
                        {
                            loadError(www);
                        }
                        return;
                    }

                    try
                    {
                        var strData = System.Text.Encoding.UTF8.GetString(www.bytes);
                        var items = GetTextCollectionItems(strData);
                        var result = ParseTextCollectionItems(items);

                        Variables.AddTextVars(groupName, result);
                    }
                    catch
                    {
                        if (parseError != null)
                        {
                            parseError(www);
                        }
                    }
                });

            return WWWLoader.Create(path, loaderCallback, 3);
        }

        /// <summary>
        /// Splits on the literal separator ":: $"; the backslash makes '$' literal in the pattern.
        /// Example: "a=1:: $b=2" gives "a=1" and "b=2".
        /// </summary>
        internal static string[] GetTextCollectionItems(string str)
        {
            return Regex.Split(str, ":: \\$");
        }

        /// <summary>
        /// Builds a dictionary from all items. A repeated name makes Dictionary.Add throw, which
        /// LoadTextCollection reports as a parse error.
        /// </summary>
        internal static Dictionary<string, string> ParseTextCollectionItems(string[] items)
        {
            var result = new Dictionary<string, string>();
            for(int i = 0; i < items.Length; i++)
            {
                string itemName;
                string itemValue;

                if (ParseTextCollectionItem(items[i], out itemName, out itemValue) == false)
                {
                    continue;
                }

                result.Add(itemName, itemValue);
            }

            return result;
        }

        /// <summary>
        /// Coroutine form that adds to the caller's dictionary, yielding one frame per item.
        /// </summary>
        internal static IEnumerator ParseTextCollectionItems(string[] items, Dictionary<string, string> result)
        {
            for (int i = 0; i < items.Length; i++)
            {
                string itemName;
                string itemValue;

                if (ParseTextCollectionItem(items[i], out itemName, out itemValue))
                {
                    result.Add(itemName, itemValue);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Coroutine form that passes each pair to itemResult, one item per frame.
        /// </summary>
        internal static IEnumerator ParseTextCollectionItems(string[] items, Action<string, string> itemResult)
        {
            for (int i = 0; i < items.Length; i++)
            {
                string itemName;
                string itemValue;

                if (ParseTextCollectionItem(items[i], out itemName, out itemValue))
                {
                    itemResult(itemName, itemValue);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Splits "name=value" at the first '=', so the value may contain more '=' signs; trailing
        /// newlines are removed first. Example: "title=A=B\r\n" gives name "title" and value "A=B".
        /// Items shorter than 3 characters are skipped. Any longer item must contain '=', because
        /// IndexOf then returns -1 and Substring throws.
        /// </summary>
        internal static bool ParseTextCollectionItem(string itemString, out string itemName, out string itemValue)
        {
            var str = itemString;

            if (str.Length < 3)
            {
                itemName = null;
                itemValue = null;
                return false;
            }

            str = str.TrimEnd('\n', '\r');

            int divideIndex = str.IndexOf("=");
            itemName = str.Substring(0, divideIndex);
            itemValue = str.Substring(divideIndex + 1);

            return true;
        }

        /// <summary>
        /// Resources folder prefix for the asset paths built here.
        /// </summary>
        internal static string ContentPath
        {
            get
            {
                return "FreakTruck/";
            }
        }

        static string locale;
        /// <summary>
        /// Maps the system language to a locale folder name the first time and caches it.
        /// Unsupported languages use en_us and set the language to English. Because of the cache, a
        /// language change while running does not change the locale.
        /// </summary>
        internal static string Locale
        {
            get
            {
                systemLanguage = Application.systemLanguage;

                if (string.IsNullOrEmpty(locale))
                {
                    switch (systemLanguage)
                    {
                        case SystemLanguage.Russian:
                            locale = "ru_ru";
                            break;
                        case SystemLanguage.English:
                            locale = "en_us";
                            break;
                        case SystemLanguage.German:
                            locale = "de_de";
                            break;
                        case SystemLanguage.French:
                            locale = "fr_fr";
                            break;
                        case SystemLanguage.Spanish:
                            locale = "es_es";
                            break;
                        case SystemLanguage.Italian:
                            locale = "it_it";
                            break;
                        default:
                            locale = "en_us";
                            systemLanguage = SystemLanguage.English;
                            break;
                    }
                }

                return locale;
            }
        }
        static SystemLanguage systemLanguage;
        /// <summary>
        /// Reads Locale first, so systemLanguage is assigned, then returns it.
        /// </summary>
        internal static SystemLanguage Language
        {
            get
            {
                if (!string.IsNullOrEmpty(Locale))
                {
                    return systemLanguage;
                }

                return systemLanguage;
            }
        }
        #endregion

        #region UI

        /// <summary>
        /// Deferred text-field setups. The HashSet keeps the delegate for a given field only once.
        /// </summary>
        HashSet<Action> initWaitTextFields = new HashSet<Action>();

        /// <summary>
        /// Sets up the field now if the texts are loaded; otherwise defers it until LoadContents
        /// finishes.
        /// </summary>
        internal void InitTextField(FakeShadowedText textField)
        {
            if(localeTextsLoaded)
            {
                textField.InitTextField();
            }
            else
            {
                initWaitTextFields.Add(textField.InitTextField);
            }
        }

        #region LOCALE_VARS
        internal string GetSkillName(SkillType skillType)
        {
            return Variables.GetTextVar("main", skillType.ToString());
        }

        internal string GetSkillName(string skillType)
        {
            return Variables.GetTextVar("main", skillType);
        }

        internal string GetBonusName(BonusType bonusType)
        {
            return Variables.GetTextVar("main", bonusType.ToString());
        }

        internal string GetBonusInfo(BonusType bonusType)
        {
            return Variables.GetTextVar("main", bonusType.ToString() + "_I");
        }

        internal string GetBonusHint(BonusType bonusType)
        {
            return Variables.GetTextVar("main", bonusType.ToString() + "_H");
        }

        /// <summary>
        /// Joins, with ", ", the localized names of every flag set in gameTag and not in
        /// ignoreTags, then places the result into wrapper as {0}. Example: gameTag A|B, ignoreTags
        /// B and wrapper "with {0}" give "with " plus the name of A. When nothing matches, the
        /// result is an empty string, not the wrapper.
        /// </summary>
        internal string GetTagNameForMission(GameTag gameTag, GameTag ignoreTags, string wrapper)
        {
            var tagsString = string.Empty;
            foreach(GameTag val in Enum.GetValues(typeof(GameTag)))
            {
                if ((val & gameTag) != 0 && (val & ignoreTags) == 0)
                {
                    tagsString += Variables.GetTextVar("main", val.ToString()) + ", ";
                }
            }

            if(string.IsNullOrEmpty(tagsString)==false)
            {
                tagsString = string.Format(wrapper, tagsString.Substring(0, tagsString.Length - 2));
            }

            return tagsString;
        }

        /// <summary>
        /// Same join of every set flag, with no ignore mask and no wrapper. The trailing ", " is
        /// cut off.
        /// </summary>
        internal string GetTagName(GameTag gameTag)
        {
            var tagsString = string.Empty;
            foreach (GameTag val in Enum.GetValues(typeof(GameTag)))
            {
                if ((val & gameTag) != 0)
                {
                    tagsString += Variables.GetTextVar("main", val.ToString()) + ", ";
                }
            }

            if (string.IsNullOrEmpty(tagsString))
            {
                return tagsString;
            }
            else
            {
                return tagsString.Substring(0, tagsString.Length - 2);
            }
        }

        /// <summary>
        /// The text key is the kit type name followed by "Crate", for example GoldCrate.
        /// </summary>
        internal string GetCrateName(BonusKitType crateType)
        {
            return Variables.GetTextVar("main", crateType.ToString() + "Crate");
        }
        #endregion

        #region SESSION_PROCESSING
        /// <summary>
        /// Saves LevelManager.dailyMissions together with the current UTC time, under the key
        /// Initiate reads.
        /// </summary>
        internal void SaveDailyMissions()
        {
            var str = DailyMissions.GetDailyMissionsStringData(LevelManager.dailyMissions, DateTime.UtcNow);

            PlayerPrefs.SetString("lmdsvryt73456", Encrypt(str));
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Fills slot i with mission i, so there must be at least as many missions as dailySlots.
        /// </summary>
        internal void ShowDailyMissions()
        {
            for (int i = 0; i < dailySlots.Length; i++)
            {
                dailySlots[i].InitSlot(LevelManager.dailyMissions[i]);
            }

            dailyAllSlot.InitSlot(LevelManager.dailyMissions);

            dailyCanvas.OpenWindow();
        }
        #endregion

        #region PAUSE
        /// <summary>
        /// Focus and pause events both use the key "focus", so they count as one pause source: a
        /// second pause signal is ignored, and the first resume signal lifts it.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            SetApplicationPause(!hasFocus, "focus");
        }
        void OnApplicationPause(bool pauseStatus)
        {
            SetApplicationPause(pauseStatus, "focus");
        }

        HashSet<string> applicationPauseStates = new HashSet<string>();
        /// <summary>
        /// Pause requests are counted by source name: audio pauses when the first source is added
        /// and resumes when the last one is removed. In a level, a scripted scene or a game not yet
        /// started freezes with timeScale 0 and is restored to the level's timeSlowdown. A running
        /// game instead gets its own pause, which is not lifted here.
        /// </summary>
        internal void SetApplicationPause(bool pauseStatus, string from)
        {
            if (pauseStatus)
            {
                if (applicationPauseStates.Contains(from))
                    return;

                if (applicationPauseStates.Count == 0)
                    AudioListener.pause = pauseStatus;

                applicationPauseStates.Add(from);

                if (LevelManager.Current != null)
                {
                    if (LevelManager.Current.IsScriptScene || !LevelManager.Current.isGameStarted)
                    {
                        Time.timeScale = 0f;
                    }
                    else if (LevelManager.Current.isGameOver == false)
                    {
                        LevelManager.Current.SetGamePause(true);
                    }
                }
            }
            else
            {
                if (!applicationPauseStates.Contains(from))
                    return;

                if (applicationPauseStates.Count == 1)
                    AudioListener.pause = pauseStatus;

                applicationPauseStates.Remove(from);

                if (LevelManager.Current != null)
                {
                    if (LevelManager.Current.IsScriptScene || !LevelManager.Current.isGameStarted)
                    {
                        Time.timeScale = LevelManager.Current.timeSlowdown;
                    }
                }
            }
        }
        #endregion

        #region WINDOWS
        /// <summary>
        /// Needs a signed-in service. If the achievements have not been loaded, it requests them,
        /// waiting up to 15 seconds of game time, and shows the connection error if nothing
        /// arrives. It then rebuilds the list with completed achievements first.
        /// </summary>
        public IEnumerator ShowAchievements()
        {
            ShowSmallPreloader();
            if(ServiceManager.GetServiceAuthStatus() != ServiceManager.ServiceAuthStatus.Success)
            {
                HideSmallPreloader();
                ShowConnectionError();
                yield break;
            }
            if (ServiceManager.GetServiceAuthStatus() == ServiceManager.ServiceAuthStatus.Success)
            {
                if(achievementsLoaded == false)
                {
                    RequestUtil requestTimer = new RequestUtil();
                    float reqTimer = 0;
                    ServiceManager.LoadGameAchievements((result) =>
                    {
                        if (requestTimer.isTimeout)
                            return;
                        requestTimer.isComplete = true;

                        if (result != null && result.Count > 0)
                        {
                            foreach (var pair in result)
                            {
                                var localAchiev = GetAchievementFromServiceID(pair.Key);
                                var remoteAchiev = pair.Value;

                                localAchiev.name = remoteAchiev.name;
                                localAchiev.description = remoteAchiev.description;
                                localAchiev.progress = remoteAchiev.progress;
                                if (localAchiev.progress >= 1d)
                                {
                                    localAchiev.progress = 1d;
                                    localAchiev.isComplete = true;
                                }
                            }
                            achievementsLoaded = true;
                        }
                    });

                    while (requestTimer.isComplete == false)
                    {
                        reqTimer += Time.deltaTime;
                        if (reqTimer >= 15f)
                        {
                            requestTimer.isTimeout = true;
                            break;
                        }

                        yield return null;
                    }

                    if (achievementsLoaded == false)
                    {
                        HideSmallPreloader();
                        ShowConnectionError();
                        yield break;
                    }
                }
            }
            else
            {
                HideSmallPreloader();
                ShowConnectionError();
                yield break;
            }
            HideSmallPreloader();
            while (achievementsCont.childCount > 0)
            {
                var Tr = achievementsCont.GetChild(0);
                Tr.SetParent(null);
                Destroy(Tr.gameObject);
            }

            var sortedList = new List<ServiceManager.GameAchievement>(achievementsFromGameId.Values);
            // The sort key is completion only. CompareTo puts false before true, and the minus
            // sign reverses that. List.Sort is not stable, so order within each group is not kept.
            sortedList.Sort(new Comparison<ServiceManager.GameAchievement>((a1, a2) =>
            {
                return (-a1.isComplete.CompareTo(a2.isComplete));
            }));


            foreach (var ach in sortedList)
            {
                var slot = Instantiate(achievementSlotPref, achievementsCont);
                slot.SelfTransform.localScale = Vector3.one;
                slot.completeNameField.SetText(ach.name);
                slot.incompleteNameField.SetText(ach.name);

                string description = string.IsNullOrEmpty(ach.description) ? ach.completeDescription : ach.description;

                // Completed entries prefer completeDescription and incomplete ones prefer
                // description, each falling back to the other when empty. Both text fields receive
                // the same text.
                if (ach.isComplete == true)
                {
                    if(string.IsNullOrEmpty(ach.completeDescription) == false)
                    {
                        slot.completeInfoField.SetText(ach.completeDescription);
                        slot.incompleteInfoField.SetText(ach.completeDescription);
                    }
                    else
                    {
                        slot.completeInfoField.SetText(ach.description);
                        slot.incompleteInfoField.SetText(ach.description);
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(ach.description) == false)
                    {
                        slot.completeInfoField.SetText(ach.description);
                        slot.incompleteInfoField.SetText(ach.description);
                    }
                    else
                    {
                        slot.completeInfoField.SetText(ach.completeDescription);
                        slot.incompleteInfoField.SetText(ach.completeDescription);
                    }
                }

                slot.complete.SetActive(ach.isComplete);
                slot.incomplete.SetActive(!ach.isComplete);
                slot.gameObject.SetActive(true);
            }

            achievementsCanvas.OpenWindow();
        }

        /// <summary>
        /// Prepares the shop and, when its window closes, calls the shop's EndCheckDate.
        /// </summary>
        public void ShowSpannersShop()
        {
            spannerShop.PrepareSpannersShop();
            spannerShopCanvas.onWindowClosed = spannerShop.EndCheckDate;
            spannerShopCanvas.OpenWindow();
        }

        /// <summary>
        /// Buys only when purchases have initialized and payments are allowed; otherwise it returns
        /// with no feedback. buyComplete runs only on success, and the preloader is hidden either
        /// way.
        /// </summary>
        public void BuyServiceItem(string packId, Action buyComplete)
        {
            if(ServiceManager.PurchaseInitStatus == ServiceManager.ServiceAuthStatus.Success
                && ServiceManager.CanMakePayments == true)
            {
                ShowSmallPreloader();
                ServiceManager.TryPurchase(packId, (success) => {
                    if (success)
                    {
                        buyComplete();
                    }

                    HideSmallPreloader();
                });
            }
        }

        /// <summary>
        /// Same checks as BuyServiceItem. The result goes to OnBuySpannersPack, which also hides
        /// the preloader.
        /// </summary>
        public void BuySpannersPack(string packId)
        {
            if (ServiceManager.PurchaseInitStatus == ServiceManager.ServiceAuthStatus.Success
                && ServiceManager.CanMakePayments == true)
            {
                ShowSmallPreloader();
                ServiceManager.TryPurchase(packId, (success) =>
                {
                    OnBuySpannersPack(packId, success);
                });
            }
        }

        /// <summary>
        /// On success, credits the pack's spanners and updates the counter of the active scene,
        /// checking the level first, then the garage, then the main scene. The pack id must be in
        /// spannerPacks.
        /// </summary>
        private void OnBuySpannersPack(string packId, bool success)
        {
            if (success)
            {
                var pack = GetSpannerPackFromID(packId);

                ChangeSpannersAmount(pack.spanners);

                if (LevelManager.Current != null)
                {
                    LevelManager.Current.OnPlayerSpannersAdded((ulong)pack.spanners);
                }
                else if (GarageManager.Current != null)
                {
                    GarageManager.Current.OnPlayerSpannersAdded((ulong)pack.spanners);
                }
                else if (MainSceneManager.Current != null)
                {
                    MainSceneManager.Current.UpdateSpannersField();
                }

                PlayUISoundEffect(buySpannersSound);
            }

            HideSmallPreloader();
        }
        #endregion

        private void SetAdsEnabled(bool enabled)
        {
            AdsEnabled = enabled;
        }
        #endregion

        #region SOUND

        #region VARS
        /// <summary>
        /// Fade factor set by FadeMusic's curve, multiplied into the music volume.
        /// </summary>
        float musicFade = 1f;
        /// <summary>
        /// Pitch multiplier applied to music and to registered effects; ApplyGlobalSoundSpeed
        /// changes it.
        /// </summary>
        float globalSoundSpeed = 1;

        float musicVolume = 0.5f;
        float effectsVolume = 0.7f;
        /// <summary>
        /// Per-track factor passed to PlayMusic. The effective music volume is musicVolume *
        /// musicOffsetVolume * musicFade, so 0.5 * 0.8 * 1 gives 0.4.
        /// </summary>
        float musicOffsetVolume = 1f;

        /// <summary>
        /// Tracks fading out during a crossfade, each with the volume it had when the fade began.
        /// </summary>
        Dictionary<GameSound, float> lastPlayingMusic = new Dictionary<GameSound, float>();

        /// <summary>
        /// Live effects with their own volume factor and pitch, so settings changes can rescale
        /// them. OnSoundDestroy removes a sound from all three collections. An effect missing from
        /// effectsSoundSpeed is left alone by global speed changes.
        /// </summary>
        HashSet<GameSound> playingEffects = new HashSet<GameSound>();
        Dictionary<GameSound, float> effectsVolumes = new Dictionary<GameSound, float>();
        Dictionary<GameSound, float> effectsSoundSpeed = new Dictionary<GameSound, float>();

        bool musicPlaying = false; 
        GameSound playingMusic;

        internal bool MusicPlaying
        {
            get
            {
                return musicPlaying;
            }
        }

        internal bool IsThisCurrentMusic(GameSound gameSound)
        {
            return gameSound == playingMusic;
        }
        #endregion

        #region MUSIC
        internal GameSound PlayMusic(AudioClip clip)
        {
            return PlayMusic(clip, 1, 0);
        }

        /// <summary>
        /// Hard switch: stops any crossfade, destroys the old tracks and starts the clip looping
        /// from timeOffset. The new sound survives scene loads. After StopMusic the destroyed track
        /// compares equal to null under Unity's operator, so the first branch runs.
        /// </summary>
        internal GameSound PlayMusic(AudioClip clip, float volumeOffset, float timeOffset)
        {
            musicOffsetVolume = volumeOffset;
            GameSound result;
            if (playingMusic == null)
            {
                result = GameSound.Play(clip, musicVolume * volumeOffset * musicFade, globalSoundSpeed, -1);
                result.SetTimePosition(timeOffset);
                playingMusic = result;
            }
            else
            {
                if(applyChangeMusicProcess != null)
                {
                    EndAction(applyChangeMusicProcess);
                    applyChangeMusicProcess = null;
                }

                foreach (var oldMusic in lastPlayingMusic)
                {
                    oldMusic.Key.DestroyGameSound();
                }
                lastPlayingMusic.Clear();
                playingMusic.DestroyGameSound();

                result = GameSound.Play(clip, musicVolume * volumeOffset * musicFade, globalSoundSpeed, -1);
                result.SetTimePosition(timeOffset);
                playingMusic = result;
            }

            DontDestroyOnLoad(result);
            musicPlaying = true;
            return result;
        }

        internal GameSound PlayMusicWithFade(AudioClip clip)
        {
            return PlayMusicWithFade(clip, 1f);
        }

        /// <summary>
        /// Starts the clip at volume 0 and crossfades from the current track over about one second.
        /// The old track joins lastPlayingMusic with its current volume.
        /// </summary>
        internal GameSound PlayMusicWithFade(AudioClip clip, float volumeOffset)
        {
            musicOffsetVolume = volumeOffset;
            GameSound result;
            if (playingMusic == null)
            {
                result = GameSound.Play(clip, 0, globalSoundSpeed, -1);
                playingMusic = result;
            }
            else
            {
                lastPlayingMusic.Add(playingMusic, playingMusic.volume);

                result = GameSound.Play(clip, 0, globalSoundSpeed, -1);
                playingMusic = result;
            }

            DontDestroyOnLoad(result);
            ChangeMusic();
            musicPlaying = true;
            return result;
        }

        private void ChangeMusic()
        {
            if (applyChangeMusicProcess != null)
            {
                EndAction(applyChangeMusicProcess);
                applyChangeMusicProcess = null;
            }

            applyChangeMusicProcess = BeginAction(ApplyChangeMusic());
        }

        IEnumerator applyChangeMusicProcess;
        /// <summary>
        /// Over one second the timer falls from 1 to 0. Old tracks scale to their start volume
        /// times the timer, while the new one rises to (1 - timer) of its target. Example: at timer
        /// 0.25 the old tracks play at 25% and the new one at 75%. The old tracks are destroyed at
        /// the end.
        /// </summary>
        private IEnumerator ApplyChangeMusic()
        {
            float timer = 1f;
            while (timer >= 0)
            {
                yield return null;
                timer -= Time.deltaTime;

                foreach (var oldMusic in lastPlayingMusic)
                {
                    oldMusic.Key.volume = oldMusic.Value * timer;
                }

                playingMusic.volume = ((1 - timer) * musicVolume * musicOffsetVolume * musicFade);
            }

            foreach (var oldMusic in lastPlayingMusic)
            {
                oldMusic.Key.DestroyGameSound();
            }
            lastPlayingMusic.Clear();

            applyChangeMusicProcess = null;
        }

        public AnimationCurve defaultMusicFadeCurve;

        /// <summary>
        /// Cancels any crossfade and destroys every music track. Calling PlayMusic afterwards
        /// starts cleanly.
        /// </summary>
        internal void StopMusic()
        {

            if (applyChangeMusicProcess != null)
            {
                EndAction(applyChangeMusicProcess);
                applyChangeMusicProcess = null;
            }

            foreach (var oldMusic in lastPlayingMusic)
            {
                oldMusic.Key.DestroyGameSound();
            }
            lastPlayingMusic.Clear();
            playingMusic.DestroyGameSound();
            musicPlaying = false;
        }
        #endregion

        #region EFFECTS
        internal void StopSoundEffect(GameSound gameSound)
        {
            gameSound.DestroyGameSound();
        }

        /// <summary>
        /// Subscribed to every effect, so the tracking collections lose the sound when it is
        /// destroyed.
        /// </summary>
        private void OnSoundDestroy(GameSound gameSound, bool atEndOfSound, float timeOffset)
        {
            playingEffects.Remove(gameSound);
            effectsVolumes.Remove(gameSound);
            effectsSoundSpeed.Remove(gameSound);
        }

        /// <summary>
        /// Plays once at the effects volume and registers the sound for later volume and speed
        /// changes.
        /// </summary>
        internal GameSound PlaySoundEffect(AudioClip clip)
        {
            var result = GameSound.Play(clip, effectsVolume, globalSoundSpeed, 0);

            playingEffects.Add(result);
            effectsVolumes.Add(result, 1);
            effectsSoundSpeed.Add(result, 1);

            result.onSoundDestroy += OnSoundDestroy;

            return result;
        }

        internal GameSound PlaySoundEffect(AudioClip clip, float volumeOffset)
        {
            var result = GameSound.Play(clip, effectsVolume * volumeOffset, globalSoundSpeed, 0);

            playingEffects.Add(result);
            effectsVolumes.Add(result, volumeOffset);
            effectsSoundSpeed.Add(result, 1);

            result.onSoundDestroy += OnSoundDestroy;

            return result;
        }

        internal GameSound PlaySoundEffect(AudioClip clip, float volumeOffset, float pitch)
        {
            var result = GameSound.Play(clip, effectsVolume * volumeOffset, pitch * globalSoundSpeed, 0);

            playingEffects.Add(result);
            effectsVolumes.Add(result, volumeOffset);
            effectsSoundSpeed.Add(result, pitch);

            result.onSoundDestroy += OnSoundDestroy;

            return result;
        }

        /// <summary>
        /// ignoreGlobalSpeed only skips registering the pitch, so later global speed changes leave
        /// this sound alone. Its starting pitch still includes the current global speed.
        /// </summary>
        internal GameSound PlaySoundEffect(AudioClip clip, float volumeOffset, float pitch, bool ignoreGlobalSpeed)
        {
            var result = GameSound.Play(clip, effectsVolume * volumeOffset, pitch * globalSoundSpeed, 0);

            playingEffects.Add(result);
            effectsVolumes.Add(result, volumeOffset);

            if (!ignoreGlobalSpeed)
                effectsSoundSpeed.Add(result, pitch);

            result.onSoundDestroy += OnSoundDestroy;

            return result;
        }

        internal GameSound PlaySoundEffect(GameObject target, AudioClip clip, float volumeOffset = 1, float pitch = 1)
        {
            var result = GameSound.Play(target, clip, effectsVolume * volumeOffset, pitch * globalSoundSpeed, 0);

            playingEffects.Add(result);
            effectsVolumes.Add(result, volumeOffset);
            effectsSoundSpeed.Add(result, pitch);

            result.onSoundDestroy += OnSoundDestroy;

            return result;
        }

        internal GameSound PlaySoundEffect(AudioSource source, AudioClip clip)
        {
            var result = GameSound.Play(source, clip, effectsVolume, globalSoundSpeed, 0);

            playingEffects.Add(result);
            effectsVolumes.Add(result, 1);
            effectsSoundSpeed.Add(result, 1);

            result.onSoundDestroy += OnSoundDestroy;

            return result;
        }

        internal GameSound PlaySoundEffect(AudioSource source, AudioClip clip, float volumeOffset, float pitch)
        {
            var result = GameSound.Play(source, clip, effectsVolume * volumeOffset, globalSoundSpeed * pitch, 0);

            playingEffects.Add(result);
            effectsVolumes.Add(result, volumeOffset);
            effectsSoundSpeed.Add(result, pitch);

            result.onSoundDestroy += OnSoundDestroy;

            return result;
        }
        #endregion

        #region UI
        /// <summary>
        /// Plays through a new copy of uiAudioSource, which the GameSound is marked as owning, so
        /// several UI sounds can overlap. looptime is passed to GameSound.Play unchanged.
        /// </summary>
        internal GameSound PlayUISoundEffect(AudioClip clip, float looptime = 0, bool ignoreGlobalSpeed = false)
        {
            var sourceObj = Instantiate(uiAudioSource);
            var result = GameSound.Play(sourceObj.source, clip, effectsVolume, globalSoundSpeed, looptime);
            result.OwnGameObject = true;
            result.OwnAudioSource = true;

            playingEffects.Add(result);
            effectsVolumes.Add(result, 1);
            if (!ignoreGlobalSpeed)
                effectsSoundSpeed.Add(result, 1);

            result.onSoundDestroy += OnSoundDestroy;

            return result;
        }

        internal GameSound PlayUISoundAndFadeMusic(AudioClip clip, bool ignoreGlobalSpeed = true)
        {
            return PlayUISoundAndFadeMusic(clip, defaultMusicFadeCurve, ignoreGlobalSpeed);
        }

        /// <summary>
        /// Also runs FadeMusic along fadeCurve over the sound's LoopTime, using unscaled time when
        /// ignoreGlobalSpeed is true.
        /// </summary>
        internal GameSound PlayUISoundAndFadeMusic(AudioClip clip, AnimationCurve fadeCurve, bool ignoreGlobalSpeed = true)
        {
            var sourceObj = Instantiate(uiAudioSource);
            var result = GameSound.Play(sourceObj.source, clip, effectsVolume, globalSoundSpeed);
            result.OwnGameObject = true;
            result.OwnAudioSource = true;

            playingEffects.Add(result);
            effectsVolumes.Add(result, 1);
            if (!ignoreGlobalSpeed)
                effectsSoundSpeed.Add(result, 1);

            result.onSoundDestroy += OnSoundDestroy;

            FadeMusic(result.LoopTime, fadeCurve, ignoreGlobalSpeed);
            return result;
        }
        #endregion

        #region SETTINGS
        /// <summary>
        /// Applies the volume at once and saves it after a 0.5f yield. Each call cancels the
        /// pending save, so dragging a slider saves only the last value.
        /// </summary>
        internal void ApplyMusicVolume(float volume)
        {
            musicVolume = volume;
            if (applyMusicVolumeProcess != null)
            {
                EndAction(applyMusicVolumeProcess);
                applyMusicVolumeProcess = null;
            }

            applyMusicVolumeProcess = BeginAction(ApplyMusicVolume());
        }

        IEnumerator applyMusicVolumeProcess;
        private IEnumerator ApplyMusicVolume()
        {
            if (playingMusic)
            {
                playingMusic.volume = musicVolume * musicOffsetVolume * musicFade;
            }

            yield return 0.5f;

            PlayerPrefs.SetFloat("musicVolume", musicVolume);
            PlayerPrefs.Save();

            applyMusicVolumeProcess = null;
        }

        internal void ApplyEffectsVolume(float volume)
        {
            effectsVolume = volume;
            if (applyEffectsVolumeProcess != null)
            {
                EndAction(applyEffectsVolumeProcess);
                applyEffectsVolumeProcess = null;
            }

            applyEffectsVolumeProcess = BeginAction(ApplyEffectsVolume());
        }

        IEnumerator applyEffectsVolumeProcess;
        /// <summary>
        /// Sets each effect to its own factor times the new effects volume. Destroyed effects are
        /// skipped through Unity's bool conversion.
        /// </summary>
        private IEnumerator ApplyEffectsVolume()
        {
            foreach (var effect in playingEffects)
            {
                if (effect)
                {
                    effect.volume = effectsVolumes[effect] * effectsVolume;
                }
            }

            yield return 0.5f;

            PlayerPrefs.SetFloat("effectsVolume", effectsVolume);
            PlayerPrefs.Save();

            applyEffectsVolumeProcess = null;
        }
        #endregion

        /// <summary>
        /// Moves the pitch of the music and registered effects from the old speed to the new one
        /// over one second. The new speed applies at once to sounds started during that time. A new
        /// call cancels the running change.
        /// </summary>
        internal void ApplyGlobalSoundSpeed(float speed)
        {
            if (applyGlobalSoundSpeedProcess != null)
            {
                EndAction(applyGlobalSoundSpeedProcess);
                applyGlobalSoundSpeedProcess = null;
            }

            applyGlobalSoundSpeedProcess = BeginAction(DoApplyGlobalSoundSpeed(speed));
        }

        IEnumerator applyGlobalSoundSpeedProcess;
        private IEnumerator DoApplyGlobalSoundSpeed(float speed)
        {
            float lastSpeed = globalSoundSpeed;
            globalSoundSpeed = speed;
            float timer = 0f;
            while (timer < 1f)
            {
                yield return null;
                timer += Time.deltaTime;
                if (playingMusic)
                {
                    playingMusic.pitch = Mathf.Lerp(lastSpeed, globalSoundSpeed, timer);
                }

                foreach (var effect in playingEffects)
                {
                    if (effect && effectsSoundSpeed.ContainsKey(effect))
                    {
                        effect.pitch = effectsSoundSpeed[effect] * Mathf.Lerp(lastSpeed, globalSoundSpeed, timer);
                    }
                }
            }

            applyGlobalSoundSpeedProcess = null;
        }

        /// <summary>
        /// Drives musicFade along curve for time seconds, in unscaled time when asked, so it also
        /// runs while the game is paused. The last value stays in effect after the fade.
        /// </summary>
        internal void FadeMusic(float time, AnimationCurve curve, bool unscaledTime)
        {
            if (fadeMusicProcess != null)
            {
                EndAction(fadeMusicProcess);
                fadeMusicProcess = null;
            }

            fadeMusicProcess = BeginAction(DoFadeMusic(time, curve, unscaledTime));
        }

        IEnumerator fadeMusicProcess;
        private IEnumerator DoFadeMusic(float time, AnimationCurve curve, bool unscaledTime)
        {
            float timer = 0f;
            while (timer < time)
            {
                yield return null;
                timer += unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                // The curve receives the elapsed fraction, and its value becomes the music fade
                // factor directly.
                musicFade = curve.Evaluate(timer / time);
                if (playingMusic)
                {
                    playingMusic.volume = (musicVolume * musicOffsetVolume * musicFade);
                }
            }

            fadeMusicProcess = null;
        }
        #endregion

        #region PRELOADER
        /// <summary>
        /// True from the start of DoChangeScene until its loading screen is hidden again.
        /// </summary>
        bool changeSceneInProcess = false;
        public bool ChangeSceneInProcess
        {
            get
            {
                return changeSceneInProcess;
            }
        }

        public bool IsPreloaderActive
        {
            get
            {
                return isPreloaderActive;
            }
        }

        AsyncOperation changeSceneOperation;
        /// <summary>
        /// Shows the loading screen with a random tip, loads the "preload" scene, unloads unused
        /// assets, then loads sceneId. The alpha of every element follows loadingCurve(timer), so
        /// the curve decides the visibility at each point. tipsTexts must not be empty.
        /// </summary>
        private IEnumerator DoChangeScene(string sceneId)
        {
            changeSceneInProcess = true;
            isPreloaderActive = true;
            float progress = 0;
            float timer = 0;
            var panelColor = loadingPanelImage.color;
            panelColor.a = 0;
            var logoColor = loadingLogoImage.color;
            logoColor.a = 0;
            var loadingTextColor = loadingTextField.TextColor;
            loadingTextColor.a = 0;
            var tipTextColor = tipsText.TextColor;
            tipTextColor.a = 0;

            var loadingShadowColor = loadingTextField.ShadowColor;
            var maxShadowAlpha = loadingShadowColor.a;
            loadingShadowColor.a = 0;

            loadingPanelImage.color = panelColor;
            loadingLogoImage.color = logoColor;
            loadingTextField.TextColor = loadingTextColor;
            loadingTextField.ShadowColor = loadingShadowColor;
            tipsText.TextColor = tipTextColor;
            tipsText.SetText(tipsTexts[UnityEngine.Random.Range(0, tipsTexts.Count)]);

            loadingCanvas.gameObject.SetActive(true);
            
            bool wasLoaded = false;
            while (timer < 1)
            {
                yield return null;

                // The loads start once, at the midpoint. Each isDone check yields at most one
                // frame.
                if(timer >= 0.5f && wasLoaded == false)
                {
                    changeSceneOperation = SceneManager.LoadSceneAsync("preload");
                    if (changeSceneOperation.isDone == false)
                        yield return null;
                    changeSceneOperation = Resources.UnloadUnusedAssets();
                    if (changeSceneOperation.isDone == false)
                        yield return null;
                    changeSceneOperation = SceneManager.LoadSceneAsync(sceneId);

                    wasLoaded = true;
                }

                // The timer is held at 0.5 while the target scene loads, and the second half runs
                // only once loading is done. The screen therefore lasts at least loadingMinTime:
                // with 2, about one second before loading and one after.
                if(wasLoaded)
                {
                    timer += Time.deltaTime / loadingMinTime;
                    var prog = changeSceneOperation.progress;
                    if (changeSceneOperation.isDone == false)
                        timer = 0.5f;
                }
                else
                {
                    if (timer < 0.5f)
                    {
                        timer += Time.deltaTime / loadingMinTime;
                        
                    }
                    else
                        timer = 0.5f;
                }

                progress = loadingCurve.Evaluate(timer);

                logoColor.a = loadingTextColor.a = panelColor.a = tipTextColor.a = progress;

                loadingPanelImage.color = panelColor;
                loadingLogoImage.color = logoColor;
                loadingTextField.TextColor = loadingTextColor;
                tipsText.TextColor = tipTextColor;
                loadingShadowColor.a = maxShadowAlpha * progress;
                loadingTextField.ShadowColor = loadingShadowColor;
                tipsText.ShadowColor = loadingShadowColor;
            }

            loadingCanvas.gameObject.SetActive(false);
            loadingShadowColor.a = maxShadowAlpha;
            loadingTextField.ShadowColor = loadingShadowColor;

            changeSceneInProcess = false;
            isPreloaderActive = false;
        }

        /// <summary>
        /// Same loading screen around any task. doSomething runs to completion once the timer first
        /// reaches 0.5, then the second half plays.
        /// </summary>
        public IEnumerator ShowPreloader(IEnumerator doSomething)
        {
            isPreloaderActive = true;
            float progress = 0;
            float timer = 0;
            var panelColor = loadingPanelImage.color;
            panelColor.a = 0;
            var logoColor = loadingLogoImage.color;
            logoColor.a = 0;
            var loadingTextColor = loadingTextField.TextColor;
            loadingTextColor.a = 0;
            var loadingShadowColor = loadingTextField.ShadowColor;
            var maxShadowAlpha = loadingShadowColor.a;
            var tipTextColor = tipsText.TextColor;
            tipTextColor.a = 0;
            loadingShadowColor.a = 0;

            loadingPanelImage.color = panelColor;
            loadingLogoImage.color = logoColor;
            loadingTextField.TextColor = loadingTextColor;
            loadingTextField.ShadowColor = loadingShadowColor;
            tipsText.TextColor = tipTextColor;
            tipsText.SetText(tipsTexts[UnityEngine.Random.Range(0, tipsTexts.Count)]);

            loadingCanvas.gameObject.SetActive(true);
            bool wasLoaded = false;
            while (timer < 1)
            {
                yield return null;
                timer += Time.deltaTime / loadingMinTime;

                if (timer >= 0.5f && wasLoaded == false)
                {
                    yield return doSomething;

                    wasLoaded = true;
                }

                progress = loadingCurve.Evaluate(timer);

                tipTextColor.a = logoColor.a = loadingTextColor.a = panelColor.a = loadingTextColor.a = progress;

                loadingPanelImage.color = panelColor;
                loadingLogoImage.color = logoColor;
                loadingTextField.TextColor = loadingTextColor;
                tipsText.TextColor = tipTextColor;
                loadingShadowColor.a = maxShadowAlpha * progress;
                loadingTextField.ShadowColor = loadingShadowColor;
                tipsText.ShadowColor = loadingShadowColor;
            }

            loadingCanvas.gameObject.SetActive(false);

            loadingShadowColor.a = maxShadowAlpha;
            loadingTextField.ShadowColor = loadingShadowColor;
            isPreloaderActive = false;
        }

        IEnumerator doSmallPreloader;
        /// <summary>
        /// Restarts the spinner. Calls are not counted, so a single HideSmallPreloader hides it for
        /// every caller.
        /// </summary>
        public void ShowSmallPreloader()
        {
            if (doSmallPreloader != null)
                EndAction(doSmallPreloader);

            doSmallPreloader = BeginAction(DoShowSmallPreloader());
        }

        public void HideSmallPreloader()
        {
            if (doSmallPreloader != null)
            {
                EndAction(doSmallPreloader);
                doSmallPreloader = null;
            }

            smallPreloaderCanvas.gameObject.SetActive(false);
        }

        /// <summary>
        /// Animates the fill back and forth. The timer runs between 0 and π/2 and the fill is
        /// sin(timer), for example 0.71 at π/4. At each end the direction reverses and the fill
        /// switches between clockwise and counter-clockwise. It runs until HideSmallPreloader ends
        /// it.
        /// </summary>
        private IEnumerator DoShowSmallPreloader()
        {
            smallPreloaderCanvas.gameObject.SetActive(true);
            smallPreloaderFill.fillClockwise = true;
            smallPreloaderFill.fillAmount = 0;
            float timer = 0;
            float timerSpeed = 1f;
            float pi_2 = Mathf.PI / 2f;
            while (true)
            {
                yield return null;
                timer += Time.deltaTime * timerSpeed;
                smallPreloaderFill.fillAmount = Mathf.Sin(timer % pi_2);
                if (timerSpeed > 0)
                {
                    if (timer >= pi_2)
                    {
                        timer = pi_2;
                        timerSpeed *= -1f;
                        smallPreloaderFill.fillAmount = 1f;
                        smallPreloaderFill.fillClockwise = !smallPreloaderFill.fillClockwise;
                    }
                }
                else
                {
                    if (timer <= 0)
                    {
                        timer = 0;
                        timerSpeed *= -1f;
                        smallPreloaderFill.fillAmount = 0;
                        smallPreloaderFill.fillClockwise = !smallPreloaderFill.fillClockwise;
                    }
                }
                
            }
        }
        #endregion

        #region ACTIONS
        /// <summary>
        /// Static entry point for scene changes; it creates the manager through Current if needed.
        /// </summary>
        public static void ChangeScene(string sceneId)
        {
            Current.BeginAction(Current.DoChangeScene(sceneId));
        }

        #region POINT_ACTIONS
        /// <summary>
        /// Interpolates each Euler angle the short way round: 350 to 10 at t = 0.5 gives 360, the
        /// same direction as 0, not 180.
        /// </summary>
        public static Vector3 LerpEulers(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Mathf.LerpAngle(a.x, b.x, t), Mathf.LerpAngle(a.y, b.y, t), Mathf.LerpAngle(a.z, b.z, t));
        }

        /// <summary>
        /// Component-wise product.
        /// </summary>
        public static Vector3 MultiplyVectors(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        /// <summary>
        /// Component-wise Lerp; Mathf.Lerp clamps t to the range 0 to 1.
        /// </summary>
        public static Vector3 LerpVectors(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t));
        }
        #endregion
        #endregion
        #region BINDING
        /// <summary>
        /// Rotates each printable ASCII character (33 to 126) by 47 places within that range and
        /// leaves spaces and all other characters unchanged. Applying it twice returns the input,
        /// so Encrypt and Decrypt are the same mapping and each reads what the other wrote.
        /// Example: 'A' (65) becomes (79 % 94) + 33 = 112, which is 'p', and 'p' maps back to 'A'.
        /// </summary>
        public static string Encrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value; //blank string or null, no need to try and encrypt it.
            }

            var inputChars = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                var x = (uint)value[i];
                if ((x >= 33) && (x <= 126))
                {
                    //ignore the space..
                    x = ((x + 14) % 94) + 33;
                }
                inputChars.Append((char)x);
            }
            return inputChars.ToString();
        }

        /// <summary>
        /// Same mapping as Encrypt; null or empty input is returned unchanged.
        /// </summary>
        public static string Decrypt(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value; //blank string or null, no need to try and decrypt it.
            }

            var inputChars = new StringBuilder();
            for (var i = 0; i < value.Length; i++)
            {
                var x = (uint)value[i];
                if ((x >= 33) && (x <= 126))
                {
                    //ignore the space..
                    x = ((x + 14) % 94) + 33;
                }
                inputChars.Append((char)x);
            }
            return inputChars.ToString();
        }

        /// <summary>
        /// Logs the message followed by the current stack trace, attached to context if one is
        /// given.
        /// </summary>
        public static void LogStackTrace(string message, UnityEngine.Object context = null)
        {
            Debug.Log(message + "\n\n" + UnityEngine.StackTraceUtility.ExtractStackTrace(), context);
        }

        public static void LogWarningStackTrace(string message, UnityEngine.Object context = null)
        {
            Debug.LogWarning(message + "\n\n" + UnityEngine.StackTraceUtility.ExtractStackTrace(), context);
        }
        #endregion
        #endregion
        #endregion
        #endregion
        #endregion
    }
}
