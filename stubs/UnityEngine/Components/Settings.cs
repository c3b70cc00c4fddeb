// Stand-in for Unity's Gizmos, Handheld, QualitySettings and RenderSettings (UnityEngine): settings
// are stored; nothing is drawn and no movie is played.
namespace UnityEngine
{
    public enum FullScreenMovieControlMode
    {
        CancelOnInput = 2
    }

    public enum FullScreenMovieScalingMode
    {
        AspectFit = 1
    }

    public class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public class Handheld
    {
        /// <summary>Returns at once: there is no screen to play on, so nothing was played.</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            return false;
        }
    }

    public sealed class QualitySettings : Object
    {
        public static float shadowDistance { get; set; }
    }

    public sealed class RenderSettings : Object
    {
        public static Material skybox { get; set; }
    }
}
