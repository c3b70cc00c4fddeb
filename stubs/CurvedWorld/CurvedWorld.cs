// Stand-in for the VacuumShaders Curved World controller (VacuumShaders.CurvedWorld). The bend
// settings are stored; nothing is drawn. TransformPoint gives a world point's place in the bent
// world: the bend grows with the square of the distance run past the pivot.
using UnityEngine;

namespace VacuumShaders.CurvedWorld
{
    public enum BEND_TYPE
    {
        ClassicRunner_X_Positive
    }

    public class CurvedWorld_Controller : MonoBehaviour
    {
        public BEND_TYPE bendType = BEND_TYPE.ClassicRunner_X_Positive;
        public Transform pivotPoint;

        private Vector3 bend;

        public void SetBend(Vector3 bend)
        {
            this.bend = bend;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return TransformPoint(point, bendType);
        }

        /// <summary>
        /// ClassicRunner_X_Positive: past the pivot along +x, the point is shifted by the bend
        /// (x upwards, y sideways) times the squared distance, over 1000.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point, BEND_TYPE bendType)
        {
            Vector3 pivot = pivotPoint != null ? pivotPoint.position : Vector3.zero;
            float run = point.x - pivot.x;
            if (run <= 0)
                return point;
            float k = run * run * 0.001f;
            return new Vector3(point.x, point.y + bend.x * k, point.z + bend.y * k);
        }
    }
}
