using UnityEngine;

/// <summary>
/// Tallies finished games per "mode##difficulty" key in PlayerPrefs and reports that difficulty's
/// achievement.
/// </summary>
public static class GameAchievement
{
	public static void ReportMatches (string difficulty, float time)
	{
		PlayerPrefs.SetInt (difficulty + "##matches", PlayerPrefs.GetInt (difficulty + "##matches") + 1);
		PlayerPrefs.SetFloat (difficulty + "##time", PlayerPrefs.GetFloat (difficulty + "##time") + time);
		Social.ReportProgress (difficulty, 100.0, (bool success) => {
			Debug.Log ("report achievement: " + success);
		});
	}

	public static void Save ()
	{
		PlayerPrefs.Save ();
	}

	public static void ShowAchievementUI ()
	{
		Social.ShowAchievementsUI ();
	}
}
