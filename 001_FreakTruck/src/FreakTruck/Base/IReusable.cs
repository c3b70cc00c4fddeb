/*
 * Exposes an active flag and a spawn count, with Reset and Reuse operations.
 */
using UnityEngine;

namespace FreakTruck.Base
{
    public interface IReusable
    {
        bool IsActive { get; }
        int SpawnCount { get; }
        void Reset();
        void Reuse();
    }
}
