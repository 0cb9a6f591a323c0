using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The typed commands: standard input turned into clicks, touches and frames, and what the screen
/// would show turned into text.
/// </summary>
public partial class Stage
{
	public const string Help = "commands: click NAME | drag C R C2 R2 | zoom D | wait S | board | ui | quit";

	/// <summary>Runs one command, then a second of frames. False once the game has quit.</summary>
	public bool Command(string line, TextWriter output)
	{
		string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0)
			return true;
		try {
			switch (w[0] + "/" + (w.Length - 1)) {
			case "click/1": output.Write(Click(w[1])); break;
			case "drag/4": Drag(int.Parse(w[1]), int.Parse(w[2]), int.Parse(w[3]), int.Parse(w[4])); break;
			case "zoom/1": Cameras.ZoomCamera(float.Parse(w[1], CultureInfo.InvariantCulture)); break;
			case "wait/1": Run(float.Parse(w[1], CultureInfo.InvariantCulture)); return true;
			case "board/0": output.Write(Board()); return true;
			case "ui/0": output.Write(Ui()); return true;
			case "quit/0":
				Engine.Broadcast("OnApplicationQuit");
				return false;
			default: output.WriteLine(Help); return true;
			}
		} catch (FormatException) {
			output.WriteLine(Help);
			return true;
		}
		Run(1f);
		return true;
	}

	static IEnumerable<GameObject> ActiveObjects()
	{
		return UnityEngine.Object.FindObjectsOfType<Behaviour>().Select(b => b.gameObject).Distinct();
	}

	/// <summary>
	/// The active object of that name, the newest first: its Button, else the first active Button
	/// under it, else its Slider flipped, else OnMouseDown. Returns what went wrong, if anything.
	/// </summary>
	public string Click(string name)
	{
		GameObject go = ActiveObjects().LastOrDefault(o => o.name == name || o.name == name + "(Clone)");
		if (go == null)
			return "no active " + name + "\n";
		Button button = go.GetComponent<Button>() ?? go.GetComponentInChildren<Button>();
		Slider slider = go.GetComponent<Slider>();
		if (button != null) {
			if (!button.interactable)
				return name + " is not interactable\n";
			button.onClick.Invoke();
		} else if (slider != null) {
			slider.value = slider.value > 0.5f ? 0f : 1f;
		} else {
			go.SendMessage("OnMouseDown");
		}
		return "";
	}

	Vector3 CellToScreen(int column, int row)
	{
		Camera cam = Cameras.GameplayCamera;
		Vector3 v = cam.WorldToViewportPoint(Game.GetStockOffset() + new Vector3(column, -row, 0) * GlobalConfig.UnitSize);
		return new Vector3((cam.rect.x + v.x * cam.rect.width) * Screen.width, (cam.rect.y + v.y * cam.rect.height) * Screen.height, 0);
	}

	void Touch(TouchPhase phase, Vector3 at)
	{
		Input.SetTouches(new Touch { phase = phase, position = new Vector2(at.x, at.y) });
		Engine.RunFrame(FrameTime);
	}

	/// <summary>A finger from one board cell to another over several frames, through the gameplay camera.</summary>
	public void Drag(int column, int row, int column2, int row2)
	{
		Vector3 from = CellToScreen(column, row), to = CellToScreen(column2, row2);
		Touch(TouchPhase.Began, from);
		for (int i = 1; i <= 10; i++)
			Touch(TouchPhase.Moved, from + (to - from) * (i / 10f));
		for (int i = 0; i < 5; i++)
			Touch(TouchPhase.Stationary, to);
		Touch(TouchPhase.Ended, to);
		Input.SetTouches();
	}

	/// <summary>
	/// The occupied board cells with column and row numbers: the digit, then # locked, * lit or
	/// ! conflict; on an empty cell, a given number N= or a hint outline o, else + in the grid.
	/// </summary>
	public string Board()
	{
		Dictionary<(int, int), ArithmeticUnit> units = new Dictionary<(int, int), ArithmeticUnit>();
		foreach (ArithmeticUnit u in UnityEngine.Object.FindObjectsOfType<ArithmeticUnit>())
			if (u.m_boardPosX >= 0 && Game.HasUnit(u.m_boardPosX, u.m_boardPosY))
				units[(u.m_boardPosX, u.m_boardPosY)] = u;
		Dictionary<(int, int), string> marks = new Dictionary<(int, int), string>();
		foreach (InitNumObject n in UnityEngine.Object.FindObjectsOfType<InitNumObject>())
			marks[CellOf(n.transform)] = n.numberSpriteFull.sprite.name.Substring(n.numberSpriteFull.sprite.name.Length - 1) + "=";
		foreach (HintObject h in UnityEngine.Object.FindObjectsOfType<HintObject>())
			marks[CellOf(h.transform)] = "o ";
		int length = Game.GetPuzzleLength();
		int gx = GlobalConfig.BoardSize / 2 - length / 2, gy = GlobalConfig.TopPadding;
		List<(int, int)> cells = units.Keys.ToList();
		if (length > 0)
			cells.AddRange(new[] { (gx, gy), (gx + length - 1, gy + length - 1) });
		if (cells.Count == 0)
			return "board empty\n";
		int x0 = cells.Min(c => c.Item1), x1 = cells.Max(c => c.Item1), y0 = cells.Min(c => c.Item2), y1 = cells.Max(c => c.Item2);
		StringBuilder sb = new StringBuilder("    ");
		for (int x = x0; x <= x1; x++)
			sb.Append(x.ToString().PadLeft(3));
		sb.AppendLine();
		for (int y = y0; y <= y1; y++) {
			sb.Append(y.ToString().PadLeft(3)).Append(' ');
			for (int x = x0; x <= x1; x++) {
				ArithmeticUnit u;
				bool grid = x >= gx && x < gx + length && y >= gy && y < gy + length;
				string mark;
				if (!units.TryGetValue((x, y), out u)) {
					sb.Append(marks.TryGetValue((x, y), out mark) ? " " + mark : grid ? "  +" : "  .");
					continue;
				}
				sb.Append(' ').Append(u.Content).Append(u.IsLocked() ? '#' : u.m_symbol.color.Equals(Color.red) ? '!' : u.m_symbol.sprite != null && u.m_symbol.sprite.name.StartsWith("Number-num_on_") ? '*' : ' ');
			}
			sb.AppendLine();
		}
		if (length > 0)
			sb.AppendLine(string.Format("grid: columns {0}-{1}, rows {2}-{3}", gx, gx + length - 1, gy, gy + length - 1));
		(int, int) top = CellOf(Cameras.GameplayCamera.ViewportToWorldPoint(new Vector3(0, 1, 0)));
		(int, int) bottom = CellOf(Cameras.GameplayCamera.ViewportToWorldPoint(new Vector3(1, 0, 0)));
		sb.AppendLine(string.Format("view: columns {0}-{1}, rows {2}-{3}", top.Item1, bottom.Item1, top.Item2, bottom.Item2));
		return sb.ToString();
	}

	(int, int) CellOf(Transform t)
	{
		return CellOf(t.position);
	}

	(int, int) CellOf(Vector3 world)
	{
		Vector3 p = (world - Game.GetStockOffset()) / GlobalConfig.UnitSize;
		return (Mathf.RoundToInt(p.x), Mathf.RoundToInt(-p.y));
	}

	/// <summary>The state, then each active panel with its buttons, toggles and texts.</summary>
	public string Ui()
	{
		StringBuilder sb = new StringBuilder("state " + Fsm.ActiveStateName + "\n");
		foreach (GameObject panel in ActiveObjects().Select(PanelOf).Where(p => p != null).Distinct()) {
			sb.AppendLine("panel " + panel.name);
			foreach (Behaviour b in panel.GetComponentsInChildren<Behaviour>()) {
				Button button = b as Button;
				Slider slider = b as Slider;
				Text text = b as Text;
				Text label = button != null && b.transform.childCount > 0 ? b.transform.GetChild(0).GetComponent<Text>() : null;
				if (button != null)
					sb.AppendLine(string.Format("  [{0}]{1}{2}", b.name, label != null && label.text.Length > 0 ? " " + label.text : "", button.interactable ? "" : " (off)"));
				else if (slider != null)
					sb.AppendLine(string.Format("  <{0}> {1}", b.name, slider.value > 0.5f ? "on" : "off"));
				else if (text != null && text.text.Length > 0 && b.transform.parent.GetComponent<Button>() == null)
					sb.AppendLine(string.Format("  {0}: {1}", b.name, text.text));
			}
		}
		return sb.ToString();
	}

	// A panel is a child of the UI root, or a root that holds a button (a dialog, a tutorial).
	GameObject PanelOf(GameObject go)
	{
		Transform t = go.transform;
		while (t.parent != null && t.parent.gameObject != m_ui)
			t = t.parent;
		if (t.parent != null)
			return t.gameObject;
		return t.gameObject != m_ui && t.GetComponentInChildren<Button>() != null ? t.gameObject : null;
	}
}
