using Alnolix.Unity.Core;
using UnityEngine;

namespace FreakTruck
{
    /// <summary>
    /// 3D model of one crate type, with its animator states: idle, opening and staying closed. The
    /// lock is shown on a crate that still has to be unlocked.
    /// </summary>
    public class BonusKitComponent : BaseObject
    {
        public AnimationController anim;
        public Transform lockTransform;
        public string stayAnimName;
        public string openAnimName;
        public string closedAnimName;
    }
}
