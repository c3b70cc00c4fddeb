/*
 * Mounts a wheel under a slot transform, replacing the slot's first existing child and zeroing its
 * local placement.
 */
using UnityEngine;
using Alnolix.Unity.Core;

public class WheelsAddon : BaseObject
{
    internal void SetWheelPosition(Transform wheel, Transform parent)
    {
        if (parent.childCount > 0)
        {
            // Unity's Destroy takes effect at frame end, so the old child lingers briefly.
            Destroy(parent.GetChild(0).gameObject);
        }
        
        wheel.SetParent(parent);
        wheel.localPosition = Vector3.zero;
        wheel.localRotation = Quaternion.identity;
        wheel.localScale = Vector3.one;
    }

    public Transform leftFrontWheel;
    public Transform rightFrontWheel;
    public Transform leftBackWheel;
    public Transform rightBackWheel;
}
