/*
 * Exposes a start bound and an end bound as read-only floats.
 */
using UnityEngine;

namespace FreakTruck.Base
{
    public interface IAmbient
    {
        float StartBound { get; }
        float EndBound { get; }
    }
}
