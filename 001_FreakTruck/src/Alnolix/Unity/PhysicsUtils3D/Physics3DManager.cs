/*
 * Lazily creates one persistent manager that mirrors Physics.gravity and its magnitude into static
 * fields. It refreshes them in OnFixedUpdate and in two endless coroutines that resume at
 * UpdateManager's BeforeFixedUpdate and AfterFixedUpdate points.
 */
using System.Collections;
using System.Collections.Generic;
using Alnolix.Unity.Core;
using UnityEngine;

namespace Alnolix.Unity.PhysicsUtils3D {
	public class Physics3DManager : Core.BaseObject {

        /// <summary>
        /// The first read of Current builds the object and starts both coroutines, then sets this
        /// flag. Every later read returns the cached instance.
        /// </summary>
        private static bool created = false;
        private static Physics3DManager current;
        public static Physics3DManager Current {
            get {
                if (!created) {
                    var go = new GameObject("Physics3DManager");
                    // Keeps the manager and its running coroutines alive across scene loads.
                    DontDestroyOnLoad(go);
                    current = go.AddComponent<Physics3DManager>();
                    current.BeginAction(current.BeforeFixedUpdate());
                    current.BeginAction(current.AfterFixedUpdate());
                    created = true;
                }

                return current;
            }
        }

        /// <summary>
        /// These are copies read from Physics.gravity. Writing them does not change the engine's
        /// gravity, and CheckGravityValues overwrites them on the next refresh; SetGravity writes
        /// both.
        /// </summary>
        public static Vector3 gravity;
        public static float gravityMagnitude;

        public override void OnFixedUpdate() {
            CheckValues();
        }

        public IEnumerator BeforeFixedUpdate() {
            // CheckValues runs once each time the coroutine resumes, then it waits for the next
            // matching point.
            while (true) {
                CheckValues();
                yield return UpdateManager.BeforeFixedUpdate;
            }
        }

        public IEnumerator AfterFixedUpdate() {
            while (true) {
                CheckValues();
                yield return UpdateManager.AfterFixedUpdate;
            }
        }

        private void CheckValues() {
            CheckGravityValues();
        }

        private void CheckGravityValues() {
            gravity = Physics.gravity;
            gravityMagnitude = gravity.magnitude;
        }

        private static void SetGravity(Vector3 gravity) {
            Physics3DManager.gravity = gravity;
            Physics.gravity = gravity;
            gravityMagnitude = gravity.magnitude;
        }
	}
}
