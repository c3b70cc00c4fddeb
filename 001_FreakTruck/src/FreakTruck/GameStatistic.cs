/*
 * Keeps lifetime play statistics in static fields, saves them to PlayerPrefs as encrypted
 * comma-separated text and reports counts to the game's achievements and leaderboard.
 * ReadStatistic must run once before any Add method or property setter. It loads every value,
 * gives known keys a zero entry and pushes the loaded counts to achievements. Add methods and
 * setters change memory only and register that value's Write method in writeActions. WriteChanges
 * then saves each changed value, and each Write method removes itself from the set and refreshes
 * the achievements tied to it.
 */
using FreakTruck.Base;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace FreakTruck
{
  public class GameStatistic
  {
    /// <summary>
    /// Converts one stored text token into a dictionary key or queue item; ReadIntParam,
    /// ReadFloatParam, ReadDoubleParam and ReadEnumParam all fit this shape.
    /// </summary>
    internal delegate T ParseParam<T>(string value);

    /// <summary>
    /// Caps the per-run money and distance queues, so they hold at most this many most recent runs.
    /// </summary>
    internal const int averageGameLimit = 100;

    /// <summary>
    /// Each dictionary is created by its Read method. Most Add methods use `dict[key] += value`,
    /// which throws KeyNotFoundException for a key that was neither saved nor given a zero entry on
    /// load. Only the three per-location Add methods add a missing key themselves.
    /// </summary>
    static Dictionary<string, ulong> gameTimes;
    static Dictionary<string, ulong> gameScores;
    static Dictionary<string, ulong> gameDistances;
    static Dictionary<int, ulong> dailyMissions;
    static Dictionary<BonusKitType, ulong> openedBonusKits;
    static Dictionary<BonusKitType, ulong> lostBonusKits;
    static Dictionary<string, ulong> combos;
    static Dictionary<GameTag, ulong> destroyedObjects;
    static Dictionary<BonusType, ulong> usedBonuses;
    static Dictionary<BonusType, ulong> cancelBonuses;
    static Dictionary<BonusType, ulong> upgradeBonuses;
    static Dictionary<SkillType, ulong> usedSkills;
    /// <summary>
    /// Rolling windows of the latest runs, with the oldest at the front so Dequeue drops it first.
    /// </summary>
    static Queue<double> averageOneRunMoney;
    static Queue<float> averageOneRunDistance;
    /// <summary>
    /// Scalar totals and records. Each property setter stores the new value and marks it for
    /// saving; it does not check that the value grew.
    /// </summary>
    static double maxOneRunMoney;
    static ulong gameRunCount;
    static float maxOneRunDistance;
    static ulong fullDailyMissions;
    static int openedAddons;
    static ulong spentMoney;
    static ulong spentSpanners;
    static int campaignMissions;
    static int boughtCars;
    static int boughtAddons;
    /// <summary>
    /// Not saved. ReadExtraData works it out from every player car's addon list each time
    /// statistics are loaded.
    /// </summary>
    static int allAddonsCount;

    /// <summary>
    /// Pending saves. A HashSet keeps a single entry per method even if the same value changes many
    /// times between saves, because delegates for the same static method compare equal.
    /// </summary>
    static HashSet<Action> writeActions = new HashSet<Action>();

    /// <summary>
    /// Turns a counter dictionary into "key:value," pairs, encrypts both the "stat_"-prefixed key
    /// name and the text, and stores the result with PlayerPrefs.SetString.
    /// </summary>
    internal static void Write<T>(Dictionary<T, ulong> dict, string paramName)
    {
      string dictString = string.Empty;
      foreach (var record in dict)
      {
        // For example {Simple: 3, Metal: 0} becomes "Simple:3,Metal:0," with a trailing comma.
        // Keys must not contain ':' or ',', or they will not split back apart.
        dictString += record.Key + ":" + record.Value + ",";
      }
      PlayerPrefs.SetString(GameManager.Encrypt("stat_" + paramName), GameManager.Encrypt(dictString));
    }

    /// <summary>
    /// Same format as the dictionary writer, but holds bare items in queue order, oldest first.
    /// </summary>
    internal static void Write<T>(Queue<T> queue, string paramName)
    {
      string queueString = string.Empty;
      foreach (var item in queue)
      {
        // The invariant culture always gives '.' as the decimal point, so a value like 1.5 cannot
        // add a stray comma to the list.
        queueString += Convert.ToString(item, CultureInfo.InvariantCulture) + ",";
      }
      PlayerPrefs.SetString(GameManager.Encrypt("stat_" + paramName), GameManager.Encrypt(queueString));
    }

    /// <summary>
    /// Reads a dictionary with string keys, used for the location and combo counters.
    /// </summary>
    internal static Dictionary<string, ulong> ReadDictionary(string paramName)
    {
      // A missing key returns the empty default, so a first launch yields an empty dictionary.
      string paramValue = PlayerPrefs.GetString(GameManager.Encrypt("stat_" + paramName), string.Empty);
      var dict = new Dictionary<string, ulong>();
      if (!string.IsNullOrEmpty(paramValue))
      {
        // If decryption throws or yields nothing, the stored value is ignored and an empty
        // dictionary is returned.
        try
        {
          paramValue = GameManager.Decrypt(paramValue);
          if (string.IsNullOrEmpty(paramValue)) return dict;
        }
        catch
        {
          return dict;
        }
        // Splitting "a:1,b:2," gives "a:1", "b:2" and a final empty piece, which the empty check
        // below skips.
        var records = paramValue.Split(',');
        foreach (string record in records)
        {
          if (!string.IsNullOrEmpty(record))
          {
            var pair = record.Split(':');
            // Unlike the generic overload, any error here leaves the method. That includes a
            // record without a colon, a count that is not an unsigned number, or a repeated key.
            dict.Add(pair[0], ulong.Parse(pair[1]));
          }
        }
      }
      return dict;
    }

    /// <summary>
    /// Reads a dictionary whose keys are turned into T by parseAction, such as enum names or
    /// difficulty integers.
    /// </summary>
    internal static Dictionary<T, ulong> ReadDictionary<T>(string paramName, ParseParam<T> parseAction)
    {
      string paramValue = PlayerPrefs.GetString(GameManager.Encrypt("stat_" + paramName), string.Empty);
      var dict = new Dictionary<T, ulong>();
      if (!string.IsNullOrEmpty(paramValue))
      {
        try
        {
          paramValue = GameManager.Decrypt(paramValue);
          if (string.IsNullOrEmpty(paramValue)) return dict;
        }
        catch
        {
          return dict;
        }
        var records = paramValue.Split(',');
        foreach (string record in records)
        {
          if (!string.IsNullOrEmpty(record))
          {
            var pair = record.Split(':');
            // Each record is guarded on its own. A key that no longer parses, a bad count, or a
            // second copy of a key is skipped, and the remaining records still load.
            try
            {
              dict.Add(parseAction.Invoke(pair[0]), ulong.Parse(pair[1]));
            }
            catch { ; }
          }
        }
      }
      return dict;
    }

    /// <summary>
    /// Reads items in saved order, so the oldest stays at the front. Unparseable items are dropped
    /// one by one. Numbers are parsed with the invariant culture, the same one the queue writer
    /// uses.
    /// </summary>
    internal static Queue<T> ReadQueue<T>(string paramName, ParseParam<T> parseAction)
    {
      string paramValue = PlayerPrefs.GetString(GameManager.Encrypt("stat_" + paramName), string.Empty);
      var queue = new Queue<T>();
      if (!string.IsNullOrEmpty(paramValue))
      {
        try
        {
          paramValue = GameManager.Decrypt(paramValue);
          if (string.IsNullOrEmpty(paramValue)) return queue;
        }
        catch
        {
          return queue;
        }
        var records = paramValue.Split(',');
        foreach (string record in records)
        {
          if (!string.IsNullOrEmpty(record))
          {
            try
            {
              // Each token is parsed on its own, so one bad number does not empty the whole
              // window.
              queue.Enqueue(parseAction.Invoke(record));
            }
            catch { ; }
          }
        }
      }
      return queue;
    }

    /// <summary>
    /// Parses with the current culture. It is used for the integer difficulty keys, which Write
    /// also formatted through the current culture.
    /// </summary>
    internal static int ReadIntParam(string value)
    {
      return int.Parse(value);
    }

    internal static float ReadFloatParam(string value)
    {
      return float.Parse(value, CultureInfo.InvariantCulture);
    }

    internal static double ReadDoubleParam(string value)
    {
      return double.Parse(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Enum.Parse matches a member name such as "Gold", which is how Write stored enum keys. It
    /// throws for an unknown name, and the generic reader catches that.
    /// </summary>
    internal static T ReadEnumParam<T>(string value)
    {
      return (T)Enum.Parse(typeof(T), value);
    }

    /// <summary>
    /// Saves every value marked as changed since its last save.
    /// </summary>
    internal static void WriteChanges()
    {
      // Each Write method removes itself from writeActions while running, and changing a HashSet
      // during its own enumeration throws. So the loop walks a snapshot copy instead.
      var actions = new HashSet<Action>(writeActions);
      foreach (var action in actions)
      {
        action.Invoke();
      }
    }

    /// <summary>
    /// Loads every statistic in a fixed order. ReadBoughtAddons has to run before ReadExtraData,
    /// because ReadExtraData compares the loaded addon count with the total it works out.
    /// ReadCombos also needs InitCombos to have run first.
    /// </summary>
    internal static void ReadStatistic()
    {
      ReadGameTimes();
      ReadGameScores();
      ReadGameDistances();
      ReadDailyMissions();
      ReadOpenedBonusKits();
      ReadLostBonusKits();
      ReadCombos();
      ReadDestroyedObjects();
      ReadUsedBonuses();
      ReadCancelBonuses();
      ReadUpgradeBonuses();
      ReadUsedSkills();
      ReadAverageOneRunMoney();
      ReadAverageOneRunDistance();
      ReadMaxOneRunMoney();
      ReadGameRunCount();
      ReadMaxOneRunDistance();
      ReadFullDailyMissions();
      ReadOpenedAddons();
      ReadSpentMoney();
      ReadSpentSpanners();
      ReadCampaignMissions();
      ReadBoughtCars();
      ReadBoughtAddons();
      ReadExtraData();
    }

    /// <summary>
    /// Returns a copy, so callers can read or change it without touching the stored counters or
    /// skipping the mark-for-save step.
    /// </summary>
    internal static Dictionary<string, ulong> GameTimes
    {
      get { return new Dictionary<string, ulong>(gameTimes); }
    }

    /// <summary>
    /// Creates a zero entry for an unknown location before adding, so this never throws for a new
    /// location id.
    /// </summary>
    internal static void AddGameTime(string locationId, ulong value)
    {
      if (!gameTimes.ContainsKey(locationId)) gameTimes.Add(locationId, 0);
      gameTimes[locationId] += value;
      // Marks game times for the next WriteChanges; repeated calls keep a single pending entry.
      writeActions.Add(WriteGameTimes);
    }

    internal static void WriteGameTimes()
    {
      Write(gameTimes, "gameTimes");
      // Can also be called directly to save at once. Removing itself keeps WriteChanges from
      // saving this value again.
      writeActions.Remove(WriteGameTimes);
    }

    /// <summary>
    /// Needs GameManager.Current and its location list. Every listed location, plus the event
    /// location while enabled, gets a zero entry even if it was never played.
    /// </summary>
    static void ReadGameTimes()
    {
      gameTimes = ReadDictionary("gameTimes");
      foreach (var loc in GameManager.Current.gameLocations)
        if (!gameTimes.ContainsKey(loc.id))
          gameTimes.Add(loc.id, 0);
      if (GameManager.Current.EventLocationEnabled && !gameTimes.ContainsKey(GameManager.Current.eventLocation.id))
        gameTimes.Add(GameManager.Current.eventLocation.id, 0);
    }

    /// <summary>
    /// Same copy-on-read, add-on-demand and zero-fill-on-load rules as game times, applied to
    /// per-location scores.
    /// </summary>
    internal static Dictionary<string, ulong> GameScores
    {
      get { return new Dictionary<string, ulong>(gameScores); }
    }

    internal static void AddGameScore(string locationId, ulong value)
    {
      if (!gameScores.ContainsKey(locationId)) gameScores.Add(locationId, 0);
      gameScores[locationId] += value;
      writeActions.Add(WriteGameScores);
    }

    internal static void WriteGameScores()
    {
      Write(gameScores, "gameScores");
      writeActions.Remove(WriteGameScores);
    }

    static void ReadGameScores()
    {
      gameScores = ReadDictionary("gameScores");
      foreach (var loc in GameManager.Current.gameLocations)
        if (!gameScores.ContainsKey(loc.id))
          gameScores.Add(loc.id, 0);
      if (GameManager.Current.EventLocationEnabled && !gameScores.ContainsKey(GameManager.Current.eventLocation.id))
        gameScores.Add(GameManager.Current.eventLocation.id, 0);
    }

    /// <summary>
    /// Same rules again, for per-location distances.
    /// </summary>
    internal static Dictionary<string, ulong> GameDistances
    {
      get { return new Dictionary<string, ulong>(gameDistances); }
    }

    internal static void AddGameDistance(string locationId, ulong value)
    {
      if (!gameDistances.ContainsKey(locationId)) gameDistances.Add(locationId, 0);
      gameDistances[locationId] += value;
      writeActions.Add(WriteGameDistances);
    }

    internal static void WriteGameDistances()
    {
      Write(gameDistances, "gameDistances");
      writeActions.Remove(WriteGameDistances);
    }

    static void ReadGameDistances()
    {
      gameDistances = ReadDictionary("gameDistances");
      foreach (var loc in GameManager.Current.gameLocations)
        if (!gameDistances.ContainsKey(loc.id))
          gameDistances.Add(loc.id, 0);
      if (GameManager.Current.EventLocationEnabled && !gameDistances.ContainsKey(GameManager.Current.eventLocation.id))
        gameDistances.Add(GameManager.Current.eventLocation.id, 0);
    }

    internal static Dictionary<int, ulong> DailyMissions
    {
      get { return new Dictionary<int, ulong>(dailyMissions); }
    }

    /// <summary>
    /// Only difficulties 0, 1 and 2 are given zero entries on load. Any other difficulty throws
    /// unless it was already in the saved data.
    /// </summary>
    internal static void AddDailyMission(int difficulty, ulong value)
    {
      dailyMissions[difficulty] += value;
      writeActions.Add(WriteDailyMissions);
    }

    internal static void WriteDailyMissions()
    {
      Write(dailyMissions, "dailyMissions");
      writeActions.Remove(WriteDailyMissions);
    }

    static void ReadDailyMissions()
    {
      // Keys are stored as integer text and parsed back with ReadIntParam.
      dailyMissions = ReadDictionary("dailyMissions", ReadIntParam);
      for (int i = 0; i < 3; i++)
        if (!dailyMissions.ContainsKey(i))
          dailyMissions.Add(i, 0);
    }

    internal static Dictionary<BonusKitType, ulong> OpenedBonusKits
    {
      get { return new Dictionary<BonusKitType, ulong>(openedBonusKits); }
    }

    /// <summary>
    /// Every BonusKitType value gets a zero entry on load, so any kit type can be added to.
    /// </summary>
    internal static void AddOpenedBonusKit(BonusKitType kitType, ulong value)
    {
      openedBonusKits[kitType] += value;
      writeActions.Add(WriteOpenedBonusKits);
    }

    internal static void WriteOpenedBonusKits()
    {
      Write(openedBonusKits, "openedBonusKits");
      writeActions.Remove(WriteOpenedBonusKits);

      // After saving, each crate counter is passed to its achievement entries. These get the same
      // current count and differ only in achievement id.
      GameManager.Current.SetGameAchievementStages("simpleCrate10", openedBonusKits[BonusKitType.Simple]);
      GameManager.Current.SetGameAchievementStages("simpleCrate100", openedBonusKits[BonusKitType.Simple]);
      GameManager.Current.SetGameAchievementStages("metalCrate10", openedBonusKits[BonusKitType.Metal]);
      GameManager.Current.SetGameAchievementStages("metalCrate100", openedBonusKits[BonusKitType.Metal]);
      GameManager.Current.SetGameAchievementStages("diamondCrate10", openedBonusKits[BonusKitType.Diamond]);
      GameManager.Current.SetGameAchievementStages("diamondCrate100", openedBonusKits[BonusKitType.Diamond]);
      // The gold crate entry gets only the value 1, and only once at least one gold crate has been
      // opened.
      if (openedBonusKits[BonusKitType.Gold] > 0)
      {
        GameManager.Current.SetGameAchievementStages("openGoldCrate", 1);
      }
    }

    static void ReadOpenedBonusKits()
    {
      // Saved names that no longer match a BonusKitType are dropped by the generic reader. All
      // current enum values are then filled with zero.
      openedBonusKits = ReadDictionary<BonusKitType>("openedBonusKits", ReadEnumParam<BonusKitType>);
      foreach (var val in Enum.GetValues(typeof(BonusKitType)))
        if (!openedBonusKits.ContainsKey((BonusKitType)val))
          openedBonusKits.Add((BonusKitType)val, 0);
      // Repeats the achievement push on load, so achievement stages match the saved counts without
      // waiting for a new crate to be opened.
      GameManager.Current.SetGameAchievementStages("simpleCrate10", openedBonusKits[BonusKitType.Simple]);
      GameManager.Current.SetGameAchievementStages("simpleCrate100", openedBonusKits[BonusKitType.Simple]);
      GameManager.Current.SetGameAchievementStages("metalCrate10", openedBonusKits[BonusKitType.Metal]);
      GameManager.Current.SetGameAchievementStages("metalCrate100", openedBonusKits[BonusKitType.Metal]);
      GameManager.Current.SetGameAchievementStages("diamondCrate10", openedBonusKits[BonusKitType.Diamond]);
      GameManager.Current.SetGameAchievementStages("diamondCrate100", openedBonusKits[BonusKitType.Diamond]);
      if (openedBonusKits[BonusKitType.Gold] > 0)
      {
        GameManager.Current.SetGameAchievementStages("openGoldCrate", 1);
      }
    }

    internal static Dictionary<BonusKitType, ulong> LostBonusKits
    {
      get { return new Dictionary<BonusKitType, ulong>(lostBonusKits); }
    }

    internal static void AddLostBonusKit(BonusKitType kitType, ulong value)
    {
      lostBonusKits[kitType] += value;
      writeActions.Add(WriteLostBonusKits);
    }

    internal static void WriteLostBonusKits()
    {
      Write(lostBonusKits, "lostBonusKits");
      writeActions.Remove(WriteLostBonusKits);
    }

    static void ReadLostBonusKits()
    {
      // Same load and zero-fill as opened kits, but without any achievement update.
      lostBonusKits = ReadDictionary<BonusKitType>("lostBonusKits", ReadEnumParam<BonusKitType>);
      foreach (var val in Enum.GetValues(typeof(BonusKitType)))
        if (!lostBonusKits.ContainsKey((BonusKitType)val))
          lostBonusKits.Add((BonusKitType)val, 0);
    }

    internal static Dictionary<string, ulong> Combos
    {
      get { return new Dictionary<string, ulong>(combos); }
    }

    /// <summary>
    /// Throws for a message id missing from the dictionary given to InitCombos, unless saved data
    /// added that id.
    /// </summary>
    internal static void AddCombo(string messageId, ulong value)
    {
      combos[messageId] += value;
      writeActions.Add(WriteCombos);
    }

    /// <summary>
    /// Must run before ReadStatistic, or ReadCombos writes into a null dictionary. The given
    /// dictionary is kept as is, not copied, so the caller's instance is the live counter set.
    /// </summary>
    internal static void InitCombos(Dictionary<string, ulong> dict)
    {
      combos = dict;
    }

    internal static void WriteCombos()
    {
      Write(combos, "combos");
      writeActions.Remove(WriteCombos);
    }

    static void ReadCombos()
    {
      var comboDict = ReadDictionary("combos");
      // Saved counts overwrite or add to the entries from InitCombos. Ids that were never saved
      // keep their starting values.
      foreach (var combo in comboDict)
        combos[combo.Key] = combo.Value;
    }

    internal static Dictionary<GameTag, ulong> DestroyedObjects
    {
      get { return new Dictionary<GameTag, ulong>(destroyedObjects); }
    }

    /// <summary>
    /// Defaults to counting one destroyed object per call.
    /// </summary>
    internal static void AddDestroyedObject(GameTag gameTag, ulong value = 1)
    {
      destroyedObjects[gameTag] += value;
      writeActions.Add(WriteDestroyedObjects);
    }

    internal static void WriteDestroyedObjects()
    {
      Write(destroyedObjects, "destroyedObjects");
      writeActions.Remove(WriteDestroyedObjects);

      // Each tag's count goes to several achievement ids, one call each. The same pass runs after
      // loading.
      GameManager.Current.SetGameAchievementStages("destroyLightCars1000", destroyedObjects[GameTag.LightCar]);
      GameManager.Current.SetGameAchievementStages("destroyLightCars10000", destroyedObjects[GameTag.LightCar]);
      GameManager.Current.SetGameAchievementStages("destroyHeavyCars100", destroyedObjects[GameTag.HeavyCar]);
      GameManager.Current.SetGameAchievementStages("destroyHeavyCars1000", destroyedObjects[GameTag.HeavyCar]);
      GameManager.Current.SetGameAchievementStages("destroyHumans100", destroyedObjects[GameTag.Human]);
      GameManager.Current.SetGameAchievementStages("destroyHumans1000", destroyedObjects[GameTag.Human]);
      GameManager.Current.SetGameAchievementStages("destroyHumans10000", destroyedObjects[GameTag.Human]);
      GameManager.Current.SetGameAchievementStages("destroyGold10", destroyedObjects[GameTag.Gold]);
      GameManager.Current.SetGameAchievementStages("destroyGold100", destroyedObjects[GameTag.Gold]);
    }

    static void ReadDestroyedObjects()
    {
      // All GameTag values get a zero entry, so each tag read below exists.
      destroyedObjects = ReadDictionary<GameTag>("destroyedObjects", ReadEnumParam<GameTag>);
      foreach (var val in Enum.GetValues(typeof(GameTag)))
        if (!destroyedObjects.ContainsKey((GameTag)val))
          destroyedObjects.Add((GameTag)val, 0);

      GameManager.Current.SetGameAchievementStages("destroyLightCars1000", destroyedObjects[GameTag.LightCar]);
      GameManager.Current.SetGameAchievementStages("destroyLightCars10000", destroyedObjects[GameTag.LightCar]);
      GameManager.Current.SetGameAchievementStages("destroyHeavyCars100", destroyedObjects[GameTag.HeavyCar]);
      GameManager.Current.SetGameAchievementStages("destroyHeavyCars1000", destroyedObjects[GameTag.HeavyCar]);
      GameManager.Current.SetGameAchievementStages("destroyHumans100", destroyedObjects[GameTag.Human]);
      GameManager.Current.SetGameAchievementStages("destroyHumans1000", destroyedObjects[GameTag.Human]);
      GameManager.Current.SetGameAchievementStages("destroyHumans10000", destroyedObjects[GameTag.Human]);
      GameManager.Current.SetGameAchievementStages("destroyGold10", destroyedObjects[GameTag.Gold]);
      GameManager.Current.SetGameAchievementStages("destroyGold100", destroyedObjects[GameTag.Gold]);
    }

    internal static Dictionary<BonusType, ulong> UsedBonuses
    {
      get { return new Dictionary<BonusType, ulong>(usedBonuses); }
    }

    /// <summary>
    /// SimpleKitBox and MetalKitBox get no zero entry on load. Adding them throws unless saved data
    /// holds them.
    /// </summary>
    internal static void AddUsedBonus(BonusType bonusType, ulong value = 1)
    {
      usedBonuses[bonusType] += value;
      writeActions.Add(WriteUsedBonuses);
    }

    internal static void WriteUsedBonuses()
    {
      Write(usedBonuses, "usedBonuses");
      writeActions.Remove(WriteUsedBonuses);
    }

    static void ReadUsedBonuses()
    {
      usedBonuses = ReadDictionary<BonusType>("usedBonuses", ReadEnumParam<BonusType>);
      foreach (var val in Enum.GetValues(typeof(BonusType)))
      {
        var bonusType = (BonusType)val;
        // Only the two kit-box types are left out; every other BonusType starts at zero.
        if (bonusType != BonusType.SimpleKitBox && bonusType != BonusType.MetalKitBox && !usedBonuses.ContainsKey(bonusType))
          usedBonuses.Add(bonusType, 0);
      }
    }

    internal static Dictionary<BonusType, ulong> CancelBonuses
    {
      get { return new Dictionary<BonusType, ulong>(cancelBonuses); }
    }

    internal static void AddCancelBonus(BonusType bonusType, ulong value = 1)
    {
      cancelBonuses[bonusType] += value;
      writeActions.Add(WriteCancelBonuses);
    }

    internal static void WriteCancelBonuses()
    {
      Write(cancelBonuses, "cancelBonuses");
      writeActions.Remove(WriteCancelBonuses);
    }

    static void ReadCancelBonuses()
    {
      // Same filtering as used bonuses: the kit-box types get no zero entry.
      cancelBonuses = ReadDictionary<BonusType>("cancelBonuses", ReadEnumParam<BonusType>);
      foreach (var val in Enum.GetValues(typeof(BonusType)))
      {
        var bonusType = (BonusType)val;
        if (bonusType != BonusType.SimpleKitBox && bonusType != BonusType.MetalKitBox && !cancelBonuses.ContainsKey(bonusType))
          cancelBonuses.Add(bonusType, 0);
      }
    }

    internal static Dictionary<BonusType, ulong> UpgradeBonuses
    {
      get { return new Dictionary<BonusType, ulong>(upgradeBonuses); }
    }

    /// <summary>
    /// Unlike the other Add methods, this sets the stored value instead of adding to it, so the
    /// caller passes the current upgrade level.
    /// </summary>
    internal static void AddUpgradeBonus(BonusType bonusType, ulong value)
    {
      upgradeBonuses[bonusType] = value;
      writeActions.Add(WriteUpgradeBonuses);
    }

    internal static void WriteUpgradeBonuses()
    {
      // The name already starts with "stat_", so the stored key carries the prefix twice. The
      // reader passes the same name, so the two stay matched.
      Write(upgradeBonuses, "stat_upgradeBonuses");
      writeActions.Remove(WriteUpgradeBonuses);

      // Loads the BonusManager resource on every save to read each bonus's maxLevels.
      var bonusManager = Resources.Load<BonusManager>("FreakTruck/BonusManager");
      var bonusDict = new Dictionary<BonusType, BaseBonus>
      {
        { BonusType.Nitro,  bonusManager.nitroBonus },
        { BonusType.Shell,  bonusManager.shellBonus },
        { BonusType.Snail,  bonusManager.snailBonus },
        { BonusType.Warp,   bonusManager.warpBonus },
        { BonusType.Shrink, bonusManager.shrinkBonus },
        { BonusType.Grow,   bonusManager.growBonus },
        { BonusType.Nuke,   bonusManager.nukeBonus},
        { BonusType.X2Money, bonusManager.x2MoneyBonus}
      };
      // For example, if three counted bonuses allow 5, 5 and 3 levels, all is 13. The achievement
      // fires once the stored levels add up to 13 or more.
      var full = 0.0f;
      var all = 0.0f;
      foreach (var val in Enum.GetValues(typeof(BonusType)))
      {
        var bonusType = (BonusType)val;
        if (bonusType == BonusType.SimpleKitBox || bonusType == BonusType.MetalKitBox)
          continue;
        // bonusDict has to list every BonusType except the two kit boxes, or this lookup throws
        // KeyNotFoundException.
        all += bonusDict[bonusType].maxLevels;
        full += upgradeBonuses[bonusType];
      }
      // Only the two totals are compared here, not each bonus against its own maximum.
      if (full >= all)
        GameManager.Current.SetGameAchievementStages("upgradeAllBonuses", 1);
    }

    static void ReadUpgradeBonuses()
    {
      upgradeBonuses = ReadDictionary<BonusType>("stat_upgradeBonuses", ReadEnumParam<BonusType>);
      var bonusManager = Resources.Load<BonusManager>("FreakTruck/BonusManager");
      var bonusDict = new Dictionary<BonusType, BaseBonus>
      {
        { BonusType.Nitro,  bonusManager.nitroBonus },
        { BonusType.Shell,  bonusManager.shellBonus },
        { BonusType.Snail,  bonusManager.snailBonus },
        { BonusType.Warp,   bonusManager.warpBonus },
        { BonusType.Shrink, bonusManager.shrinkBonus },
        { BonusType.Grow,   bonusManager.growBonus },
        { BonusType.Nuke,   bonusManager.nukeBonus},
        { BonusType.X2Money, bonusManager.x2MoneyBonus}
      };
      var full = 0.0f;
      var all = 0.0f;
      foreach (var val in Enum.GetValues(typeof(BonusType)))
      {
        var bonusType = (BonusType)val;
        if (bonusType == BonusType.SimpleKitBox || bonusType == BonusType.MetalKitBox)
          continue;
        // A zero entry is created here, inside the summing loop, so no bonus is missing when the
        // total of levels is added up.
        if (!upgradeBonuses.ContainsKey(bonusType))
          upgradeBonuses.Add(bonusType, 0);
        all += bonusDict[bonusType].maxLevels;
        full += upgradeBonuses[bonusType];
      }
      if (full >= all)
        GameManager.Current.SetGameAchievementStages("upgradeAllBonuses", 1);
    }

    internal static Dictionary<SkillType, ulong> UsedSkills
    {
      get { return new Dictionary<SkillType, ulong>(usedSkills); }
    }

    internal static void AddUsedSkill(SkillType skillType, ulong value)
    {
      usedSkills[skillType] += value;
      writeActions.Add(WriteUsedSkills);
    }

    internal static void WriteUsedSkills()
    {
      Write(usedSkills, "usedSkills");
      writeActions.Remove(WriteUsedSkills);
    }

    static void ReadUsedSkills()
    {
      usedSkills = ReadDictionary<SkillType>("usedSkills", ReadEnumParam<SkillType>);
      foreach (var val in Enum.GetValues(typeof(SkillType)))
        if (!usedSkills.ContainsKey((SkillType)val))
          usedSkills.Add((SkillType)val, 0);
    }

    internal static Queue<double> AverageOneRunMoney
    {
      get { return new Queue<double>(averageOneRunMoney); }
    }

    /// <summary>
    /// When the 101st value arrives, Count becomes 101 and the oldest is removed, which keeps the
    /// window at 100.
    /// </summary>
    internal static void AddAverageOneRunMoney(double value)
    {
      averageOneRunMoney.Enqueue(value);
      if (averageOneRunMoney.Count > averageGameLimit)
        averageOneRunMoney.Dequeue();
      writeActions.Add(WriteAverageOneRunMoney);
    }

    internal static void WriteAverageOneRunMoney()
    {
      Write(averageOneRunMoney, "averageOneRunMoney");
      writeActions.Remove(WriteAverageOneRunMoney);
    }

    static void ReadAverageOneRunMoney()
    {
      averageOneRunMoney = ReadQueue("averageOneRunMoney", ReadDoubleParam);
      // Trims the queue on load in case more than the cap was stored, keeping the newest values.
      while (averageOneRunMoney.Count > averageGameLimit)
        averageOneRunMoney.Dequeue();
    }

    internal static Queue<float> AverageOneRunDistance
    {
      get { return new Queue<float>(averageOneRunDistance); }
    }

    /// <summary>
    /// Same capped window as one-run money, for distance.
    /// </summary>
    internal static void AddAverageOneRunDistance(float value)
    {
      averageOneRunDistance.Enqueue(value);
      if (averageOneRunDistance.Count > averageGameLimit)
        averageOneRunDistance.Dequeue();
      writeActions.Add(WriteAverageOneRunDistance);
    }

    internal static void WriteAverageOneRunDistance()
    {
      Write(averageOneRunDistance, "averageOneRunDistance");
      writeActions.Remove(WriteAverageOneRunDistance);
    }

    static void ReadAverageOneRunDistance()
    {
      averageOneRunDistance = ReadQueue("averageOneRunDistance", ReadFloatParam);
      while (averageOneRunDistance.Count > averageGameLimit)
        averageOneRunDistance.Dequeue();
    }

    internal static double MaxOneRunMoney
    {
      get { return maxOneRunMoney; }
      // Stores the value as given. The caller decides whether it is a new maximum.
      set
      {
        maxOneRunMoney = value;
        writeActions.Add(WriteMaxOneRunMoney);
      }
    }

    internal static void WriteMaxOneRunMoney()
    {
      // Uses the current culture, and the reader parses with the current culture too.
      PlayerPrefs.SetString(GameManager.Encrypt("stat_maxOneRunMoney"), GameManager.Encrypt(maxOneRunMoney.ToString()));
      writeActions.Remove(WriteMaxOneRunMoney);
    }

    static void ReadMaxOneRunMoney()
    {
      try
      {
        // Any failure while reading, decrypting or parsing, such as on a first launch, leaves the
        // field at its previous value (zero at startup).
        maxOneRunMoney = double.Parse(GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_maxOneRunMoney"), string.Empty)));
      }
      catch { ; }
    }

    internal static ulong GameRunCount
    {
      get { return gameRunCount; }
      set
      {
        gameRunCount = value;
        writeActions.Add(WriteGameRunCount);
      }
    }

    internal static void WriteGameRunCount()
    {
      // Saves the run counter as plain integer text, encrypted like every other value.
      PlayerPrefs.SetString(GameManager.Encrypt("stat_gameRunCount"), GameManager.Encrypt(gameRunCount.ToString()));
      writeActions.Remove(WriteGameRunCount);
    }

    static void ReadGameRunCount()
    {
      try
      {
        gameRunCount = ulong.Parse(GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_gameRunCount"), string.Empty)));
      }
      catch { ; }
    }

    internal static float MaxOneRunDistance
    {
      get { return maxOneRunDistance; }
      set
      {
        maxOneRunDistance = value;
        writeActions.Add(WriteMaxOneRunDistance);
      }
    }

    internal static void WriteMaxOneRunDistance()
    {
      PlayerPrefs.SetString(GameManager.Encrypt("stat_maxOneRunDistance"), GameManager.Encrypt(maxOneRunDistance.ToString()));
      writeActions.Remove(WriteMaxOneRunDistance);

      // The leaderboard gets the whole-number part: 1234.9 is cast to 1234.
      GameManager.Current.UpdateLeaderboard((long)maxOneRunDistance);
    }

    static void ReadMaxOneRunDistance()
    {
      try
      {
        maxOneRunDistance = float.Parse(GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_maxOneRunDistance"), string.Empty)));
        // The leaderboard is sent the loaded best only when parsing succeeded; otherwise the
        // exception skips this call.
        GameManager.Current.UpdateLeaderboard((long)maxOneRunDistance);
      }
      catch { ; }
    }

    internal static ulong FullDailyMissions
    {
      get { return fullDailyMissions; }
      set
      {
        fullDailyMissions = value;
        writeActions.Add(WriteFullDailyMissions);
      }
    }

    internal static void WriteFullDailyMissions()
    {
      PlayerPrefs.SetString(GameManager.Encrypt("stat_fullDailyMissions"), GameManager.Encrypt(fullDailyMissions.ToString()));
      writeActions.Remove(WriteFullDailyMissions);
      // The allDailyMissions achievement only needs one full set of daily missions.
      if (fullDailyMissions > 0)
      {
        GameManager.Current.SetGameAchievementStages("allDailyMissions", 1);
      }
    }

    static void ReadFullDailyMissions()
    {
      try
      {
        fullDailyMissions = ulong.Parse(GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_fullDailyMissions"), string.Empty)));
      }
      catch { ; }
      // This runs outside the try, so it uses whatever value the field held even if loading
      // failed.
      if (fullDailyMissions > 0)
      {
        GameManager.Current.SetGameAchievementStages("allDailyMissions", 1);
      }
    }

    internal static int OpenedAddons
    {
      get { return openedAddons; }
      set
      {
        openedAddons = value;
        writeActions.Add(WriteOpenedAddons);
      }
    }

    internal static void WriteOpenedAddons()
    {
      PlayerPrefs.SetString(GameManager.Encrypt("stat_openedAddons"), GameManager.Encrypt(openedAddons.ToString()));
      writeActions.Remove(WriteOpenedAddons);
    }

    static void ReadOpenedAddons()
    {
      try
      {
        openedAddons = int.Parse(GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_openedAddons"), string.Empty)));
      }
      catch { ; }
    }

    internal static ulong SpentMoney
    {
      get { return spentMoney; }
      set
      {
        spentMoney = value;
        writeActions.Add(WriteSpentMoney);
      }
    }

    internal static void WriteSpentMoney()
    {
      PlayerPrefs.SetString(GameManager.Encrypt("stat_spentMoney"), GameManager.Encrypt(spentMoney.ToString()));
      writeActions.Remove(WriteSpentMoney);

      // The same total goes to three tiers; each achievement entry gets the full amount spent.
      GameManager.Current.SetGameAchievementStages("spentMoney10000", spentMoney);
      GameManager.Current.SetGameAchievementStages("spentMoney100000", spentMoney);
      GameManager.Current.SetGameAchievementStages("spentMoney1000000", spentMoney);
    }

    static void ReadSpentMoney()
    {
      try
      {
        spentMoney = ulong.Parse(GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_spentMoney"), string.Empty)));
      }
      catch { ; }

      // Repeated on load so the spending achievements reflect saved totals.
      GameManager.Current.SetGameAchievementStages("spentMoney10000", spentMoney);
      GameManager.Current.SetGameAchievementStages("spentMoney100000", spentMoney);
      GameManager.Current.SetGameAchievementStages("spentMoney1000000", spentMoney);
    }

    internal static ulong SpentSpanners
    {
      get { return spentSpanners; }
      set
      {
        spentSpanners = value;
        writeActions.Add(WriteSpentSpanners);
      }
    }

    internal static void WriteSpentSpanners()
    {
      PlayerPrefs.SetString(GameManager.Encrypt("stat_spentSpanners"), GameManager.Encrypt(spentSpanners.ToString()));
      writeActions.Remove(WriteSpentSpanners);

      // Spanner spending goes to three tiers the same way as money.
      GameManager.Current.SetGameAchievementStages("spentSpanners100", spentSpanners);
      GameManager.Current.SetGameAchievementStages("spentSpanners1000", spentSpanners);
      GameManager.Current.SetGameAchievementStages("spentSpanners10000", spentSpanners);
    }

    static void ReadSpentSpanners()
    {
      try
      {
        spentSpanners = ulong.Parse(GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_spentSpanners"), string.Empty)));
      }
      catch { ; }

      GameManager.Current.SetGameAchievementStages("spentSpanners100", spentSpanners);
      GameManager.Current.SetGameAchievementStages("spentSpanners1000", spentSpanners);
      GameManager.Current.SetGameAchievementStages("spentSpanners10000", spentSpanners);
    }

    internal static int CampaignMissions
    {
      get { return campaignMissions; }
      set
      {
        campaignMissions = value;
        writeActions.Add(WriteCampaignMissions);
      }
    }

    internal static void WriteCampaignMissions()
    {
      PlayerPrefs.SetString(GameManager.Encrypt("stat_campaignMissions"), GameManager.Encrypt(campaignMissions.ToString()));
      writeActions.Remove(WriteCampaignMissions);

      // Passes the completed-mission count to each campaign achievement tier.
      GameManager.Current.SetGameAchievementStages("campaignMissions15", campaignMissions);
      GameManager.Current.SetGameAchievementStages("campaignMissions30", campaignMissions);
      GameManager.Current.SetGameAchievementStages("campaignMissions45", campaignMissions);
    }

    static void ReadCampaignMissions()
    {
      try
      {
        campaignMissions = int.Parse(GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_campaignMissions"), string.Empty)));
      }
      catch { ; }

      GameManager.Current.SetGameAchievementStages("campaignMissions15", campaignMissions);
      GameManager.Current.SetGameAchievementStages("campaignMissions30", campaignMissions);
      GameManager.Current.SetGameAchievementStages("campaignMissions45", campaignMissions);
    }

    internal static int BoughtCars
    {
      get { return boughtCars; }
      set
      {
        boughtCars = value;
        writeActions.Add(WriteBoughtCars);
      }
    }

    internal static void WriteBoughtCars()
    {
      PlayerPrefs.SetString(GameManager.Encrypt("stat_boughtCars"), GameManager.Encrypt(boughtCars.ToString()));
      writeActions.Remove(WriteBoughtCars);

      // The car count is passed on, on every save and on load.
      GameManager.Current.SetGameAchievementStages("buyCars5", boughtCars);
    }

    static void ReadBoughtCars()
    {
      try
      {
        boughtCars = int.Parse(GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_boughtCars"), string.Empty)));
      }
      catch { ; }

      GameManager.Current.SetGameAchievementStages("buyCars5", boughtCars);
    }


    internal static int BoughtAddons
    {
      get { return boughtAddons; }
      set
      {
        boughtAddons = value;
        writeActions.Add(WriteBoughtAddons);
      }
    }

    internal static void WriteBoughtAddons()
    {
      PlayerPrefs.SetString(GameManager.Encrypt("stat_boughtAddons"), GameManager.Encrypt(boughtAddons.ToString()));
      writeActions.Remove(WriteBoughtAddons);

      // Needs allAddonsCount, which ReadExtraData sets while statistics are loaded.
      if (boughtAddons >= allAddonsCount)
        GameManager.Current.SetGameAchievementStages("buyAllAddons", 1);
    }

    static void ReadBoughtAddons()
    {
      try
      {
        // No achievement check here, because allAddonsCount is not known yet. ReadExtraData does
        // the check right after it is computed.
        boughtAddons = int.Parse(GameManager.Decrypt(PlayerPrefs.GetString(GameManager.Encrypt("stat_boughtAddons"), string.Empty)));
      }
      catch { ; }
    }

    /// <summary>
    /// Adds up the addons of every player car to get allAddonsCount, then checks the buy-all-addons
    /// achievement.
    /// </summary>
    static void ReadExtraData()
    {
      allAddonsCount = 0;
      for (int i = 0; i < GameManager.Current.playerCars.Length; i++)
      {
        var carId = GameManager.Current.playerCars[i].carId;
        // Each car needs an itemsInfo asset under its own folder. For cars with 4 and 6 addons,
        // the total becomes 10.
        var itemsInfo = Resources.Load<CarItemsInfo>("FreakTruck/PlayerCars/" + carId + "/itemsInfo");
        allAddonsCount += itemsInfo.addons.Count;
        // Frees each item list once its addon count has been read.
        Resources.UnloadAsset(itemsInfo);
      }

      // With the loaded boughtAddons, the achievement is granted once the bought count reaches or
      // passes the computed total.
      if (boughtAddons >= allAddonsCount)
        GameManager.Current.SetGameAchievementStages("buyAllAddons", 1);
    }
  }

}
