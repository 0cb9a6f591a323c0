/*
 * Checks PuzzleGenerator output and LocalizeManager without a scene. Generate runs the generator's
 * enumerator to its end in one call and keeps the LevelInfo that its callback hands over. The
 * theory then checks that each level is a solved grid, is tiled exactly by its pieces, hints its
 * corner pieces, locks the set number of pieces but never a full line, and in mode 1 gives as many
 * numbers as its seed hint file. Each localization test starts from a fresh LocalizeManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesTests
{
	/// <summary>
	/// Pick rules for difficulties 0 to 3, paired by index with LockCounts; difficulty 4 and mode 1
	/// get no lock parameter.
	/// </summary>
	static readonly int[][] LockRules = { new[] { 0, 0, 0 }, new[] { 0, 1, 2 }, new[] { 0, 1, 0 }, new[] { 1, 0, 0 } };
	static readonly int[] LockCounts = { 1, 3, 2, 1 };

	static LevelInfo Generate(int mode, int diff, int su, int cu, int hint, PuzzleGenerator.LockPieceParam lockPiece)
	{
		var p = new PuzzleGenerator.PuzzleParam {
			mode = mode, difficulty = diff, sudokuid = su, cutid = cu,
			variantCut = true, variantSudoku = true, debugMode = false, lockPiece = lockPiece };
		// Only mode 1 gets given-number settings.
		if (mode == 1)
			p.initNumber = new PuzzleGenerator.InitNumberParam { initNumberID = hint, variantInitNumber = true };
		LevelInfo info = null;
		var e = PuzzleGenerator.GeneratePuzzleAsync(p, i => info = i);
		// info stays null if the callback never fires, which the caller's NotNull catches.
		while (e.MoveNext()) { }
		return info;
	}

	static void AssertSolved(LevelInfo info)
	{
		// The board is n × n, with cell (x, y) at index x * n + y.
		int bw = info.baseWidth, bh = info.baseHeight, n = bw * bh;
		var all = Enumerable.Range(1, n);
		for (int k = 0; k < n; k++) {
			Assert.Equal(all, Enumerable.Range(0, n).Select(y => info.board[k * n + y]).OrderBy(v => v));
			Assert.Equal(all, Enumerable.Range(0, n).Select(x => info.board[x * n + k]).OrderBy(v => v));
			// Region k starts at column (k % bh) * bw and row (k / bh) * bh; with bw 3 and bh 2,
			// region 3 starts at (3, 2).
			int x0 = k % bh * bw, y0 = k / bh * bh;
			Assert.Equal(all, Enumerable.Range(0, n).Select(c => info.board[(x0 + c % bw) * n + y0 + c / bw]).OrderBy(v => v));
		}
	}

	/// <summary>
	/// Negative entries are empty slots in a piece's box.
	/// </summary>
	static List<int> Cells(LevelInfo.Piece b) => b.units.Where(u => u >= 0).OrderBy(u => u).ToList();

	static void AssertNoLockedLine(LevelInfo info, int n)
	{
		// Collects the cells under locked pieces; no column k or row k may be fully covered by
		// them.
		var covered = new HashSet<int>(info.Blocks.Where(b => b.Locked).SelectMany(Cells));
		for (int k = 0; k < n; k++) {
			Assert.False(Enumerable.Range(0, n).All(y => covered.Contains(k * n + y)), "locked column " + k);
			Assert.False(Enumerable.Range(0, n).All(x => covered.Contains(x * n + k)), "locked row " + k);
		}
	}

	public static IEnumerable<object[]> Cases()
	{
		// Ten cases: two modes times five difficulties.
		for (int mode = 0; mode < 2; mode++)
			for (int diff = 0; diff < 5; diff++)
				yield return new object[] { mode, diff };
	}

	[Theory]
	[MemberData(nameof(Cases))]
	public void GeneratedLevel_IsSolvedTiledAndLockedByTheRules(int mode, int diff)
	{
		// Per case, 2 sudoku ids × 2 cuts × (1 + mode) hint ids × 20 seeds levels are generated.
		Engine.Reset();
		for (int su = 1; su <= 2; su++)
		for (int cu = 1; cu <= 2; cu++)
		for (int hint = 1; hint <= 1 + mode; hint++)
		for (int seed = 0; seed < 20; seed++) {
			// Seeded for each level, so a failure can be repeated.
			UnityEngine.Random.InitState(seed);
			var lockPiece = mode == 0 && diff < 4 ? new PuzzleGenerator.LockPieceParam { pieceCount = LockCounts[diff], pickRule = LockRules[diff] } : null;
			LevelInfo info = Generate(mode, diff, su, cu, hint, lockPiece);
			Assert.NotNull(info);
			int n = info.baseWidth * info.baseHeight;
			AssertSolved(info);

			var blocks = info.Blocks;
			// Ids run from 0 to count - 1 once each, every box size matches its units, and all n ×
			// n cells are covered exactly once.
			Assert.Equal(Enumerable.Range(0, blocks.Count), blocks.Select(b => b.ID).OrderBy(i => i));
			Assert.All(blocks, b => Assert.Equal(b.Width * b.Height, b.units.Length));
			Assert.Equal(Enumerable.Range(0, n * n), blocks.SelectMany(Cells).OrderBy(u => u));

			var corners = blocks.Where(b => b.units.Contains(0) || b.units.Contains(n * n - 1)).ToList();
			// The hints are exactly the cells of the pieces at the two corners.
			Assert.Equal(corners.Select(Cells).OrderBy(c => c[0]), info.hints.Select(h => h.OrderBy(u => u).ToList()).OrderBy(c => c[0]));

			var locked = blocks.Where(b => b.Locked).ToList();
			Assert.Equal(mode == 0 && diff < 4 ? LockCounts[diff] : 0, locked.Count);
			// Corner pieces are never locked.
			Assert.DoesNotContain(locked, corners.Contains);
			AssertNoLockedLine(info, n);

			if (mode == 1) {
				string file = Path.Combine(AppContext.BaseDirectory, "Resources", "seedhint", (diff + 1).ToString(), hint + ".txt");
				// Counts the positive numbers in the seed hint file; each must appear as a given
				// unit.
				int given = File.ReadAllText(file).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Count(s => int.Parse(s) > 0);
				Assert.Equal(given, info.initUnits.Count);
			} else
				Assert.Null(info.initUnits);
		}
	}

	// GameManager's lock settings never complete a line with the shipped cuts, so this locks every piece it may.
	[Fact]
	public void LockingEveryPiece_StopsShortOfALine()
	{
		Engine.Reset();
		for (int diff = 0; diff < 5; diff++)
		for (int cu = 1; cu <= 2; cu++)
		for (int seed = 0; seed < 10; seed++) {
			UnityEngine.Random.InitState(seed);
			// Uses pieceCount 99 with 99 zero pick rules.
			LevelInfo info = Generate(0, diff, 1, cu, 0, new PuzzleGenerator.LockPieceParam { pieceCount = 99, pickRule = new int[99] });
			Assert.Contains(info.Blocks, b => b.Locked);
			AssertNoLockedLine(info, info.baseWidth * info.baseHeight);
		}
	}

	static LocalizeManager NewLocalizer()
	{
		// Reset first, so the new component's Awake starts from clean static state.
		Engine.Reset();
		return new GameObject("Loc").AddComponent<LocalizeManager>();
	}

	[Fact]
	public void Awake_LoadsEnglish()
	{
		Assert.Equal("en-us", NewLocalizer().GetCurrentLoc());
	}

	[Theory]
	[InlineData("en-us", "New Game")]
	[InlineData("ja", "ニューゲーム")]
	[InlineData("zh-tw", "新遊戲")]
	[InlineData("zh-gb", "新游戏")]
	public void LoadLocFile_LoadsEachShippedLanguage(string id, string newGame)
	{
		var loc = NewLocalizer();
		// Returns true and switches the language.
		Assert.True(loc.LoadLocFile(id));
		Assert.Equal(id, loc.GetCurrentLoc());
		Assert.Equal(newGame, loc.GetLocalizedText("BUTTON_NEWGAME"));
	}

	[Fact]
	public void LoadLocFile_IgnoresCaseOfId()
	{
		var loc = NewLocalizer();
		// An upper-case id still loads and is reported in lower case.
		Assert.True(loc.LoadLocFile("JA"));
		Assert.Equal("ja", loc.GetCurrentLoc());
		Assert.Equal("ニューゲーム", loc.GetLocalizedText("BUTTON_NEWGAME"));
	}

	[Fact]
	public void GetLocalizedText_UnknownKeyGivesEmpty()
	{
		Assert.Equal("", NewLocalizer().GetLocalizedText("NO_SUCH_KEY"));
	}

	[Fact]
	public void LoadLocFile_MissingFileKeepsCurrentLanguage()
	{
		var loc = NewLocalizer();
		loc.LoadLocFile("ja");
		// An unknown id returns false and leaves Japanese loaded.
		Assert.False(loc.LoadLocFile("xx"));
		Assert.Equal("ja", loc.GetCurrentLoc());
		Assert.Equal("ニューゲーム", loc.GetLocalizedText("BUTTON_NEWGAME"));
	}
}
