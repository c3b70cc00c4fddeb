/*
 * Builds smooth paths through four control points that step from (0,0,0) to (20,10,0), in three
 * ways: the static SmoothPath.CalculatePath, a SmoothPath component and a SmoothMeshPath
 * component. Each path is expected to begin and end on the end control points and to stay inside
 * the box the controls span. The SmoothPath component's points must equal the static list one by
 * one.
 */
using System.Collections.Generic;
using Alnolix.Unity.Core;
using UnityEngine;
using Xunit;

namespace Tests.FreakTruck.Engine
{
    public class SmoothPathTests : EngineTest
    {
        static readonly Vector3[] controls =
        {
            new Vector3(0f, 0f, 0f), new Vector3(10f, 0f, 0f), new Vector3(10f, 10f, 0f), new Vector3(20f, 10f, 0f)
        };

        /// <summary>
        /// The 1e-4 slack lets points on the box's edges pass despite float error; z must be
        /// exactly 0 because every control has z 0.
        /// </summary>
        static void InsideControls(Vector3 p)
        {
            Assert.InRange(p.x, -1e-4f, 20f + 1e-4f);
            Assert.InRange(p.y, -1e-4f, 10f + 1e-4f);
            Assert.Equal(0f, p.z);
        }

        [Fact]
        public void SmoothPathsGivePointsFromTheFirstToTheLastControlPointWithinThem()
        {
            List<Vector3> path = SmoothPath.CalculatePath(controls);
            // For these four controls, 21 points are expected.
            Assert.Equal(21, path.Count);
            Assert.Equal(controls[0], path[0]);
            Assert.Equal(controls[3], path[path.Count - 1]);
            path.ForEach(InsideControls);

            SmoothPath smoothPath = SmoothPath.CreateSmoothPath(new GameObject("path"), false);
            smoothPath.ControlDatas = System.Array.ConvertAll(controls, p => new ControlPointData(p, 1f));
            smoothPath.CalculatePath();
            // The path's object is expected to be left inactive after CalculatePath.
            Assert.False(smoothPath.gameObject.activeSelf);
            Assert.Equal(path.Count, smoothPath.Datas.Length);
            for (int i = 0; i < path.Count; i++)
                Assert.Equal(path[i], smoothPath.Datas[i].position);
            // InverseDatas is expected to begin at the last point of Datas.
            Assert.Equal(smoothPath.Datas[path.Count - 1].position, smoothPath.InverseDatas[0].position);

            SmoothMeshPath meshPath = new GameObject("mesh").AddComponent<SmoothMeshPath>();
            meshPath.ControlDatas = System.Array.ConvertAll(controls, p => new SmoothMeshPath.ControlPointData(p, Color.white, 1f, 1f));
            meshPath.CalculatePath();
            SmoothMeshPath.ControlPointData[] datas = meshPath.Datas;
            Assert.Equal(controls[0], datas[0].position);
            Assert.Equal(controls[3], datas[datas.Length - 1].position);
            // Each direction is expected to be the raw step to the next point, not normalized. The
            // loop stops two entries short, so the last two directions go unchecked.
            for (int i = 0; i < datas.Length - 2; i++)
                Assert.Equal(datas[i + 1].position - datas[i].position, datas[i].direction);
            System.Array.ForEach(datas, d => InsideControls(d.position));
        }
    }
}
