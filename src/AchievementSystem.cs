using System;
using UnityEngine;

/// <summary>
/// Signs the local user in to the game service.
/// </summary>
public class AchievementSystem
{
	private static AchievementSystem _instance = null;
	public static AchievementSystem Instance {
		get {
			if (_instance == null)
				_instance = new AchievementSystem ();
			return _instance;
		}
	}

	public void Authenticate (Action<bool> callback)
	{
		Social.localUser.Authenticate ((bool success) => {
			if (callback != null)
				callback (success);
		});
	}
}
