/*
 * Drives whole player tasks from boot to result: start-up and language, the tutorial, mode and
 * level choice, level loading, joining rows, number and piece hints, pause and save, and solving
 * with its records and rating prompt. Loc reads texts straight from the language file in the build
 * output, so assertions follow whichever language LocalizeManager has loaded. Length and Gx give
 * the grid's side and its leftmost board column for the current level. Together with
 * GlobalConfig.TopPadding, they turn a level's cell indexes into board coordinates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;
using Obj = UnityEngine.Object;

/// <summary>One test per job the player does, through the typed commands.</summary>
public class JobTests : SceneTest
{
	// A text from the language file of the language in use.
	static string Loc(string id)
	{
		// The file name is arithloc_ plus the current language id, read from the Resources folder
		// next to the test binaries.
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", "arithloc_" + LocalizeManager.Instance.GetCurrentLoc() + ".json");
		// The indexer throws if the id is missing from the file.
		return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))[id];
	}

	/// <summary>
	/// Side of the grid: a level 3 wide and 2 high has 6 cells in each row and column.
	/// </summary>
	int Length { get { return Level.baseWidth * Level.baseHeight; } }
	/// <summary>
	/// Left grid column, centred on the board with integer division; the grid spans Gx to Gx +
	/// Length - 1.
	/// </summary>
	int Gx { get { return GlobalConfig.BoardSize / 2 - Length / 2; } }

	[Fact]
	public void StartUp()
	{
		Assert.Contains("Message: " + Loc("MESSAGE_ENTER_TUTORIAL"), Do("ui"));
		Assert.True(ArithmeticUnit.IsPoolReady());
		// LANG is saved here and restored in finally, so later tests start in the default
		// language.
		string lang = Environment.GetEnvironmentVariable("LANG");
		try {
			Environment.SetEnvironmentVariable("LANG", "ja_JP.UTF-8");
			// A second stage booted under a Japanese locale picks "ja", and Loc then reads the
			// Japanese file.
			Stage ja = Stage.Build();
			ja.Boot();
			Assert.Equal("ja", LocalizeManager.Instance.GetCurrentLoc());
			Assert.Contains("Message: " + Loc("MESSAGE_ENTER_TUTORIAL"), ja.Ui());
		} finally {
			Environment.SetEnvironmentVariable("LANG", lang);
		}
	}

	[Fact]
	public void Tutorial_ToItsFinish()
	{
		// Confirm enters the tutorial; the two Next clicks and Interactive reach its hands-on
		// part.
		Do("click Confirm", "click Next", "click Next", "click Interactive");
		Do(Enumerable.Repeat("click TextBox", 7).ToArray());
		// Drags and text-box clicks in the order the tutorial asks for them.
		Do("drag 17 11 18 4", "drag 17 11 19 7", "click TextBox", "click TextBox", "drag 17 11 15 8",
			"drag 18 11 15 4", "drag 20 13 18 7", "drag 18 13 20 7", "drag 15 11 16 6");
		Assert.Contains("Message: " + Loc("MESSAGE_FINISH_TUTORIAL"), Do("ui"));
		Do("click OK", "wait 1");
		Assert.Equal("Title", State);
		// Leaving the tutorial destroys its object.
		Assert.Null(Obj.FindObjectOfType<Tutorial>());
	}

	[Fact]
	public void ModeAndDifficulty()
	{
		// The first pick of FixedMode shows two popups, each closed with OK.
		string first = Do("click Cancel", "click FixedMode", "ui", "click OK", "ui", "click OK");
		Assert.Contains("panel TutorialPacaya", first);
		Assert.Contains("panel LevelTMenu", first);
		// A second pick of the mode goes straight to level selection.
		string again = Do("click LevelBack", "click FixedMode", "ui");
		Assert.StartsWith("state LevelSelect", again);
		Assert.DoesNotContain("panel Tutorial", again);
		Assert.DoesNotContain("panel LevelTMenu", again);
		// Starts Easy, leaves it through the pause menu, then picks Easy again to reach the
		// continue prompt.
		Do("click Easy", "click Skip", "wait 2", "click Pause", "click Menu", "click Easy");
		string ui = Do("ui");
		Assert.StartsWith("state CheckContinue", ui);
		Assert.Contains("[Confirm] " + Loc("BUTTON_CONTINUE"), ui);
		Assert.Contains("[Cancel] " + Loc("BUTTON_NEWGAME"), ui);
	}

	[Fact]
	public void LoadLevel_EachMode()
	{
		StartLevel("FixedMode", "Easy");
		// Fixed mode has cells marked '#'; unit mode has '=' cells and no '#'.
		Assert.Contains(Cells(Do("board")).Values, c => c[2] == '#');
		Do("click Pause", "click Menu", "click LevelBack", "click UnitMode", "click OK", "click Easy", "click Skip", "wait 2");
		Assert.Equal("GamePlay", State);
		var unit = Cells(Do("board")).Values;
		Assert.Contains(unit, c => c[2] == '=');
		Assert.DoesNotContain(unit, c => c[2] == '#');
	}

	[Fact]
	public void Drop_CompletingRowJoinsItsPieces()
	{
		StartLevel("UnitMode", "Easy");
		int n = Length, gx = Gx, gy = GlobalConfig.TopPadding;
		foreach (string drag in SolutionDrags()) {
			var cells = Cells(Do(drag, "board"));
			// The first grid row whose every cell carries '*', or -1 when no row does yet.
			int row = Enumerable.Range(gy, n).FirstOrDefault(y => Enumerable.Range(gx, n).All(x => cells[(x, y)][2] == '*'), -1);
			if (row < 0)
				continue;
			Assert.Equal("GamePlay", State);
			var units = Obj.FindObjectsOfType<ArithmeticUnit>().Where(u => u.m_boardPosY == row && u.m_boardPosX >= gx && u.m_boardPosX < gx + n).ToList();
			Assert.Equal(n, units.Count);
			// More than one block id shows the row was built from several pieces; a single
			// ControlPieces root shows they were joined.
			Assert.True(units.Select(u => u.m_blockId).Distinct().Count() > 1);
			Assert.Single(units.Select(u => u.transform.root.GetComponent<ControlPieces>()).Distinct());
			return;
		}
		// Reached only if no drag completed a row.
		Assert.Fail("no drop completed a row");
	}

	[Fact]
	public void NumberHint_LightsThatDigit()
	{
		StartLevel("FixedMode", "Easy");
		// Counts the plain threes before the hint.
		int threes = Cells(Do("board")).Values.Count(c => c == " 3 ");
		Assert.True(threes > 0);
		var on = Cells(Do("click Number3", "board")).Values;
		Assert.Equal(threes, on.Count(c => c == " 3*"));
		// Every three is lit, and nothing else is.
		Assert.Equal(threes, on.Count(c => c[2] == '*'));
		// A second click turns the lights off.
		Assert.DoesNotContain(Cells(Do("click Number3", "board")).Values, c => c[2] == '*');
	}

	[Fact]
	public void Hint_OutlinesCornerPiecesOnce()
	{
		StartLevel("FixedMode", "Easy");
		int n = Length, gx = Gx, gy = GlobalConfig.TopPadding;
		// Takes the pieces holding cell 0 or the last cell, the grid's two opposite corners. Index
		// u is column u / n and row u % n, so with n = 6, cell 35 is (gx + 5, gy + 5).
		var corners = Level.Blocks.Where(b => b.units.Contains(0) || b.units.Contains(n * n - 1))
			.SelectMany(b => b.units.Where(u => u >= 0)).Select(u => (gx + u / n, gy + u % n)).OrderBy(c => c);
		Do("click Hint", "wait 2");
		Assert.Equal(corners, Cells(Do("board")).Where(c => c.Value == " o ").Select(c => c.Key).OrderBy(c => c));
		// The hint button is off after one use.
		Assert.Contains("[Hint] (off)", Do("ui"));
		int outlines = Obj.FindObjectsOfType<HintObject>().Length;
		stage.Game.UseHint(); // the call behind the button, which is off now
		// Four seconds later, no new outlines have appeared.
		stage.Run(4);
		Assert.Equal(outlines, Obj.FindObjectsOfType<HintObject>().Length);
	}

	[Fact]
	public void Pause_NewGameAndMenu()
	{
		StartLevel("FixedMode", "Easy");
		LevelInfo old = Level;
		// Ten seconds of play show a timer starting with 00:1.
		Assert.Contains("Timer: 00:1", Do("wait 10", "ui"));
		Do("click Pause", "click NewGame", "click Confirm", "click Skip", "wait 2");
		Assert.Equal("GamePlay", State);
		// A new game gives a new level and a timer back under five seconds.
		Assert.NotSame(old, Level);
		Assert.Matches("Timer: 00:0[0-4]", Do("ui"));
		LevelInfo playing = Level;
		// Leaving through Menu saves the running level, which shows as EasySaved.
		Assert.StartsWith("state LevelSelect", Do("click Pause", "click Menu", "ui"));
		Assert.Contains("EasySaved: saved", Do("ui"));
		Assert.Contains("EasySaved: saved", Do("click LevelBack", "click FixedMode", "ui"));
		// After quitting, a new DataManager reads the save from disk, and the stored board must
		// match the one that was playing.
		Do("quit");
		DataManager saved = new DataManager();
		saved.Load();
		Assert.Equal(playing.board, saved.LoadLevel("0##0").levelInfo.board);
	}

	static string Clock(float seconds)
	{
		// Drops the fraction and formats the rest as hh:mm:ss, so 65.7 gives "00:01:05".
		return new TimeSpan(0, 0, (int)seconds).ToString();
	}

	[Fact]
	public void Solve_RecordsResultAndRating()
	{
		StartLevel("FixedMode", "Easy");
		string ui = Do(SolutionDrags().Append("ui").ToArray());
		Assert.Equal("Result", State);
		RecordData first = stage.Game.GetStatisticRecord(0, 0, false);
		// The first win counts once and its time is the best time, shown on both lines, with the
		// crown for a new record.
		Assert.Equal(1, first.finishCounter);
		Assert.Contains("Time: " + Clock(first.bestTime), ui);
		Assert.Contains("BestTime: " + Clock(first.bestTime), ui);
		Assert.Contains("Wins: 1", ui);
		Assert.Contains("Crown: crown", ui);
		// No rating prompt appears after the first win.
		Assert.DoesNotContain("RateMenu", ui);
		// The whole board moves to the result frame, and the camera's move there ends, so a pinch zooms again.
		Assert.Equal(stage.Fsm.FsmVariables.GetFsmVector3("FinalPiecePosition").Value, Obj.FindObjectOfType<ControlPieces>().transform.position);
		Func<string, string> view = command => Do(command, "board").Split('\n').Single(l => l.StartsWith("view"));
		// Once the move has ended, a zoom changes the view line.
		Assert.NotEqual(view("wait 1"), view("zoom 5"));

		Do("click Next", "click Skip", "wait 20"); // slower: no new record
		ui = Do(SolutionDrags().Append("ui").ToArray());
		RecordData second = stage.Game.GetStatisticRecord(0, 0, false);
		// Second win: two finishes, the best time unchanged and no crown.
		Assert.Equal(new[] { 2f, first.bestTime }, new[] { second.finishCounter, second.bestTime });
		Assert.Contains("BestTime: " + Clock(first.bestTime), ui);
		Assert.Contains("Wins: 2", ui);
		Assert.DoesNotContain("Crown", ui);
		Assert.DoesNotContain("RateMenu", ui);

		// The third win shows the rating panel with its three buttons.
		Do("click Next", "click Skip", "wait 2");
		ui = Do(SolutionDrags().Append("ui").ToArray());
		Assert.Contains("Wins: 3", ui);
		Assert.Contains("panel RateMenu", ui);
		Assert.Contains("[Yes] " + Loc("BUTTON_RATING_YES"), ui);
		Assert.Contains("[No] " + Loc("BUTTON_RATING_NO"), ui);
		Assert.Contains("[Later] " + Loc("BUTTON_RATING_LATER"), ui);
	}
}
