using UnityEngine;

/// <summary>
/// Reports a finished game to the leaderboards of its "mode##difficulty" key: the time in
/// milliseconds and the number of wins.
/// </summary>
public static class Seed18Leaderboard
{
	public static void ReportLeaderboard (string difficulty, float time, int finishCount)
	{
		Social.ReportScore ((long)(time * 1000), "time##" + difficulty, OnReported);
		Social.ReportScore (finishCount, "wins##" + difficulty, OnReported);
	}

	private static void OnReported (bool success)
	{
		Debug.Log ("report leaderboard: " + success);
	}
}
