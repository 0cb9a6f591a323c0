using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A fresh start with the scene that play/ builds, the save folder in a new temporary directory and
/// a fixed random seed, driven through the same calls as the typed commands.
/// </summary>
public abstract class SceneTest : IDisposable
{
	protected readonly Stage stage;
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "scene-" + Guid.NewGuid().ToString("N"));

	protected SceneTest()
	{
		Application.persistentDataPath = dataPath;
		stage = Stage.Build();
		UnityEngine.Random.InitState(7);
		stage.Boot();
	}

	public void Dispose()
	{
		Engine.Reset();
		Directory.Delete(dataPath, true);
	}

	/// <summary>Runs typed commands; returns what they printed.</summary>
	protected string Do(params string[] commands)
	{
		StringWriter output = new StringWriter();
		foreach (string c in commands)
			stage.Command(c, output);
		return output.ToString();
	}

	/// <summary>What the game printed to standard output (links, mail, service screens) while acting.</summary>
	protected static string Printed(Action act)
	{
		TextWriter old = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try {
			act();
		} finally {
			Console.SetOut(old);
		}
		return output.ToString();
	}

	protected static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
	}

	// The `board` text as cell (column, row) -> its 3 characters.
	protected static Dictionary<(int, int), string> Cells(string board)
	{
		string[] lines = board.Split('\n');
		int x0 = int.Parse(lines[0].Trim().Split(' ')[0]);
		Dictionary<(int, int), string> cells = new Dictionary<(int, int), string>();
		foreach (string l in lines.Skip(1).Where(l => l.Length > 4 && char.IsDigit(l[2])))
			for (int i = 4; i + 3 <= l.Length; i += 3)
				cells[(x0 + (i - 4) / 3, int.Parse(l.Substring(0, 3)))] = l.Substring(i, 3);
		return cells;
	}

	protected string State { get { return stage.Fsm.ActiveStateName; } }
	protected LevelInfo Level { get { return Field<LevelInfo>(stage.Game, "m_currentLevelInfo"); } }

	/// <summary>From a first start: no tutorial, a mode, its first-time popups, a level, the cutscene skipped.</summary>
	protected void StartLevel(string mode, string level)
	{
		Do("click Cancel", "click " + mode, "click OK", "click OK", "click " + level, "click Skip", "wait 2");
	}

	/// <summary>A drag (from a cell of the piece to where that cell belongs) for each loose piece.</summary>
	protected List<string> SolutionDrags()
	{
		LevelInfo info = Level;
		int length = info.baseWidth * info.baseHeight;
		int gx = GlobalConfig.BoardSize / 2 - length / 2, gy = GlobalConfig.TopPadding;
		List<string> drags = new List<string>();
		foreach (ControlPieces cp in UnityEngine.Object.FindObjectsOfType<ControlPieces>().Where(c => !c.Locked))
			foreach (LogicPiece lp in cp.GetComponentsInChildren<LogicPiece>()) {
				LevelInfo.Piece piece = info.Blocks.First(b => b.ID == lp.id);
				int[] cells = piece.units.Where(u => u >= 0).ToArray();
				int first = Array.FindIndex(piece.units, u => u >= 0);
				int i = first / piece.Height, j = first % piece.Height;
				int x = cp.XPos + lp.XPos + i, y = cp.YPos + lp.YPos + j;
				int tx = gx + cells.Min(u => u / length) + i, ty = gy + cells.Min(u => u % length) + j;
				if (x != tx || y != ty)
					drags.Add(string.Format("drag {0} {1} {2} {3}", x, y, tx, ty));
			}
		return drags;
	}
}
