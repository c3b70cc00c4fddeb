using System.Collections.Generic;
using Alnolix.Unity.Core;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Engine
{
    public class TouchControllerTests : EngineTest
    {
        /// <summary>
        /// Empty TouchData is logged as "leave" so that it reads differently from every phase.
        /// </summary>
        static string Describe(TouchData data) { return data.isEmpty ? "leave" : data.phase.ToString(); }

        [Fact]
        public void MouseAndTouchInputReachTheListenersAsTouchEvents()
        {
            GameObject camera = new GameObject("camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            Transform owner = new GameObject("owner").transform;
            List<string> mouse = new List<string>(), finger = new List<string>();
            List<Vector2> points = new List<Vector2>();
            TouchController.Current.Add2DListener(owner, d => { mouse.Add(Describe(d)); points.Add(d.screenPoint); }, 99);
            TouchController.Current.Add3DListener(owner, d => finger.Add(Describe(d)), 0);
            Player.Frame();

            Player.SetMouse(new Vector3(10f, 20f, 0f), true);
            Player.Run(2);
            Player.SetMouse(new Vector3(10f, 20f, 0f), false);
            Player.Run(2);
            Player.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Began, position = new Vector2(5f, 5f) });
            Player.Frame();
            Player.SetTouches();
            Player.Frame();

            Assert.Equal(new[] { "Began", "Moved", "Ended", "Stationary", "leave", "Stationary", "Stationary" }, mouse);
            Assert.Equal(new Vector2(10f, 20f), points[0]);
            // The 3D listener sees only the finger: Began on the touch frame, then "leave" once
            // touches are cleared.
            Assert.Equal(new[] { "Began", "leave" }, finger);

            Object.Destroy(owner.gameObject);
            Player.Frame();
            // The count stays at 7 after the owner is destroyed, so its listeners are expected to
            // have been dropped.
            Assert.Equal(7, mouse.Count);
        }
    }
}
