/*
 * Declares methods that return Bounds for next-frame position and Euler-angle changes.
 */
using UnityEngine;

namespace FastShadowReceiver
{
    public interface ITransformPredictor
    {
        Bounds PredictNextFramePositionChanges();

        Bounds PredictNextFrameEulerAngleChanges();

    }
}
