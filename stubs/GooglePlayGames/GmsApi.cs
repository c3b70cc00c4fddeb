// Stand-in for the Java bindings of Google Play services that the Play Games plugin ships
// (Com.Google.Android.Gms.*): only the type names the plugin's own files use. Result, ResultCallback,
// Stats and Stats_LoadPlayerStatsResult are the game's own files, so these types can't derive from
// them.
namespace Com.Google.Android.Gms.Common.Api
{
    public class GoogleApiClient
    {
    }

    public interface PendingResult<R>
    {
    }

    public class Status
    {
    }
}

namespace Com.Google.Android.Gms.Games.Stats
{
    public interface PlayerStats
    {
    }

    public class Stats_LoadPlayerStatsResultObject
    {
    }
}
