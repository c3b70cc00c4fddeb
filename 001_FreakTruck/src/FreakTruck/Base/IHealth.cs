/*
 * Exposes a read-only health value plus methods to set it or add to it.
 */
using UnityEngine;

namespace FreakTruck.Base
{
    public interface IHealth
    {
        float Health { get;}
        void SetHealth(float health);
        void AddHealth(float health);
    }
}
