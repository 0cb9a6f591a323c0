// Stand-ins for the phone and the game service, which are not rebuilt here:
// - Social (UnityEngine): the sign-in service. The local user is signed out until Authenticate,
//   which succeeds; reported scores and progress are kept, and the service's screens are printed.
// - AndroidJavaClass / AndroidJavaObject (UnityEngine): the two Java classes the game names. The
//   locale class answers this machine's locale (LANG, else the current culture); the share
//   activity's context prints the mail it would send.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
	public class LocalUser
	{
		public bool authenticated { get; private set; }
		public void Authenticate(Action<bool> callback)
		{
			authenticated = true;
			if (callback != null)
				callback(true);
		}
	}

	public static class Social
	{
		static LocalUser s_localUser;
		static Dictionary<string, long> s_scores;
		static Dictionary<string, double> s_progress;
		public static LocalUser localUser { get { return s_localUser ?? (s_localUser = new LocalUser()); } }
		/// <summary>The last score reported to each leaderboard.</summary>
		public static Dictionary<string, long> ReportedScores { get { return s_scores ?? (s_scores = new Dictionary<string, long>()); } }
		/// <summary>The last progress reported for each achievement.</summary>
		public static Dictionary<string, double> ReportedProgress { get { return s_progress ?? (s_progress = new Dictionary<string, double>()); } }

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			ReportedScores[board] = score;
			if (callback != null)
				callback(localUser.authenticated);
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			ReportedProgress[achievementID] = progress;
			if (callback != null)
				callback(localUser.authenticated);
		}

		public static void ShowLeaderboardUI()
		{
			Console.WriteLine("leaderboards: " + string.Join(", ", ReportedScores.Select(kv => kv.Key + " " + kv.Value)));
		}

		public static void ShowAchievementsUI()
		{
			Console.WriteLine("achievements: " + string.Join(", ", ReportedProgress.Select(kv => kv.Key + " " + kv.Value + "%")));
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		protected readonly string m_className;
		public AndroidJavaObject(string className) { m_className = className; }
		public void Dispose() { }

		public void Call(string methodName, params object[] args)
		{
			if (methodName == "sendMail")
				Console.WriteLine("mail: " + string.Join(" | ", args.Select(a => a ?? "")));
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (m_className == "com.galrivo.utilities.SystemLocale" && methodName == "_GetSystemLocale") {
				string lang = Environment.GetEnvironmentVariable("LANG");
				object locale = string.IsNullOrEmpty(lang) ? CultureInfo.CurrentCulture.Name : lang.Split('.')[0];
				return (T)locale;
			}
			return default(T);
		}

		public T GetStatic<T>(string fieldName)
		{
			return (T)(object)new AndroidJavaObject(m_className + "." + fieldName);
		}
	}
}
