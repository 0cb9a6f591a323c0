using System;
using System.IO;
using System.Text;
using GalriVo;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

public class DataTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so this captures the path that was in force when
	/// that test started.
	/// </summary>
	readonly string m_oldPath = Application.persistentDataPath;
	readonly string m_dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

	public void Dispose()
	{
		Application.persistentDataPath = m_oldPath;
		if (Directory.Exists(m_dir))
			Directory.Delete(m_dir, true);
	}

	string NewSaveFolder()
	{
		Engine.Reset();
		new GameObject("Loc").AddComponent<LocalizeManager>();
		Application.persistentDataPath = m_dir;
		return Path.Combine(m_dir, "playerInfo.dat");
	}

	static DataManager Loaded()
	{
		var dm = new DataManager();
		dm.Load();
		return dm;
	}

	DataManager Fresh()
	{
		NewSaveFolder();
		return Loaded();
	}

	static string Encode(string json) { return Convert.ToBase64String(Encoding.ASCII.GetBytes(json)); }

	[Fact]
	public void FinishLevel_KeepsRunningMeanAndBestTime()
	{
		var dm = Fresh();
		bool rec;
		dm.FinishLevel("0##1", 60, false, out rec);
		dm.FinishLevel("0##1", 90, false, out rec);
		// Two finishes of 60 and 90 seconds average to 75.
		Assert.Equal(75f, dm.GetStatisticRecord(0, 1, false).averageTime);
		RecordData r = dm.FinishLevel("0##1", 45, false, out rec);
		// With a third finish of 45 seconds, (60 + 90 + 45) / 3 = 65, and 45 becomes the best
		// time.
		Assert.Equal(65f, r.averageTime);
		Assert.Equal(45f, r.bestTime);
		Assert.Equal(3, r.finishCounter);
	}

	[Fact]
	public void FinishLevel_FlagsRecordOnlyWhenFirstOrFaster()
	{
		var dm = Fresh();
		bool first, slower, equal, faster;
		dm.FinishLevel("1##0", 60, false, out first);
		dm.FinishLevel("1##0", 90, false, out slower);
		dm.FinishLevel("1##0", 60, false, out equal);
		dm.FinishLevel("1##0", 45, false, out faster);
		// A time equal to the best one is not a record; only a strictly faster time is.
		Assert.Equal(new[] { true, false, false, true }, new[] { first, slower, equal, faster });
	}

	[Fact]
	public void FinishLevel_KeepsHintRecordsApart()
	{
		var dm = Fresh();
		bool rec;
		dm.FinishLevel("0##2", 50, true, out rec);
		dm.FinishLevel("0##2", 80, false, out rec);
		// The no-hint finish counts as a first record even though a hint finish of 50 seconds is
		// faster, because the two kinds are stored apart.
		Assert.True(rec);
		Assert.Equal(50f, dm.GetStatisticRecord(0, 2, true).bestTime);
		Assert.Equal(80f, dm.GetStatisticRecord(0, 2, false).bestTime);
	}

	[Fact]
	public void GetStatisticRecord_ReturnsCopy()
	{
		var dm = Fresh();
		bool rec;
		dm.FinishLevel("0##0", 30, false, out rec);
		// Changing the returned record must leave the stored best time of 30 untouched.
		dm.GetStatisticRecord(0, 0, false).bestTime = 1;
		Assert.Equal(30f, dm.GetStatisticRecord(0, 0, false).bestTime);
	}

	[Fact]
	public void SaveAndLoad_RoundTripsProgress()
	{
		var dm = Fresh();
		var go = new GameObject("Cam");
		// The object stays inactive while its components are added, so CameraManager is not woken
		// until GameplayCamera is assigned at SetActive(true).
		go.SetActive(false);
		var cm = go.AddComponent<CameraManager>();
		cm.GameplayCamera = go.AddComponent<Camera>();
		cm.GameplayCamera.orthographicSize = 9;
		go.SetActive(true);
		bool rec;
		dm.FinishLevel("1##2", 70, false, out rec);
		dm.SaveLevel("1##3", new LevelInfo { board = new[] { 4, 2 }, baseWidth = 3 }, 42, true);
		dm.ConfirmModeTutorial(1);
		dm.ConfirmLevelSelectionTutorial();
		dm.SkipTutorial();

		var back = Loaded();
		Assert.Equal(70f, back.GetStatisticRecord(1, 2, false).bestTime);
		Assert.True(back.IsLevelPlaying("1##3"));
		LevelData level = back.LoadLevel("1##3");
		// The camera size of 9 comes from the orthographicSize set above, not from SaveLevel's
		// arguments.
		Assert.Equal(new[] { 42f, 9f }, new[] { level.playTime, level.cameraSize });
		Assert.True(level.useHint);
		Assert.Equal(new[] { 4, 2 }, level.levelInfo.board);
		// Difficulty 3 is the second "##" field of the last saved level key "1##3".
		Assert.Equal(3, back.GetLastPlayedDifficulty());
		Assert.True(back.IsSkipTutorial());
		Assert.True(back.IsModeTutorialDisplayed(1));
		Assert.False(back.IsModeTutorialDisplayed(0));
		Assert.True(back.IsLevelSelectionTutorialDisplayed());
	}

	[Fact]
	public void Save_BeforeLoadKeepsStoredFile()
	{
		string file = NewSaveFolder();
		File.WriteAllText(file, Encode("{\"skipTutorial\":true}"));
		// A DataManager that never loaded must not overwrite the stored file with defaults.
		new DataManager().Save();
		Assert.True(Loaded().IsSkipTutorial());
	}

	[Theory]
	[InlineData("%%% not base64 %%%")]
	[InlineData("e2Jyb2tlbg==")] // "{broken"
	[InlineData("bnVsbA==")] // "null"
	public void Load_CorruptFileGivesDefaults(string content)
	{
		// Each of these contents must load as an empty save rather than throw.
		File.WriteAllText(NewSaveFolder(), content);
		var dm = Loaded();
		Assert.False(dm.IsSkipTutorial());
		Assert.Null(dm.GetStatisticRecord(0, 0, false));
		Assert.False(dm.RemindRating());
	}

	[Theory]
	[InlineData("1##3##hint", 3)]
	[InlineData("", 0)]
	[InlineData("1", 0)]
	[InlineData("1##x", 0)]
	public void GetLastPlayedDifficulty_ReadsSecondField(string key, int expected)
	{
		// The key is stored as lastPlayedLevel; an empty key, a single field or a non-numeric
		// second field each give 0.
		File.WriteAllText(NewSaveFolder(), Encode("{\"lastPlayedLevel\":\"" + key + "\"}"));
		Assert.Equal(expected, Loaded().GetLastPlayedDifficulty());
	}

	static bool[] FinishAndRemind(DataManager dm, int finishes)
	{
		var due = new bool[finishes];
		bool rec;
		for (int i = 0; i < finishes; i++) {
			dm.FinishLevel("0##0", 10, false, out rec);
			due[i] = dm.RemindRating();
		}
		return due;
	}

	[Fact]
	public void RemindRating_DueFromThirdFinish()
	{
		// The reminder is due from the third finish on and stays due until it is answered.
		Assert.Equal(new[] { false, false, true, true }, FinishAndRemind(Fresh(), 4));
	}

	[Fact]
	public void RemindLater_DueAfterFiveMoreFinishes()
	{
		var dm = Fresh();
		FinishAndRemind(dm, 3);
		dm.RemindLater();
		Assert.False(dm.RemindRating());
		// After RemindLater, the fifth further finish (eight in all) is the first that is due
		// again.
		Assert.Equal(new[] { false, false, false, false, true }, FinishAndRemind(dm, 5));
	}

	[Fact]
	public void NeverRemindRatingAgain_StopsForGood()
	{
		var dm = Fresh();
		FinishAndRemind(dm, 3);
		dm.NeverRemindRatingAgain();
		Assert.DoesNotContain(true, FinishAndRemind(dm, 8));
	}

	[Theory]
	[InlineData("en_GB.UTF-8", "en-uk")]
	[InlineData("en_AU.UTF-8", "en-us")]
	[InlineData("zh_Hans", "zh-gb")]
	[InlineData("zh_CN.UTF-8", "zh-gb")]
	[InlineData("zh_TW.UTF-8", "zh-tw")]
	[InlineData("fr_FR.UTF-8", "fr")]
	[InlineData("ja_JP.UTF-8", "ja")]
	[InlineData("ko_KR.UTF-8", "en-us")]
	public void GetLocID_MapsSystemLocale(string lang, string expected)
	{
		// LANG is process-wide, so it is put back in finally even when the assertion fails.
		string old = Environment.GetEnvironmentVariable("LANG");
		try {
			Environment.SetEnvironmentVariable("LANG", lang);
			Assert.Equal(expected, SSSystemLocale.GetLocID());
		} finally {
			Environment.SetEnvironmentVariable("LANG", old);
		}
	}

	static string ToText(float seconds, FsmString format)
	{
		var action = new ConvertSecondToString {
			floatVariable = new FsmFloat { Value = seconds }, stringVariable = new FsmString(), format = format };
		action.OnEnter();
		return action.stringVariable.Value;
	}

	[Fact]
	public void ConvertSecondToString_SplitsHoursMinutesSecondsMillis()
	{
		// 3725.5 s is 1 h (3600) + 2 min (120) + 5 s, plus 500 ms left over, which gives
		// "1:02:05.500".
		Assert.Equal("1:02:05.500", ToText(3725.5f, new FsmString { Value = "{0}:{1:00}:{2:00}.{3:000}" }));
	}

	[Theory]
	[InlineData(true, "{0}:{1:00}")]
	[InlineData(false, "")]
	public void ConvertSecondToString_WithoutFormatGivesRawFloat(bool none, string format)
	{
		// Whether the format is marked none or is empty, the output is the float's default
		// ToString.
		Assert.Equal(3725.5f.ToString(), ToText(3725.5f, new FsmString { IsNone = none, Value = format }));
	}
}
