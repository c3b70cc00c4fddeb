/*
 * Declares five parameterless callbacks, each paired with a settable enable flag, and requires
 * implementers to support equality against other IUpdatable instances.
 */
using System;

namespace Alnolix.Unity.Core
{
    public interface IUpdatable : IEquatable<IUpdatable>
    {
        void OnUpdate();
        void OnLateUpdate();
        void OnFixedUpdate();
        void OnLateFixedUpdate();
        void OnEndOfFrame();

        bool FixedUpdateEnable { get; set; }
        bool LateFixedUpdateEnable { get; set; }
        bool UpdateEnable { get; set; }
        bool LateUpdateEnable { get; set; }
        bool EndOfFrameEnable { get; set; }
    }
}
