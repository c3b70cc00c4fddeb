/*
 * Base for 3D physics objects, exposing a read-only Collider reference set through serialization.
 */
using UnityEngine;

namespace Alnolix.Unity.PhysicsUtils3D {
	public class PhysicalObject3D : Core.BaseObject {

        [SerializeField]
        private Collider selfCollider;

        public Collider SelfCollider {
            get { return selfCollider; }
        }
	}
}
