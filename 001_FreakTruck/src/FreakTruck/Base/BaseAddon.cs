/*
 * Defines an addon asset: where it can be mounted, how it unlocks, the stat multipliers and skill
 * changes it grants, and whether each value is shown as secret. Static helpers build the weighted
 * reward pool for bonus kits. FindAddonsForKits goes through every player car; for each car,
 * FindCarItems loads that car's item info and passes each skin and addon to FindCarSkin or
 * FindCarAddon. Those two methods set chanceBuffer weights and append eligible entries to the
 * shared result list. ChanceOfKitAddon then picks an index from such a list by weight, and
 * GetPartsOfItem pairs an item with a random parts count. The search helpers yield null between
 * steps, so a search spans several frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace FreakTruck.Base
{
  public class BaseAddon : ScriptableObject, IBonusKitReward
  {
    /// <summary>
    /// Mount positions combined as a bit mask; values start at 1 &lt;&lt; 1, so bit 0 is unused and
    /// no member equals zero.
    /// </summary>
    [System.Flags]
    public enum AddonPositions
    {
      Roof               = 1 << 1,
      LeftDoor           = 1 << 2,
      RightDoor          = 1 << 3,
      FrontBumper        = 1 << 4,
      Front              = 1 << 5,
      FrontLeft          = 1 << 6,
      FrontRight         = 1 << 7,
      BackBumper         = 1 << 8,
      Back               = 1 << 9,
      BackLeft           = 1 << 10,
      BackRight          = 1 << 11,
      RoofBack           = 1 << 12
    }
    [BitMask(typeof(AddonPositions))]
    public AddonPositions addonPositions;
    public bool useContainerRotation;
    public bool onlyRotationY;

    public GameObject prefab;
    public Sprite icon;
    public string title;
    public string info;

    /// <summary>
    /// Unlock routes combined as a bit mask. None (0) is treated by FindCarAddon and FindCarSkin as
    /// available without any condition.
    /// </summary>
    [System.Flags]
    public enum Availability
    {
      None = 0,
      ForMoney = 1 << 1,
      ForSpanners = 1 << 2,
      ForParts = 1 << 3,
      FromLevel = 1 << 4,
      FromStars = 1 << 5
    }
    [BitMask(typeof(Availability))]
    public Availability availability;
    public int moneyPrice;

    public int spannerToOpen = -1;
    public int partsToOpen = -1;
    public int levelToOpen = -1;
    public int starsToOpen = -1;

    public enum AddonType
    {
      Normal,
      Rare,
      Premium
    }
    public AddonType addonType;
    
    [Space]
    public float addedHealth;
    public bool isAddedHealthSecret;
    [Space]
    public float addedRegeneration;
    public bool isAddedRegenerationSecret;

    [Space]
    [Tooltip("общий множитель здоровья")]
    public float healthMultiply = 1;
    public bool isHealthMultiplySecret;
    [Space]
    [Tooltip("общий множитель регенерации")]
    public float regenerationMultiply = 1;
    public bool isRegenerationMultiplySecret;

    [Space]
    [Tooltip("общий множитель денег")]
    public float moneyMultiply = 1; 
    public bool isMoneyMultiplySecret;
    [Space]
    [Tooltip("множитель денег за легковушки")]
    public float carsMoneyMultiply = 1;
    public bool isCarsMoneyMultiplySecret;
    [Space]
    [Tooltip("множитель денег за грузовики")]
    public float heavyMoneyMultiply = 1;
    public bool isHeavyMoneyMultiplySecret;
    [Space]
    [Tooltip("множитель денег за пешеходов")]
    public float humanMoneyMultiply = 1;
    public bool isHumanMoneyMultiplySecret;
    [Space]
    [Tooltip("множитель денег за мотоциклы и велосипедистов")]
    public float bikeMoneyMultiply = 1;
    public bool isBikeMoneyMultiplySecret;
    [Space]
    [Tooltip("множитель денег за дорожные знаки")]
    public float roadSignMoneyMultiply = 1;
    public bool isRoadSignMoneyMultiplySecret;
    [Space]
    [Tooltip("множитель денег при бортовании автобусов")]
    public float heavySideMoneyMultiply = 1;
    public bool isHeavySideMoneyMultiplySecret;

    [System.Serializable]
    public class Skillptions
    {
      [Tooltip("игнорирует skillType, меняет общие параметры использования умений")]
      public bool forAll;
      [Tooltip("тип умения")]
      public SkillType skillType;
      [Tooltip("даёт возможность использовать умение, или просто меняет его параметры")]
      public bool openSkill;
      [Tooltip("добавляет/убавляет целыз зарядов умения")]
      public float addedFullCharge;
      [Tooltip("добавляет/убавляет очков умения")]
      public float addedCount;
      [Tooltip("множитель заряда умения")]
      public float chargeMultiply = 1;
    }
    [Space]
    [Tooltip("открывает умения и/или добавляет к нему очков")]
    public Skillptions[] addedSkills;

    [Space]
    [Tooltip("бесплатные возрождения")]
    public float freeResurrection;
    public bool isFreeResurrectionSecret;

    [Space]
    [Tooltip("изменяет скорость возрастания сложности игры")]
    public float difficultyAccelMultiply = 1;
    public bool isDifficultyAccelMultiplySecret;

    [Space]
    [Tooltip("добавляет/убавляет возможность ещё сколько то коробок с бонусами")]
    public float addedBonusBoxCount;
    public bool isAddedBonusBoxCountSecret;

    [Space]
    [Tooltip("запрещает брать бонусы")]
    public bool bonusBreaker;
    public bool isBonusBreakerSecret;

    [Space]
    [Tooltip("множитель времени действия бонуса")]
    public float bonusTimeMutiply = 1;
    public bool isBonusTimeMutiplySecret;

    [Space]
    [Tooltip("множитель стартовой скорости игрока")]
    public float startSpeedMultiply = 1;
    public bool isStartSpeedMultiplySecret;

    [Space]
    [Tooltip("замедление/ускорение времени")]
    public float timeSlowdown = 1;
    public bool isTimeSlowdownSecret;

    [Space]
    [Tooltip("процент очков, преаброзуемый в деньги в конце заезда, 1.3 - это 30%, значения меньше 1 в игре игнорируются")]
    public float fromScoreToMoney = 1;
    public bool isFromScoreToMoneySecret;

    /// <summary>
    /// Links one mount position flag to the Transform that holds an addon placed there.
    /// </summary>
    [System.Serializable]
    public class AddonContainer
    {
      public AddonPositions positionType;
      public Transform container;
    }



    // IBonusKitReward
    internal string nameBuffer = string.Empty;
    internal string carIdBuffer = string.Empty;
    /// <summary>
    /// This is the value behind IBonusKitReward.ChanceBuffer; the search helpers write the field of
    /// the same name on SearchAddonData, not this one.
    /// </summary>
    internal int chanceBuffer;
    int IBonusKitReward.PartsToOpen { get { return partsToOpen; } }
    AddonType IBonusKitReward.AddonType { get { return addonType; } }
    int IBonusKitReward.ChanceBuffer { get { return chanceBuffer; } }
    /// <summary>
    /// An addon asset always reports itself as not a skin.
    /// </summary>
    bool IBonusKitReward.IsSkin { get { return false; } }

    /// <summary>
    /// Weighted pick: draws pos in [0, total weight] and drops entries from the end until the
    /// remaining sum is no more than pos. The returned index is the entry whose range contains pos.
    /// Example: weights [10, 30, 60] give a total of 100; with pos 45, dropping 60 leaves 40 ≤ 45,
    /// so index 2 is returned, whose range is [40, 100). An empty list returns 0.
    /// </summary>
    internal static int ChanceOfKitAddon(IList<CarItemsInfo.SearchAddonData> addons)
    {
      int count = addons.Count;

      int summ = 0;
      for (int i = 0; i < count; i++)
      {
        summ += addons[i].chanceBuffer;
      }

      // If every weight is 0, summ and pos are both 0; the loop still drops the last entry once,
      // so the last index is returned.
      float pos = UnityEngine.Random.value * summ;

      while (summ > pos || (count == addons.Count && count > 0))
      {
        summ -= addons[count - 1].chanceBuffer;
        count--;
      }

      return count;
    }

    /// <summary>
    /// Random.Range with int arguments excludes its upper bound, so the +1 makes maxParts
    /// reachable; for example, (2, 4) yields 2, 3 or 4.
    /// </summary>
    public static ItemPartsSet GetPartsOfItem(CarItemsInfo.SearchAddonData item, int minParts, int maxParts)
    {
      return new ItemPartsSet { item = item, partsNumber = UnityEngine.Random.Range(minParts, maxParts + 1) };
    }

    [System.Serializable]
    public class ItemPartsSet
    {
      public CarItemsInfo.SearchAddonData item;
      public int partsNumber;
    }

    private class FindAddonsIndicator
    {
      public int aopCount = 0;
      public bool breakOperation = false;
    }

    /// <summary>
    /// Appends to the caller's list without clearing it. It yields each car's FindCarItems
    /// enumerator in the order of GameManager.Current.playerCars, followed by one extra frame per
    /// car.
    /// </summary>
    public static IEnumerator FindAddonsForKits(List<CarItemsInfo.SearchAddonData> result, AddonType addonType)
    {
      FindAddonsIndicator indicator = new FindAddonsIndicator();

      Dictionary<string, string> availableCars = new Dictionary<string, string>();
      // The car currently in use is passed down so its items are weighted differently from those
      // of other owned cars.
      string currentCarID = GameManager.PlayerCarID;
      GameManager.GetAvailableCars(out availableCars);
      for (int i = 0; i < GameManager.Current.playerCars.Length; i++)
      {
        string playerCarID = GameManager.Current.playerCars[i].carId;
        yield return FindCarItems(result, playerCarID, currentCarID, addonType);
        yield return null;
      }

      while (indicator.aopCount > 0)
      {
        yield return null;
      }
    }

    private static IEnumerator FindCarItems(List<CarItemsInfo.SearchAddonData> result, string carID, string currentCarID, AddonType type)
    {
      // carID is passed by ref, so all lookups after this call use whatever value LoadPlayerCar
      // leaves in it.
      PlayerVehicle playerPrefab = GameManager.LoadPlayerCar(ref carID);
      yield return null;

      bool isCarItemBought;
      string playerSkinID;
      GameManager.GetPlayerCarData(carID, out isCarItemBought, out playerSkinID);

      List<string> boughtSkins;
      GameManager.GetBoughtSkins(carID, out boughtSkins);

      HashSet<string> availableSkins;
      GameManager.GetAvailableSkins(carID, out availableSkins);

      List<string> boughtAddons;
      GameManager.GetBoughtAddonsIDs(carID, out boughtAddons);

      HashSet<string> availableAddons;
      GameManager.GetAvailableAddonsIDs(carID, out availableAddons);

      Dictionary<string, int> addonsParts;
      GameManager.GetAddonsParts(carID, out addonsParts);

      yield return null;

      // The items asset path is built from the car id and loaded through Resources; it is unloaded
      // again once both skins and addons have been processed.
      CarItemsInfo info = Resources.Load<CarItemsInfo>("FreakTruck/PlayerCars/" + carID + "/itemsInfo");

      yield return null;

      foreach (CarItemsInfo.SearchAddonData skinData in info.skins)
      {
        // The default player car counts as owned even if its bought flag is false.
        FindCarSkin(result, carID, isCarItemBought || carID == GameManager.DefaultPlayerCarID,
          currentCarID == carID, type, skinData,
          boughtSkins, availableSkins, addonsParts);
      }

      yield return null;

      foreach (CarItemsInfo.SearchAddonData addonData in info.addons)
      {
        FindCarAddon(result, playerPrefab, carID,
          isCarItemBought || carID == GameManager.DefaultPlayerCarID, currentCarID == carID,
          type, addonData, boughtAddons, availableAddons, addonsParts);
      }

      Resources.UnloadAsset(info);

      yield return null;
    }

    /// <summary>
    /// Tags the entry with its car id and marks it as not a skin. If its type matches, it sets a
    /// weight and may add the entry to result. A Rare entry is added only if it is not available,
    /// not bought and unlockable by parts; its weight is 100 / partsToOpen plus the collected-parts
    /// percentage. Example: with partsToOpen 5 and 2 parts collected, the weight is 20 + floor(0.4
    /// × 100) = 60. Other types get weight 100 if not bought. The car adjustment runs whenever the
    /// type matches, including entries that were not added.
    /// </summary>
    private static void FindCarAddon(List<CarItemsInfo.SearchAddonData> result, PlayerVehicle playerPrefab, string carID,
      bool isCarItemBought, bool isCurrentCar, AddonType type, CarItemsInfo.SearchAddonData data,
      List<string> boughtAddons, HashSet<string> availableAddons, Dictionary<string, int> addonsParts)
    {
      // The car's default wheel addon counts as both available and bought. Availability 0 or the
      // Premium type also counts as available.
      bool isAvailable = data.name == playerPrefab.defWheelAddonID || availableAddons.Contains(data.name) ||
        data.availability == 0 || data.addonType == BaseAddon.AddonType.Premium;

      bool isBought = data.name == playerPrefab.defWheelAddonID || boughtAddons.Contains(data.name);

      data.carId = carID;
      data.isSkin = false;

      if (data.addonType == type)
      {
        if (type == BaseAddon.AddonType.Rare)
        {
          if (!isAvailable && !isBought &&
            (data.availability & BaseAddon.Availability.ForParts) != 0)
          {
            data.chanceBuffer = 100 / data.partsToOpen;

            int parts;
            if (addonsParts.TryGetValue(data.name, out parts))
            {
              data.chanceBuffer += Mathf.FloorToInt((float)parts / (float)data.partsToOpen * 100);
            }

            result.Add(data);
          }
        }
        else if (!isBought)
        {
          data.chanceBuffer = 100;
          result.Add(data);
        }

        // Integer division means an unowned car's weights shrink sharply: 60 becomes 3 and 100
        // becomes 5. Items of an owned car that is not in use are doubled instead, so 100 becomes
        // 200.
        if (!isCarItemBought)
        {
          data.chanceBuffer /= 20;
        }
        else if (!isCurrentCar)
        {
          data.chanceBuffer *= 2;
        }
      }

    }


    /// <summary>
    /// Works like FindCarAddon, but for skins: the default player skin counts as available and
    /// bought, and the entry is marked isSkin = true.
    /// </summary>
    private static void FindCarSkin(List<CarItemsInfo.SearchAddonData> result, string carID,
      bool isCarItemBought, bool isCurrentCar, AddonType type, CarItemsInfo.SearchAddonData data,
      List<string> boughtSkins, HashSet<string> availableSkins, Dictionary<string, int> addonsParts)
    {
      bool isAvailable = availableSkins.Contains(data.name) || data.name == GameManager.DefaultPlayerSkinID ||
        data.availability == 0 || data.addonType == BaseAddon.AddonType.Premium;

      bool isBought = boughtSkins.Contains(data.name) || data.name == GameManager.DefaultPlayerSkinID;

      data.carId = carID;
      data.isSkin = true;

      if (data.addonType == type)
      {
        if (type == BaseAddon.AddonType.Rare)
        {
          if (!isAvailable && !isBought &&
            (data.availability & BaseAddon.Availability.ForParts) != 0)
          {
            data.chanceBuffer = 100 / data.partsToOpen;

            int parts;
            if (addonsParts.TryGetValue(data.name, out parts))
            {
              data.chanceBuffer += Mathf.FloorToInt((float)parts / (float)data.partsToOpen * 100);
            }

            result.Add(data);
          }
        }
        else if (!isBought)
        {
          data.chanceBuffer = 100;
          result.Add(data);
        }

        if (!isCarItemBought)
        {
          data.chanceBuffer /= 20;
        }
        else if (!isCurrentCar)
        {
          data.chanceBuffer *= 2;
        }
      }
    }
  }
}
