/*
 * Declares interfaces for a result that exposes a Status, a callback limited to such result types,
 * and a stats service whose loadPlayerStats returns a PendingResult of a stats-loading result
 * object.
 */
using Com.Google.Android.Gms.Common.Api;

using UnityEngine;

namespace Com.Google.Android.Gms.Common.Api
{
	public interface Result
	{
		Status getStatus();
	}

	public interface ResultCallback<R> where R : Result
	{
		void onResult(R arg_Result_1);
	}
}

namespace Com.Google.Android.Gms.Games.Stats
{
	// base interfaces

	public interface Stats
	{
		PendingResult<Stats_LoadPlayerStatsResultObject> loadPlayerStats(Com.Google.Android.Gms.Common.Api.GoogleApiClient arg_GoogleApiClient_1, bool arg_bool_2);
	}

	 public interface Stats_LoadPlayerStatsResult
			:   Result

	{
		PlayerStats getPlayerStats();
	}

	}
