/*
 * Turns the ControlDatas points, which must be set first, into a denser list in Datas by
 * evaluating a clamped degree-2 B-spline with de Boor's recursion. CalculatePath builds the knot
 * vector nV, samples the parameter in 0.1 steps and points each sample's direction at the next
 * one. With smoothing off or too few points, Datas is a plain copy. The changed flag is separate,
 * and CalculatePath does not touch it.
 */
using UnityEngine;

namespace Alnolix.Unity.Core
{
    using System.Collections.Generic;

    public class SmoothMeshPath : MonoBehaviour 
    {

        /// <summary>
        /// The operators go through the copy constructor, which zeroes direction, so blended
        /// samples have no direction until CalculatePath sets it.
        /// </summary>
        [System.Serializable]
        public struct ControlPointData
        {
            public Vector3 position;

            public Vector3 direction;

            public Color color;

            public float height;

            public float scaleUVs;

            public ControlPointData(Vector3 position, Color color, float height, float scaleUV)
            {
                this.position = position;
                this.color = color;
                this.height = height;
                this.scaleUVs = scaleUV;
                direction = Vector3.zero;
            }

            public ControlPointData(ControlPointData data)
            {
                this.position = data.position;
                this.color = data.color;
                this.height = data.height;
                this.scaleUVs = data.scaleUVs;
                this.direction = Vector3.zero;
            }

            public static ControlPointData operator *(ControlPointData data, float value)
            {
                ControlPointData val = new ControlPointData(data);
                val.position *= value;
                val.color *= value;
                val.height *= value;
                val.scaleUVs *= value;
                return val;
            }

            public static ControlPointData operator +(ControlPointData data1, ControlPointData data2)
            {
                ControlPointData val = new ControlPointData(data1);
                val.position += data2.position;
                val.color += data2.color;
                val.height += data2.height;
                val.scaleUVs += data2.scaleUVs;
                return val;
            }


        }

        public bool smooth = true;

        public SmoothMeshPath.ControlPointData[] Datas = new ControlPointData[2];

        public SmoothMeshPath.ControlPointData[] ControlDatas;

        internal bool changed = true;

        public delegate void ChangeEvent();

        public ChangeEvent changeEvent;

        public bool blocked = false;

        /// <summary>
        /// Read-and-clear: returns true once after each DispatchChangeEvent, and once on a new
        /// object because changed starts true.
        /// </summary>
        public bool ChangedSinceLastCall()
        {
            bool val = changed;
            changed = false;
            return val;
        }

        public void DispatchChangeEvent()
        {
            changed = true;

            if (changeEvent != null)
                changeEvent();
        }

        private int n = 2;
        private int[] nV;

        #region De Boor Algorithm
        /// <summary>
        /// Level r mixes level r-1 at i and i+1, so level 2 draws on ControlDatas[i..i+2]. With i =
        /// 0 and u = 0.5, the top weight is (0.5 - nV[2]) / (nV[3] - nV[2]) = 0.5.
        /// </summary>
        private SmoothMeshPath.ControlPointData CustomDeBoor(int r, int i, float u)
        {

            if (r == 0)
                return ControlDatas[i];
            else
            {
                float l = ((u - nV[i + r]) / (nV[i + n + 1] - nV[i + r]));
                return CustomDeBoor(r - 1, i, u) * (1 - l) + CustomDeBoor(r - 1, i + 1, u) * (l);
            }
        }

        /// <summary>
        /// For four control points this writes [0,0,0,1,2,2,2]: n + 1 zeros, a count up to L - n,
        /// and that value repeated. The parameter then runs from 0 to below nV[n + L] = 2.
        /// </summary>
        private void CreateNodeVector()
        {
            int x = 0;
            for (int i = 0; i < n + ControlDatas.Length + 1; i++)
            {
                if (i > n)
                {
                    if (i <= ControlDatas.Length)
                        nV[i] = ++x;
                    else nV[i] = x;
                }
                else
                    nV[i] = x;
            }
        }

        #endregion

        public void CalculatePath()
        {
            Datas = new ControlPointData[0];
            if (ControlDatas.Length <= 0) return;
            List<SmoothMeshPath.ControlPointData> newData = new List<SmoothMeshPath.ControlPointData>();

            if (!smooth || ControlDatas.Length <= n)
            {
                Datas = new List<ControlPointData>(ControlDatas).ToArray();
                return;
            }

            nV = new int[ControlDatas.Length + 5];
            CreateNodeVector();

            ControlPointData de_boor = new ControlPointData();
            int j = 0;
            // The inner loop keeps the result of the last i not above f, so each sample lies on
            // segment floor(f).
            for (float f = 0; f < nV[n + ControlDatas.Length]; f += 0.1f)
            {
                for (int i = 0; i < ControlDatas.Length; i++)
                {
                    if (f >= i)
                    {
                        de_boor = CustomDeBoor(n, i, f);
                    }
                }
                // Each sample sets its predecessor's direction to point at itself, so the last
                // sample keeps a zero direction unless the block below runs.
                if (j > 0)
                {
                    ControlPointData d = newData[j - 1];
                    d.direction = de_boor.position - newData[j - 1].position;
                    newData[j - 1] = d;
                }
                newData.Add(de_boor);

                j++;
            }
            // With fewer than five control points, the last sample gets a direction from its
            // predecessor, and the final control point is appended with that direction, so the
            // list ends on it.
            if (ControlDatas.Length < 5)
            {
                ControlPointData d = newData[j - 1];
                d.direction = de_boor.position - newData[j - 2].position;
                newData[j - 1] = d;

                d = ControlDatas[ControlDatas.Length - 1];
                d.direction = newData[j - 1].direction;
                newData.Add(d);
            }

            Datas = newData.ToArray();
        }
    }
}
