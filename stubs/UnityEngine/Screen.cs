// Stand-in for Unity's UnityEngine.Screen and ScreenOrientation: the screen's size and orientation
// as stored values (the host or a test sets the size through UnityEngine.StandIn.Player).
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public sealed class Screen
    {
        /// <summary>
        /// The size stays at 1280 by 720 until the host changes it; Unity reports the real screen
        /// or window size.
        /// </summary>
        internal static int s_Width = 1280;
        internal static int s_Height = 720;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        internal static void Reset()
        {
            s_Width = 1280;
            s_Height = 720;
            orientation = ScreenOrientation.LandscapeLeft;
            autorotateToPortrait = false;
            autorotateToPortraitUpsideDown = false;
            autorotateToLandscapeLeft = true;
            autorotateToLandscapeRight = true;
        }
    }
}
