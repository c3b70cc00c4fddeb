/*
 * A ScriptableObject asset that holds one configured instance for each kind of bonus. The simple
 * and metal kit bonuses have separate entries.
 */
using FreakTruck.Base;
using UnityEngine;

namespace FreakTruck
{
    public class BonusManager : ScriptableObject
    {
        [Space]
        public NitroBonus nitroBonus;
        [Space]
        public ShellBonus shellBonus;
        [Space]
        public SnailBonus snailBonus;
        [Space]
        public WarpBonus warpBonus;
        [Space]
        public ShrinkBonus shrinkBonus;
        [Space]
        public GrowBonus growBonus;
        [Space]
        public NukeBonus nukeBonus;
        [Space]
        public X2MoneyBonus x2MoneyBonus;
        /// <summary>
        /// Both kit entries are of type KitBonus. BonusBox tells them apart by their kitType.
        /// </summary>
        [Space]
        public KitBonus simpleKitBonus;
        [Space]
        public KitBonus metalKitBonus;

        void OnValidate()
        {
        }
    }
}
