/*
 * Places a ScreenAnchor at the top right of an orthographic camera, scaled by proportion against a
 * 4:3 ratio. It checks the position and scale at 1920x1080, then again at 1080x1080.
 */
using Alnolix.Unity.GameGUI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.FreakTruck.Engine
{
    public class ScreenAnchorTests : EngineTest
    {
        [Fact]
        public void ScreenAnchorPlacesItsObjectForTheScreenSizeAndRatio()
        {
            Player.SetScreenSize(1920, 1080);
            Camera camera = new GameObject("camera").AddComponent<Camera>();
            camera.orthographic = true;
            camera.orthographicSize = 5f;
            ScreenAnchor anchor = new GameObject("anchor").AddComponent<ScreenAnchor>();
            anchor.screenCamera = camera;
            anchor.anchorAlign = ScreenAnchor.AnchorAligns.TopRight;
            anchor.anchorScale = ScreenAnchor.AnchorScales.Proportion;
            anchor.ratioType = ScreenRatioTypes.Ratio4x3;

            Player.Run(3);

            // An orthographic size of 5 gives a half-height of 5, and at 16:9 the half-width is 5
            // × 1920 / 1080 ≈ 8.89.
            Assert.Equal(new Vector3(8.89f, 5f, 0f), anchor.transform.position);
            // The scale is the screen ratio over 4:3: (16/9) / (4/3) ≈ 1.3333, and at 1:1 it
            // becomes 1 / (4/3) = 0.75.
            Assert.Equal(1.3333f, anchor.transform.localScale.x, 3);
            // The anchor is expected to have disabled itself, so the later resize is applied by
            // calling UpdateAnchor directly.
            Assert.False(anchor.enabled);

            Player.SetScreenSize(1080, 1080);
            anchor.UpdateAnchor();
            Assert.Equal(new Vector3(5f, 5f, 0f), anchor.transform.position);
            Assert.Equal(0.75f, anchor.transform.localScale.y, 3);
        }
    }
}
