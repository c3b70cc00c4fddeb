/*
 * Exposes read-only data that describes one bonus kit reward, including its addon type.
 */
using UnityEngine;

namespace FreakTruck.Base
{
    public interface IBonusKitReward
    {
        int PartsToOpen { get; }
        BaseAddon.AddonType AddonType { get; }
        int ChanceBuffer { get; }
        bool IsSkin { get; }
    }
}
