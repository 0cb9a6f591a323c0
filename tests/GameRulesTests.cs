/*
 * Plays the puzzle's rules through the scene: placing and joining pieces, conflict marks, moving
 * onto taken cells, panning, dialogs, menus, the toggle button, and the result and stats screens.
 * Most tests start a level with StartLevel, send "drag fromX fromY toX toY" commands through Do,
 * and then read the board text back through the helpers below. In that text the third character of
 * each cell is a mark that the assertions look for. Root maps a cell to the root transform of its
 * piece group, so two cells in one joined group share a root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriVo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameRulesTests : SceneTest
{
	// The board text as "column,row" -> the cell's three characters.
	Dictionary<string, string> Cells() => Cells(Do("board")).ToDictionary(c => c.Key.Item1 + "," + c.Key.Item2, c => c.Value);

	/// <summary>
	/// Returns the keys of every cell whose third character is the given mark, sorted as strings
	/// and joined by spaces, so "15,6" comes before "16,5"; an empty string means no cell carries
	/// the mark.
	/// </summary>
	string Marked(char mark) => string.Join(" ", Cells().Where(c => c.Value[2] == mark).Select(c => c.Key).OrderBy(k => k));

	/// <summary>
	/// Concatenates the three-character cells of columns 15 through 20 of row y, eighteen
	/// characters in all; a missing cell throws from the indexer.
	/// </summary>
	string Row(int y) => string.Concat(Enumerable.Range(15, 6).Select(x => Cells()[x + "," + y]));

	/// <summary>
	/// First throws when no ArithmeticUnit sits at (x, y); every unit of a joined group shares the
	/// same root.
	/// </summary>
	static Transform Root(int x, int y) => UnityEngine.Object.FindObjectsOfType<ArithmeticUnit>().First(u => u.m_boardPosX == x && u.m_boardPosY == y).transform.root;

	[Fact]
	public void ValidateAnswer_LineOutOfOrderDoesNotJoin()
	{
		StartLevel("UnitMode", "Easy");
		// Row 2 reads answer columns 0 1 2 5 3 4: piece 0 (column 5) left of piece 2 (3-4), then piece 5 dropped where it belongs.
		Do("drag 20 12 19 6", "drag 13 19 18 6", "drag 17 11 15 6");
		// Only the digits are compared, so the marks after them don't matter.
		Assert.Equal("641253", string.Concat(Row(6).Where(char.IsDigit)));
		// No '*' anywhere, so the out-of-order row was not joined.
		Assert.Equal("", Marked('*'));
		// Separate roots show the two pieces stayed apart.
		Assert.NotEqual(Root(15, 6), Root(18, 6));
	}

	[Fact]
	public void ValidateAnswer_JoinsALineOnceAndEndsOnTheLast()
	{
		StartLevel("UnitMode", "Easy");
		List<string> drags = SolutionDrags();
		// Applies every drag but the last, so the game must still be in GamePlay.
		Do(drags.Take(drags.Count - 1).ToArray());
		Assert.Equal("GamePlay", State);
		// Row 4 holds the answer, and every one of its cells carries '*'.
		Assert.Equal(" 2* 1* 4* 6* 5* 3*", Row(4));
		AudioSource correct = stage.Sound.GetComponentsInChildren<AudioSource>().First(a => a.name == "CorrectAnswer");
		// Stopped so that a replay of the correct-answer sound would show below.
		correct.Stop();
		Transform group = Root(15, 4);
		// The solved group picked up and dropped in place, then its row checked again.
		Do("drag 15 4 15 4");
		// Checks the already solved row again, as a drop would.
		stage.Game.ValidateAnswer(15, 4, ArithmeticUnit.MatchType.Horizontal);
		// The sound did not start again and the group kept its root, so a solved line is joined
		// only once.
		Assert.False(correct.isPlaying);
		Assert.Same(group, Root(15, 4));
		// The final drag completes the grid and moves the state machine to Result.
		Do(drags.Last());
		Assert.Equal("Result", State);
	}

	[Fact]
	public void CheckAlternateSolution_OtherValidGridEndsTheGame()
	{
		StartLevel("UnitMode", "Easy");
		// Each piece two rows up, the top band to the bottom: a valid grid where no column is in answer order.
		List<string> drags = SolutionDrags().Select(d => d.Split(' ')).Select(w => $"drag {w[1]} {w[2]} {w[3]} {int.Parse(w[4]) % 6 + 4}").ToList();
		Do(drags.Take(drags.Count - 1).ToArray());
		Assert.Equal("GamePlay", State);
		Do(drags.Last());
		Assert.Equal("Result", State);
		// No column is flagged as matching the answer, so the Result state came from the alternate
		// check.
		Assert.DoesNotContain(true, Field<bool[]>(stage.Game, "m_solutions_column"));
	}

	[Fact]
	public void CheckConflict_MarksBothCellsOfARowColumnOrRegionDuplicate()
	{
		StartLevel("FixedMode", "Easy");
		// Three drags that leave duplicates in a row, a column and a region at once.
		Do("drag 19 20 15 4", "drag 17 11 16 6", "drag 16 21 18 7");
		// Row 6: 15,6 and 19,6; column 16: 16,5 and 16,7; region: 16,6 and 17,7.
		Assert.Equal("15,6 16,5 16,6 16,7 17,7 19,6", Marked('!'));
	}

	[Fact]
	public void CheckConflict_UnitModeMarksClashWithGivenNumber()
	{
		StartLevel("UnitMode", "Easy");
		// Piece 2 covers the given 5 (19,4) and 4 (20,7) with the same digits; its 2 at (19,7) meets
		// the given 2 of column 19, its 1 at (20,6) the given 1 of row 6.
		Do("drag 20 12 19 4");
		Assert.Equal("19,7 20,6", Marked('!'));
	}

	[Fact]
	public void SetPosition_TakenCellGoesToNearestFreeCellElseBack()
	{
		StartLevel("FixedMode", "Easy");
		// Onto the locked piece: every origin one step away collides, (17,4) two steps left is free.
		Do("drag 15 11 19 4");
		// The piece is three cells tall and lands with its top cell at (17, 4).
		Assert.Equal(" 1  2  4 ", Cells()["17,4"] + Cells()["17,5"] + Cells()["17,6"]);
		ControlPieces cp = Root(17, 4).GetComponent<ControlPieces>();
		// BeforeDrag is called first, as a drag would, before SetPosition is called directly.
		cp.BeforeDrag();
		ArithmeticUnit unit = cp.GetComponentInChildren<ArithmeticUnit>();
		// Fills every board cell with this piece's own unit, so no free cell is left anywhere.
		for (int x = 0; x < GlobalConfig.BoardSize; x++)
			for (int y = 0; y < GlobalConfig.BoardSize; y++)
				stage.Game.SetUnit(x, y, unit);
		// With nowhere free, the piece goes back to the origin it had, (17, 4).
		cp.SetPosition(20, 20);
		Assert.Equal((17, 4), (cp.XPos, cp.YPos));
	}

	[Fact]
	public void LockedPiece_DragPansInstead()
	{
		StartLevel("FixedMode", "Easy");
		string[] before = Do("board").Split('\n');
		Do("drag 18 4 15 8");
		string[] after = Do("board").Split('\n');
		// Only the line starting with "view" may differ: no cell changed, but the camera moved.
		Assert.Equal(before.Where(l => !l.StartsWith("view")), after.Where(l => !l.StartsWith("view")));
		Assert.NotEqual(before.Single(l => l.StartsWith("view")), after.Single(l => l.StartsWith("view")));
	}

	[Fact]
	public void Dialogs_BlockTouchesUntilAButtonClosesThem()
	{
		StartLevel("FixedMode", "Easy");
		// Each dialog is paired with the buttons it shows; the box is shown again for every button
		// because a click closes it.
		var boxes = new (Action show, string[] buttons)[] {
			(() => MessageBox.ShowMessageBox("m"), new[] { "OK" }),
			(() => RatingBox.ShowRatingBox("m", "y", null, "n", null, "l", null), new[] { "Yes", "No", "Later" }),
			(() => DialogBox.ShowDialogBox("m", "a", "b", null, null, () => { }), new[] { "Confirm", "Cancel", "Close" }) };
		foreach (var (show, buttons) in boxes)
			foreach (string button in buttons) {
				show();
				Assert.True(DialogBox.IsDialogBoxShown() || MessageBox.IsMessageBoxShown());
				// With the first button only, a drag is tried while the box is open, and the piece
				// must stay at (15, 11).
				if (button == buttons[0]) {
					Do("drag 15 11 15 4");
					Assert.Equal(" 1 ", Cells()["15,11"]);
				}
				// Click is expected to return an empty string, and the box must be gone
				// afterwards.
				Assert.Equal("", stage.Click(button));
				Assert.False(DialogBox.IsDialogBoxShown() || MessageBox.IsMessageBoxShown());
			}
		// With every box closed, the same drag now moves the piece.
		Do("drag 15 11 15 4");
		Assert.Equal(" 1 ", Cells()["15,4"]);
	}

	[Fact]
	public void PopupMenu_HidesCameraGroupWhileAnyIsOpen()
	{
		GameObject group = stage.Cameras.CameraGroup;
		// Cancel answers the opening tutorial question; the settings menu then hides the camera
		// group.
		Do("click Cancel", "click Settings");
		Assert.False(group.activeSelf);
		Do("click Credits");
		Assert.False(group.activeSelf);
		// Closing both nested menus brings the group back, and opening one again hides it again.
		Do("click CreditsBack", "click SettingBack");
		Assert.True(group.activeSelf);
		Do("click Settings");
		Assert.False(group.activeSelf);
	}

	[Fact]
	public void ToggleButton_IsOnStoredBeforeStartSwapsSilentlyAfter()
	{
		ToggleButton t = new GameObject("T").AddComponent<ToggleButton>();
		t.ButtonOn = new GameObject("On").AddComponent<Button>();
		t.ButtonOff = new GameObject("Off").AddComponent<Button>();
		t.onClick = new ToggleButton.ToggleEvent();
		int fired = 0;
		t.onClick.AddListener((b, on) => fired++);
		// Set before Start runs, the value is kept but the buttons are not switched yet.
		t.IsOn = false;
		Assert.True(t.ButtonOn.gameObject.activeSelf);
		// Running frames lets Start apply the stored off state.
		stage.Run(0.1f);
		Assert.Equal((false, true), (t.ButtonOn.gameObject.activeSelf, t.ButtonOff.gameObject.activeSelf));
		// After Start, setting IsOn swaps the buttons without firing onClick.
		t.IsOn = true;
		Assert.Equal((true, false, 0), (t.ButtonOn.gameObject.activeSelf, t.ButtonOff.gameObject.activeSelf, fired));
		// A click on the On button turns the toggle off and fires onClick once.
		t.ButtonOn.onClick.Invoke();
		Assert.Equal((false, 1), (t.IsOn, fired));
	}

	[Fact]
	public void ResultMenu_MalformedDifficultyKeepsLabelsShowsTime()
	{
		ResultMenu menu = stage.Game.resultMenu;
		// A valid "1##2" first shows mode label 1 and difficulty label 2; each malformed value
		// after it must leave those labels as they are.
		menu.UpdateData("1##2", false, null, 0, false);
		foreach (string difficulty in new[] { "x##y", "1", "" }) {
			// Cleared so that each pass proves the time is written again.
			menu.TextTime.text = "";
			menu.UpdateData(difficulty, false, null, 3725.9f, false);
			// 3725.9 seconds lose the fraction: 3725 = 3600 + 120 + 5, shown as 01:02:05.
			Assert.Equal("01:02:05", menu.TextTime.text);
			Assert.Equal(new[] { false, true }, menu.TextModes.Select(m => m.activeSelf));
			Assert.Equal(new[] { false, false, true, false, false }, menu.TextDifficulty.Select(m => m.activeSelf));
		}
	}

	[Fact]
	public void StatsItem_WithoutRecordShowsPlaceholders()
	{
		string[] ui = Do("click Cancel", "click Stats", "ui").Split('\n');
		// With no finished level, every time line shows --:--:-- and every finish count shows 0:
		// twenty time lines and ten count lines.
		Assert.Equal(20, ui.Count(l => l.EndsWith("Time: --:--:--") || l.EndsWith("TimeWithHint: --:--:--")));
		Assert.Equal(10, ui.Count(l => l.EndsWith("FinishCount: 0") || l.EndsWith("FinishCountWithHint: 0")));
	}
}
