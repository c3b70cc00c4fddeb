/*
 * Declares ChangeEvent, a delegate type that takes no arguments and returns nothing.
 */
using UnityEngine.Events;

namespace Alnolix.Unity.Core
{
    public delegate void ChangeEvent();
}
