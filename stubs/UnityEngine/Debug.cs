// Stand-in for Unity's UnityEngine.Debug and StackTraceUtility: log lines go to the console and
// are kept, so the host can print the game's log (UnityEngine.StandIn.Player.Log).
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public class Debug
    {
        /// <summary>The shipped player is a release build.</summary>
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { StandIn.Player.AddLog(LogType.Log, message); }
        public static void Log(object message, Object context) { StandIn.Player.AddLog(LogType.Log, message); }
        public static void LogWarning(object message) { StandIn.Player.AddLog(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { StandIn.Player.AddLog(LogType.Warning, message); }
        public static void LogError(object message) { StandIn.Player.AddLog(LogType.Error, message); }
        public static void LogError(object message, Object context) { StandIn.Player.AddLog(LogType.Error, message); }

        internal static void LogException(Exception exception)
        {
            StandIn.Player.AddLog(LogType.Exception, exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace);
        }
    }

    public class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            return new StackTrace(1, true).ToString();
        }
    }
}
