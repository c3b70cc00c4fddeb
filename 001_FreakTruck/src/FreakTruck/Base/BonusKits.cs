/*
 * Reward crates ("kits") that pay out money, spanners and add-on parts, together with their save
 * format. Each kit writes underscore-separated tokens starting with its type number. GetKitsString
 * joins kits with ';', and ParseKits splits that string back, picks the subclass from the first
 * token and lets ParseDataString read the remaining tokens from a shared position. ParseKits
 * finishes by calling SortKits, which puts opened kits ahead of closed ones. Payout methods are
 * virtual with zero or null defaults that the subclasses override.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FreakTruck.Base
{
	[System.Serializable]
	public class BaseBonusKit
	{
		/// <summary>
		/// Subclasses override this to return their own type; GetDataString writes it and ParseKits
		/// uses it to rebuild the same subclass, so the two must agree.
		/// </summary>
		public virtual BonusKitType KitType
		{
			get
			{
				return BonusKitType.Simple;
			}
		}

		/// <summary>
		/// Set by OpenKit or the GenerateKit factories, saved as the second token and used as the
		/// first sort key in SortKits.
		/// </summary>
		protected bool isOpened;
		public bool IsOpened
		{
			get
			{
				return isOpened;
			}
		}

		internal void OpenKit()
		{
			this.isOpened = true;
		}
		
		/// <summary>
		/// Multiplies the base amount by a random whole factor from 1 to 4, then halves it with
		/// integer division: for 1000 the result is 500, 1000, 1500 or 2000.
		/// </summary>
		public virtual int DoRandom(int randomable)
		{
			return randomable * BaseBonusKit.GetInclusiveRandomInt(1, 4) / 2;
		}

		public virtual int GetMoney()
		{
			return 0;
		}

		public virtual int GetSpanners()
		{
			return 0;
		}

		/// <summary>
		/// The default returns a null enumerator rather than an empty coroutine.
		/// </summary>
		public virtual IEnumerator GetAddonParts(List<BaseAddon.ItemPartsSet> itemsParts)
		{
			return null;
		}

		public virtual IEnumerator GetFullAddons(List<CarItemsInfo.SearchAddonData> items)
		{
			return null;
		}
		
		/// <summary>
		/// The int overload of UnityEngine.Random.Range excludes max, so max + 1 makes both ends
		/// reachable: (1, 4) yields 1, 2, 3 or 4.
		/// </summary>
		protected static int GetInclusiveRandomInt(int min, int max)
		{
			return UnityEngine.Random.Range(min, max + 1);
		}

		/// <summary>
		/// Writes the type number, '_', then 1 or 0 for opened, and a trailing '_', so a closed kit
		/// becomes "&lt;type&gt;_0_"; overrides can append further tokens.
		/// </summary>
		public virtual string GetDataString()
		{
			return (int)KitType + "_" +
				(isOpened ? "1" : "0") + "_";
		}

		/// <summary>
		/// Reads one token at parsePosition and advances it, so an override can go on reading extra
		/// fields from the same position.
		/// </summary>
		public virtual void ParseDataString(string[] data, ref int parsePosition)
		{
			isOpened = int.Parse(data[parsePosition++]) > 0;
		}

		public static Dictionary<BonusKitType, List<BaseBonusKit>> ParseKits(string data)
		{
			var kits = new Dictionary<BonusKitType, List<BaseBonusKit>>()
			{
				{ BonusKitType.Simple, new List<BaseBonusKit>() },
				{ BonusKitType.Metal, new List<BaseBonusKit>() },
				{ BonusKitType.Gold, new List<BaseBonusKit>() },
				{ BonusKitType.Diamond, new List<BaseBonusKit>() },
			};

			// Null or empty data still returns all four lists, each empty.
			if (string.IsNullOrEmpty(data))
				return kits;
			
			string[] kitsData = data.Split(';');
			foreach (var kit in kitsData)
			{
				// The trailing ';' written by GetKitsString leaves an empty last element, which is
				// skipped here.
				if (string.IsNullOrEmpty(kit))
					continue;

				string[] kitData = kit.Split('_');
				// Token 0 is the type; after the increment, ParseDataString starts reading at
				// token 1.
				int sPos = 0;
				BonusKitType type = (BonusKitType)int.Parse(kitData[sPos++]);

				BaseBonusKit bonusKit = null;
			
				switch (type)
				{
				case BonusKitType.Simple:
					bonusKit = new SimpleBonusKit();
					break;
				case BonusKitType.Metal:
					bonusKit = new MetalBonusKit();
					break;
				case BonusKitType.Gold:
					bonusKit = new GoldBonusKit();
					break;
				case BonusKitType.Diamond:
					bonusKit = new DiamondBonusKit();
					break;
				}

				bonusKit.ParseDataString(kitData, ref sPos);
				kits[type].Add(bonusKit);
			}

			SortKits(kits);
			return kits;
		}

		public static void SortKits(Dictionary<BonusKitType, List<BaseBonusKit>> kits)
		{
			// OrderBy keys on !isOpened, and false sorts before true, so opened Metal kits come
			// first; OrderBy is stable, so the saved order holds within each group. Simple and
			// Diamond lists stay in parsed order.
			kits[BonusKitType.Metal] = kits[BonusKitType.Metal].OrderBy(o =>
			{
				return !o.isOpened;
			}).ToList();
            
			kits[BonusKitType.Gold].Sort((kit1, kit2) =>
			{
				// Negated so that opened (true) sorts before closed (false).
				int res = -kit1.isOpened.CompareTo(kit2.isOpened);
				if (res == 0)
				{
					GoldBonusKit gKit1 = kit1 as GoldBonusKit;
					GoldBonusKit gKit2 = kit2 as GoldBonusKit;

					// Counts cells whose isUsed is false; the kit with more free cells sorts
					// first.
					int openCellCount = 0;
					for (int i = gKit1.GetCellsCount() - 1; i >= 0; i--)
					{
						if (!gKit1.GetCellAt(i).isUsed)
							openCellCount++;
					}

					int openCellCount2 = 0;
					for (int i = gKit2.GetCellsCount() - 1; i >= 0; i--)
					{
						if (!gKit2.GetCellAt(i).isUsed)
							openCellCount2++;
					}

					res = -openCellCount.CompareTo(openCellCount2);
				}
				return res;
			});
		}

		/// <summary>
		/// Orders a mixed list by KitType ascending, then opened first within a type, then, for
		/// gold kits with equal opened state, more unused cells first. List.Sort is not stable, so
		/// equal kits may swap places.
		/// </summary>
		public static void SortKits(List<BaseBonusKit> kits)
		{
			kits.Sort((kit1, kit2) =>
			{
				int res = 0;
				if (kit1.KitType == kit2.KitType)
				{
					res = -kit1.isOpened.CompareTo(kit2.isOpened);
					if (kit1.KitType == BonusKitType.Gold && res == 0)
					{
						GoldBonusKit gKit1 = kit1 as GoldBonusKit;
						GoldBonusKit gKit2 = kit2 as GoldBonusKit;

						int openCellCount = 0;
						for (int i = gKit1.GetCellsCount() - 1; i >= 0; i--)
						{
							if (!gKit1.GetCellAt(i).isUsed)
								openCellCount++;
						}

						int openCellCount2 = 0;
						for (int i = gKit2.GetCellsCount() - 1; i >= 0; i--)
						{
							if (!gKit2.GetCellAt(i).isUsed)
								openCellCount2++;
						}

						res = -openCellCount.CompareTo(openCellCount2);
					}
				}
				else
				{
					res = kit1.KitType.CompareTo(kit2.KitType);
				}
				return res;
			});
		}

		/// <summary>
		/// Concatenates every kit in dictionary order, each followed by ';', producing the string
		/// that ParseKits reads back.
		/// </summary>
		public static string GetKitsString(Dictionary<BonusKitType, List<BaseBonusKit>> kits)
		{
			string res = string.Empty;
			foreach (var pair in kits)
			{
				foreach (var kit in pair.Value)
				{
					res += kit.GetDataString() + ";";
				}
			}
			return res;
		}

		/// <summary>
		/// Simple kits are always created opened and the Diamond factory takes no open flag; an
		/// unrecognised type returns null.
		/// </summary>
		public static BaseBonusKit GenerateKit(BonusKitType kitType, bool open)
		{
			switch (kitType)
			{
			case BonusKitType.Simple:
				return SimpleBonusKit.GenerateKit();
			case BonusKitType.Metal:
				return MetalBonusKit.GenerateKit(open);
			case BonusKitType.Gold:
				return GoldBonusKit.GenerateKit(open);
			case BonusKitType.Diamond:
				return DiamondBonusKit.GenerateKit();
			}
			return null;
		}
	}

	[System.Serializable]
	public class SimpleBonusKit : BaseBonusKit
	{
		public SimpleBonusKit()
			: base()
		{}

		public static SimpleBonusKit GenerateKit()
		{
			var kit = new SimpleBonusKit();
			kit.isOpened = true;
			return kit;
		}

		public override int GetMoney()
		{
			return DoRandom(1000);
		}
		
		/// <summary>
		/// Runs FindAddonsForKits through GameManager.BeginAction and waits for it to fill
		/// addonsList with Rare add-ons, then picks one index via ChanceOfKitAddon and adds that
		/// item's parts with 1, 1 as the amount arguments. An empty search adds nothing.
		/// </summary>
		public override IEnumerator GetAddonParts(List<BaseAddon.ItemPartsSet> itemsParts)
		{
			List<CarItemsInfo.SearchAddonData> addonsList = new List<CarItemsInfo.SearchAddonData>();
			
			yield return GameManager.Current.BeginAction(BaseAddon.FindAddonsForKits(addonsList, BaseAddon.AddonType.Rare));
			
			if (addonsList.Count == 0)
				yield break;

			int rand = BaseAddon.ChanceOfKitAddon(addonsList);
			
			var prize = addonsList[rand];
			itemsParts.Add(BaseAddon.GetPartsOfItem(prize, 1, 1));
			
			addonsList.RemoveAt(rand);
		}

		public override BonusKitType KitType
		{
			get
			{
				return BonusKitType.Simple;
			}
		}
	}

	[System.Serializable]
	public class MetalBonusKit : BaseBonusKit
	{
		public MetalBonusKit()
			: base()
		{}

		public static MetalBonusKit GenerateKit(bool open = false)
		{
			var kit = new MetalBonusKit();
			kit.isOpened = open;
			return kit;
		}

		public override int GetMoney()
		{
			// With DoRandom this yields 2500, 5000, 7500 or 10000.
			return DoRandom(5000);
		}

		public override int GetSpanners()
		{
			// 20% chance of one spanner, otherwise none.
			if (UnityEngine.Random.value < 0.2f)
			{
				return 1;
			}
			return 0;
		}

		public override IEnumerator GetAddonParts(List<BaseAddon.ItemPartsSet> itemsParts)
		{
			List<CarItemsInfo.SearchAddonData> addonsList = new List<CarItemsInfo.SearchAddonData>();
			
			yield return GameManager.Current.BeginAction(BaseAddon.FindAddonsForKits(addonsList, BaseAddon.AddonType.Rare));
			
			if (addonsList.Count == 0)
				yield break;

			int rand = BaseAddon.ChanceOfKitAddon(addonsList);

			var prize = addonsList[rand];
			// Same flow as the simple kit, but passes 5, 5 as the amount arguments.
			itemsParts.Add(BaseAddon.GetPartsOfItem(prize, 5, 5));
			
			addonsList.RemoveAt(rand);
		}

		public override BonusKitType KitType
		{
			get
			{
				return BonusKitType.Metal;
			}
		}
	}
}
