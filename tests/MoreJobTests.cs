/*
 * Covers save and continue, statistics, settings kept across a restart, score reporting, sharing,
 * store links, labels and audio, each driven through typed commands on a fresh scene. Groups
 * writes every piece group as the ids of its pieces at their absolute cells, so a layout can be
 * compared before and after a reload. Time reads the game's private play timer through reflection.
 * Solve applies every solution drag in one call.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MoreJobTests : SceneTest
{
	string Groups()
	{
		// A piece's absolute cell is the group origin plus the piece offset; sorting inside and
		// across groups makes the text independent of scene order.
		return string.Join(";", UnityEngine.Object.FindObjectsOfType<ControlPieces>().Select(cp => string.Join(",",
			cp.GetComponentsInChildren<LogicPiece>().Select(lp => lp.id + "@" + (cp.XPos + lp.XPos) + "/" + (cp.YPos + lp.YPos)).OrderBy(s => s))).OrderBy(s => s));
	}

	float Time() { return Field<float>(stage.Game, "m_gameplayTime"); }

	void Solve() { Do(SolutionDrags().ToArray()); }

	[Fact]
	public void ContinueRestoresSavedGame()
	{
		StartLevel("FixedMode", "Easy");
		var drags = SolutionDrags();
		// Applies all drags but the last, so some rows have joined into multi-piece groups.
		Do(drags.Take(drags.Count - 1).ToArray());
		Do("click Hint", "wait 5");
		string groups = Groups(), board = Do("board");
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<ControlPieces>(), cp => cp.GetComponentsInChildren<LogicPiece>().Length > 1);
		int hints = UnityEngine.Object.FindObjectsOfType<HintObject>().Length;
		Assert.True(hints > 0);
		Do("click Pause");
		// The timer is read while the game is paused.
		float time = Time();
		// Menu, then Easy and Confirm, continues the saved game.
		Do("click Menu", "click Easy", "click Confirm", "click Skip", "wait 2");
		Assert.Equal("GamePlay", State);
		Assert.Equal(groups, Groups());
		Assert.Equal(board, Do("board"));
		// The timer resumes from the paused value, within six seconds once the skip and wait are
		// added.
		Assert.InRange(Time(), time, time + 6);
		Assert.Equal(hints, UnityEngine.Object.FindObjectsOfType<HintObject>().Length);
		// The hint outlines and the used hint button come back too.
		Assert.False(stage.Game.hintButton.interactable);
		// Cancel at the continue prompt starts a new game instead and drops the save.
		Do("click Pause", "click Menu", "click Easy", "click Cancel");
		Assert.False(Field<DataManager>(stage.Game, "m_dataManager").IsLevelPlaying("0##0"));
		Do("click Skip", "wait 2");
		Assert.NotEqual(groups, Groups());
		// A fresh layout and a timer near zero.
		Assert.InRange(Time(), 0, 4);
	}

	[Fact]
	public void StatsShowRecordPerModeAndRow()
	{
		StartLevel("FixedMode", "Easy");
		Solve();
		string time = stage.Game.resultMenu.TextTime.text;
		Do("click Home", "click LevelBack", "click Stats");
		// Sorted by Difficulty, so row 0 is the level just solved.
		var rows = UnityEngine.Object.FindObjectsOfType<StatsItem>().OrderBy(r => r.Difficulty).ToArray();
		Assert.Equal(5, rows.Length);
		// Only that row holds the result's time and one finish.
		Assert.Equal(new[] { time, "1" }, new[] { rows[0].BestTime.text, rows[0].FinishCount.text });
		Assert.All(rows.Skip(1), r => Assert.Equal(new[] { "--:--:--", "0" }, new[] { r.BestTime.text, r.FinishCount.text }));
		StatsMenu menu = stage.Game.statsMenu;
		// The tab being shown has its button disabled; switching to unit mode swaps the buttons
		// and shows only placeholders.
		Assert.False(menu.fixedMode.interactable);
		Do("click StatsUnit");
		Assert.All(rows, r => Assert.Equal(new[] { "--:--:--", "0" }, new[] { r.BestTime.text, r.FinishCount.text }));
		Assert.Equal(new[] { true, false }, new[] { menu.fixedMode.interactable, menu.unitMode.interactable });
	}

	[Fact]
	public void SettingsAreSavedAndKeptAfterRestart()
	{
		// Turns music, sound and the timer off and switches to Japanese.
		Do("click Cancel", "click Settings", "click Music", "click Sound", "click Time", "click Language", "click Japanese");
		string[] shown = { "<Music> off", "<Sound> off", "<Time> off", "[FixedMode] 固定モード" };
		string ui = Do("ui");
		Assert.All(shown, s => Assert.Contains(s, ui));
		Assert.False(stage.Game.inGameTimer.activeSelf);
		Do("click SettingBack");
		Assert.Equal("Title", State);
		// A second stage in the same data folder must read the same settings back.
		Stage again = Stage.Build();
		again.Boot();
		again.Click("Settings");
		again.Run(1);
		ui = again.Ui();
		Assert.All(shown, s => Assert.Contains(s, ui));
		Assert.False(again.Game.inGameTimer.activeSelf);
		Assert.False(again.Music.GetComponent<AudioSource>().isPlaying);
	}

	[Fact]
	public void SolveReportsScoresUnlessHinted()
	{
		StartLevel("FixedMode", "Easy");
		// A solve after using a hint reports nothing.
		Do("click Hint", "wait 2");
		Solve();
		Assert.Empty(Social.ReportedScores);
		Do("click Next", "click Skip", "wait 2");
		Solve();
		Assert.Equal("Result", State);
		// The reported time is play time in whole milliseconds, truncated.
		long ms = (long)(Time() * 1000);
		Assert.Equal(ms, Social.ReportedScores["time##0##0"]);
		Assert.Equal(1, Social.ReportedScores["wins##0##0"]);
		Assert.Equal(100.0, Social.ReportedProgress["0##0"]);
		// A finished level is no longer shown as saved.
		Assert.DoesNotContain("EasySaved", Do("click Home", "ui", "click LevelBack"));
		// The leaderboard and achievement screens are printed to standard output.
		Assert.Contains("leaderboards: time##0##0 " + ms + ", wins##0##0 1", Printed(() => Do("click Leaderboard")));
		Assert.Contains("achievements: 0##0 100%", Printed(() => Do("click Achievements")));
	}

	[Fact]
	public void ShareWritesPngAndMails()
	{
		StartLevel("FixedMode", "Easy");
		Solve();
		string file = Path.Combine(Application.temporaryCachePath, "screencapture.png");
		// Deleted first, so the read below proves Share wrote the file.
		File.Delete(file);
		string mail = Printed(() => Do("click Share"));
		byte[] png = File.ReadAllBytes(file);
		// The eight-byte PNG signature.
		Assert.Equal(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, png.Take(8));
		// Bytes 16 to 23 are the header's big-endian width and height, 0x200 each.
		Assert.Equal(new byte[] { 0, 0, 2, 0, 0, 0, 2, 0 }, png.Skip(16).Take(8)); // IHDR 512x512
		Assert.Contains("mail: ", mail);
		Assert.Contains(LocalizeManager.Instance.GetLocalizedText("SHARE_TITLE"), mail);
		Assert.Contains(file, mail);
	}

	[Fact]
	public void StoreLinksAndRatingBox()
	{
		Do("click Cancel");
		// MoreGames opens a store search link.
		Assert.Contains("open market://search?", Printed(() => Do("click MoreGames")));
		Do("click FixedMode", "click OK", "click OK", "click Easy", "click Skip", "wait 2");
		for (int finish = 1; finish <= 4; finish++) {
			Solve();
			Assert.Equal("Result", State);
			// Only the third finish shows the rating box, whose Yes opens the store details page;
			// on the other finishes, clicking Yes prints no such link.
			Assert.Equal(finish == 3, Printed(() => Do("click Yes")).Contains("open market://details?id="));
			Do("click Next", "click Skip", "wait 2");
		}
	}

	[Fact]
	public void LabelsShowBuildCreditsAndTimer()
	{
		string res = Path.Combine(AppContext.BaseDirectory, "Resources");
		Do("click Cancel", "click Settings", "click Credits");
		string ui = Do("ui");
		// The labels show the shipped buildnum.txt and credits.txt texts verbatim.
		Assert.Contains("BuildNumber: Build: " + File.ReadAllText(Path.Combine(res, "buildnum.txt")), ui);
		Assert.Contains("CreditsText: " + File.ReadAllText(Path.Combine(res, "credits.txt")), ui);
		// Sixty-five seconds after the skip, the timer reads 01:0 followed by a digit.
		Do("click CreditsBack", "click SettingBack", "click FixedMode", "click OK", "click OK", "click Easy", "click Skip", "wait 2", "wait 65");
		Assert.Contains("Timer: 01:0", Do("ui"));
	}

	[Fact]
	public void MusicPerScreenAndSoundSwitch()
	{
		AudioSource music = stage.Music.GetComponent<AudioSource>();
		AudioSource[] sounds = stage.Sound.GetComponentsInChildren<AudioSource>();
		AudioSource press = sounds.First(a => a.name == "ButtonPressed");
		// Stops every sound, clicks, then reports whether the button sound is playing.
		Func<string, bool> pressed = click => {
			foreach (AudioSource a in sounds)
				a.Stop();
			Do(click);
			return press.isPlaying;
		};
		Do("wait 1");
		Assert.Equal("MainBGM", music.clip.name);
		StartLevel("FixedMode", "Easy");
		Assert.Equal("FixedMode", music.clip.name);
		Solve();
		Do("wait 1");
		Assert.Equal("Result", music.clip.name);
		// With sound off a button click plays nothing; with sound on again it plays.
		Do("click Home", "click LevelBack", "click Settings", "click Sound", "click SettingBack");
		Assert.False(pressed("click Stats"));
		Do("click StatsBack", "click Settings", "click Sound", "click SettingBack");
		Assert.True(pressed("click Stats"));
		Assert.True(music.isPlaying);
		// Turning music off stops the playing track.
		Do("click StatsBack", "click Settings", "click Music");
		Assert.False(music.isPlaying);
		Stage.Build(); // a fresh start: a sound asked for before SoundManager's Start is skipped
		// The call must simply not throw.
		SoundManager.Instance.PlayOneShot("ButtonPressed");
	}
}
