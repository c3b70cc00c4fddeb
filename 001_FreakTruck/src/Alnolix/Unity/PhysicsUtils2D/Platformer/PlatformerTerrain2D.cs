/*
 * Marks a game object as platformer terrain. It caches the PolygonCollider2D from the same object
 * and exposes a serialized SmoothPath reference. On Awake it moves the object onto a named layer,
 * and it throws if that layer is not defined in the project.
 */
using UnityEngine;

namespace Alnolix.Unity.PhysicsUtils2D.Platformer {
    [RequireComponent(typeof(PolygonCollider2D))]
    public class PlatformerTerrain2D : PhysicalObject2D {

        public const string TerrainLayerName = "PlatformerTerrain2D";

        [HideInInspector, SerializeField]
        private Core.SmoothPath selfSmoothPath;

        [HideInInspector, SerializeField]
        private PolygonCollider2D terrainCollider;

        /// <summary>
        /// Gets a reference to the SmoothPath on the same game object.
        /// </summary>
        public Core.SmoothPath SelfSmoothPath {
            get { return selfSmoothPath; }
        }

        /// <summary>
        /// Gets a reference to the PolygonCollider2D on the same game object.
        /// </summary>
        public PolygonCollider2D TerrainCollider {
            get { return terrainCollider; }
        }

        /// <summary>
        /// base.InitComponents() is the left operand, so it always runs. The result is true if
        /// either the base reported a change or the cached collider reference had to be replaced.
        /// </summary>
        protected override bool InitComponents() {
            bool changed = false;

            var polyColl = GetComponent<PolygonCollider2D>();
            if (terrainCollider != polyColl) {
                terrainCollider = polyColl;
                changed = true;
            }

            return base.InitComponents() || changed;
        }

        protected override void Awake() {
            base.Awake();

            // NameToLayer returns -1 for a layer name missing from the project settings. Throwing
            // here stops terrain from silently staying on its original layer.
            int terrainLayer = LayerMask.NameToLayer(TerrainLayerName);
            if (terrainLayer < 0) {
                throw new System.Exception("PlatformerTerrain2D component required 'PlatformerTerrain2D' layer!");
            }

            gameObject.layer = terrainLayer;
        }
    }
}
