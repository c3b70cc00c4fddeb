/*
 * Forwards Unity's 3D collision messages to optional delegates. Code in the same assembly can
 * assign them to react to contacts on this object without adding its own component.
 */
using UnityEngine;

namespace Alnolix.Unity.PhysicsUtils3D {
    public class GameCollider3D : PhysicalObject3D {

        public delegate void CollisionEvent(Collision coll);

        /// <summary>
        /// Any of these may be null, and each handler below then does nothing. At most one delegate
        /// per event is stored, and assigning replaces it.
        /// </summary>
        internal CollisionEvent collisionEnterCallback;
        internal CollisionEvent collisionStayCallback;
        internal CollisionEvent collisionExitCallback;

        private void OnCollisionEnter(Collision coll) {
            if (collisionEnterCallback != null) {
                collisionEnterCallback(coll);
            }
        }

        private void OnCollisionStay(Collision coll) {
            if (collisionStayCallback != null) {
                collisionStayCallback(coll);
            }
        }

        private void OnCollisionExit(Collision coll) {
            if (collisionExitCallback != null) {
                collisionExitCallback(coll);
            }
        }
    }
}
