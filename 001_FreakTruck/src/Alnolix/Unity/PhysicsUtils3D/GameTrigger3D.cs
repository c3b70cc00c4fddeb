/*
 * Forwards Unity's 3D trigger messages to optional delegates. Code in the same assembly can assign
 * them to react when colliders enter, stay in or leave this trigger.
 */
using UnityEngine;

namespace Alnolix.Unity.PhysicsUtils3D {
    public class GameTrigger3D : PhysicalObject3D {

        public delegate void TriggerEvent(Collider other);

        /// <summary>
        /// Any of these may be null, and the handlers below then skip the call. Assigning a
        /// delegate replaces the one held before.
        /// </summary>
        internal TriggerEvent triggerEnterCallback;
        internal TriggerEvent triggerStayCallback;
        internal TriggerEvent triggerExitCallback;

        private void OnTriggerEnter(Collider other) {
            if (triggerEnterCallback != null) {
                triggerEnterCallback(other);
            }
        }

        private void OnTriggerStay(Collider other) {
            if (triggerStayCallback != null) {
                triggerStayCallback(other);
            }
        }

        private void OnTriggerExit(Collider other) {
            if (triggerExitCallback != null) {
                triggerExitCallback(other);
            }
        }
    }
}
