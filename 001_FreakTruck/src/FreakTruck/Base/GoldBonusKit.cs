/*
 * Implements the gold bonus kit as nine cells of graded reward types in shuffled order, plus a
 * counter of how many cells the player may still use. GenerateKit shuffles the fixed type list
 * into cells and starts the counter at 3, or at the cell count for an open kit. UseCell spends one
 * from the counter and marks a cell used. GetDataString and ParseDataString save and restore the
 * counter and cells as text after the base kit's data. Each cell's GetReward coroutine rolls a
 * reward from its type, writing money and spanners into holder objects and adding addon parts to a
 * list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using FreakTruck.Base;

namespace FreakTruck.Base
{
    [Serializable()]
    public class GoldBonusKit : BaseBonusKit
    {
        /// <summary>
        /// Cells are structs, so any change must be written back into the list, as UseCell does.
        /// </summary>
        private List<GoldBonusKitCell> cells = new List<GoldBonusKitCell>();
        /// <summary>
        /// Counts cells the player may still use, not cells already used; UseCell decrements it.
        /// </summary>
        private int openedCells;

        //Getters

        public int GetCellsCount()
        {
            return cells.Count;
        }

        public int GetOpenedCellsCount()
        {
            return openedCells;
        }

        /// <summary>
        /// Returns a copy of the struct, so changing the result leaves the kit unchanged.
        /// </summary>
        public GoldBonusKitCell GetCellAt(int index)
        {
            return cells[index];
        } 

        //Methods

        public void OpenCell()
        {
            openedCells++;
        }

        /// <summary>
        /// Does nothing when no opened slot remains or the cell is already used; an index outside
        /// the list throws. Example: with openedCells at 3, using cells 0, 4 and 7 brings it to 0,
        /// and a fourth call returns early.
        /// </summary>
        public void UseCell(int index)
        {
            if(openedCells == 0)
                return;

            var cell = cells[index];
            if(cell.isUsed)
                return;

            cell.isUsed = true;
            cells[index] = cell;
            openedCells--;
        }

        /// <summary>
        /// An empty kit counts as all used.
        /// </summary>
        public bool IsAllCellsUsed()
        {
            foreach(var elem in cells)
                if(!elem.IsUsed)
                    return false;

            return true;
        }

        public bool HasUsedCells()
        {
            foreach(var elem in cells)
            {
                if(elem.IsUsed)
                    return true;
            }
            return false;
        }

        public int UsedCellsCount()
        {
            int count = 0;
            foreach(var elem in cells)
            {
                if(elem.IsUsed)
                    count++;
            }

            return count;
        }

        public int NotUsedCellsCount()
        {
            int count = 0;
            foreach(var elem in cells)
            {
                if(!elem.IsUsed)
                    count++;
            }

            return count;
        }

        public static GoldBonusKit GenerateKit(bool open = false)
        {
            var kit = new GoldBonusKit();
            kit.isOpened = open;
            // Copies the template so the shuffle does not empty the shared list. Each round takes
            // a random remaining type (integer Random.Range excludes the upper bound), which puts
            // the nine types in random order.
            var types = new List<GoldBonusKitCellType>(cellsTypes);
            while(types.Count > 0)
            {
                GoldBonusKitCell cell = new GoldBonusKitCell();
                var index = UnityEngine.Random.Range(0, types.Count);
                cell.cellType = types[index];
                kit.cells.Add(cell);
                types.RemoveAt(index);
            }

            // An open kit can use every cell; otherwise the player starts with three.
            kit.openedCells = open ? kit.cells.Count : 3;
            return kit;
        }

        #region INIT_CHANCES

        /// <summary>
        /// Nine entries: one Best, two Good, two Medium, three Simple and one Fail. Repeated types
        /// get that many cells in every kit.
        /// </summary>
        private static List<GoldBonusKitCellType> cellsTypes = new List<GoldBonusKitCellType>()   
        {
            GoldBonusKitCellType.Best,
            GoldBonusKitCellType.Good,
            GoldBonusKitCellType.Good,
            GoldBonusKitCellType.Medium,
            GoldBonusKitCellType.Medium,
            GoldBonusKitCellType.Simple,
            GoldBonusKitCellType.Simple,
            GoldBonusKitCellType.Simple,
            GoldBonusKitCellType.Fail
        };

        #endregion

        #region SAVE

        public override BonusKitType KitType
        {
            get
            {
                return BonusKitType.Gold;
            }
        }

        public override string GetDataString()
        {
            string result = base.GetDataString();
            // After the base data comes openedCells and '_', then each cell as type:used followed
            // by '|'. For example, a counter of 3 with two cells gives "3_" then "4:0|1:1|".
            result += openedCells.ToString() + '_';
            foreach(var elem in cells)
                result += elem.GetDataString() + '|';

            return result;
        }

        public override void ParseDataString(string[] data, ref int parsePosition)
        {
            base.ParseDataString(data, ref parsePosition);    
            // Reads two consecutive entries after the base data: the counter, then the whole cell
            // list. Cells are appended to the existing list, so this expects a kit with no cells
            // yet.
            openedCells = int.Parse(data[parsePosition++]);

            string[] cellsData = data[parsePosition++].Split('|');
            foreach(var elem in cellsData)
            {
                // The trailing '|' written by GetDataString leaves an empty last element, which is
                // skipped here.
                if(string.IsNullOrEmpty(elem))
                    continue;

                var cell = new GoldBonusKitCell();
                cell.ParseDataString(elem.Split(':'));
                cells.Add(cell);
            }
        }

        #endregion

        #region SUBCLASS  
        [Serializable()]
        public struct GoldBonusKitCell
        {
            /// <summary>
            /// A reference holder for a number. GetReward is an iterator, and iterators cannot take
            /// ref or out parameters, so results are written into these objects instead.
            /// </summary>
            public class NumbewrReward
            {
                public int number;
            }

            internal GoldBonusKitCellType cellType;
            internal bool isUsed;

            public GoldBonusKitCellType CellType
            {
                get
                {
                    return cellType;
                }
            }

            public bool IsUsed
            {
                get
                {
                    return isUsed;
                }
            }

            /// <summary>
            /// Sets money and spanners to 0 first but only appends to itemsParts. Addon searches
            /// are yielded as nested enumerators, so whatever runs this must finish them before
            /// addonsList is read, as Unity coroutines do.
            /// </summary>
            public IEnumerator GetReward(NumbewrReward money, NumbewrReward spanners, List<BaseAddon.ItemPartsSet> itemsParts)
            {        
                money.number = 0;
                spanners.number = 0;

                switch(cellType)
                {
                    case GoldBonusKitCellType.Fail: break;

                    case GoldBonusKitCellType.Simple:
                    {
                        if(UnityEngine.Random.value < 0.5f)
                        {
                            money.number = 1000;
                        }
                        else
                        {
                            var addonsList = new List<CarItemsInfo.SearchAddonData>();
                            yield return BaseAddon.FindAddonsForKits(addonsList, BaseAddon.AddonType.Rare);
                            // If the search finds no rare addon, this roll gives nothing at all.
                            if(addonsList.Count > 0)
                            {          
                                var randomIndex = BaseAddon.ChanceOfKitAddon(addonsList);
                                var reward = addonsList[randomIndex];
                                // Both part arguments are 1 here; they are 3 for Medium, 5 for
                                // Good and 10 for Best.
                                itemsParts.Add(BaseAddon.GetPartsOfItem(reward, 1, 1));  
                                addonsList.RemoveAt(randomIndex);
                            }
                        }

                        break;
                    }

                    case GoldBonusKitCellType.Medium:
                    {
                        if(UnityEngine.Random.value < 0.5f)
                        {
                            money.number = 5000;
                        }
                        else
                        {
                            var addonsList = new List<CarItemsInfo.SearchAddonData>();
                            yield return BaseAddon.FindAddonsForKits(addonsList, BaseAddon.AddonType.Rare);
                            if(addonsList.Count > 0)
                            {          
                                var randomIndex = BaseAddon.ChanceOfKitAddon(addonsList);
                                var reward = addonsList[randomIndex];
                                itemsParts.Add(BaseAddon.GetPartsOfItem(reward, 3, 3));  
                                addonsList.RemoveAt(randomIndex);
                            }
                        }

                        break;
                    }

                    case GoldBonusKitCellType.Good:
                    {
                        // The two rolls are independent: money comes up 45% of the time, spanners
                        // 0.55 × 0.55 ≈ 30%, and addon parts 0.55 × 0.45 ≈ 25%. Best uses the same
                        // split.
                        if(UnityEngine.Random.value < 0.45f)
                        {
                            money.number = 15000;
                        }
                        else if(UnityEngine.Random.value < 0.55f)
                        {
                            spanners.number = 1;
                        }
                        else
                        {
                            var addonsList = new List<CarItemsInfo.SearchAddonData>();
                            yield return BaseAddon.FindAddonsForKits(addonsList, BaseAddon.AddonType.Rare);
                            if(addonsList.Count > 0)
                            {
                                var randomIndex = BaseAddon.ChanceOfKitAddon(addonsList);
                                var reward = addonsList[randomIndex];
                                itemsParts.Add(BaseAddon.GetPartsOfItem(reward, 5, 5));
                                addonsList.RemoveAt(randomIndex);
                            }
                        }

                        break;
                    }

                    case GoldBonusKitCellType.Best:
                    {
                        if(UnityEngine.Random.value < 0.45f)
                        {
                            money.number = 50000;
                        }
                        else if(UnityEngine.Random.value < 0.55f)
                        {
                            spanners.number = 3;
                        }
                        else
                        {
                            //addon
                            var addonsList = new List<CarItemsInfo.SearchAddonData>();
                            yield return BaseAddon.FindAddonsForKits(addonsList, BaseAddon.AddonType.Rare);
                            if(addonsList.Count > 0)
                            {    
                                var randomIndex = BaseAddon.ChanceOfKitAddon(addonsList);
                                var reward = addonsList[randomIndex];
                                itemsParts.Add(BaseAddon.GetPartsOfItem(reward, 10, 10));
                                addonsList.RemoveAt(randomIndex);
                            }
                        }

                        break;
                    }
                }   
            }

            public string GetDataString()
            {
                // Stores the enum as its integer and the flag as 1 or 0, separated by ':'.
                // ParseDataString reads any positive number as used.
                return ((int)cellType).ToString() + ':' + (isUsed ? "1" : "0");
            }

            public void ParseDataString(string[] data)
            {
                cellType = (GoldBonusKitCellType)int.Parse(data[0]);
                isUsed = int.Parse(data[1]) > 0;
            }
        }
        #endregion
    }

}
