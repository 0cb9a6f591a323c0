using UnityEngine;

/// <summary>
/// The menu and cutscene object. It keeps the player's choice of mode and difficulty, turns the
/// menu buttons into events of the game-state machine, and its Animator plays the door cutscene.
/// </summary>
public class Scene : MonoBehaviour
{
	public PlayMakerFSM gameStateFSM;
	public PuzzleDoor puzzleDoor;
	/// <summary>
	/// One mark per difficulty, shown while a game of that difficulty is saved.
	/// </summary>
	public GameObject[] levelPlayingMarks;
	private DataManager m_dataManager;
	private int m_currentMode;
	private int m_currentLevel;
	private bool m_newGame;

	public void SetDataManager (DataManager dataManager)
	{
		m_dataManager = dataManager;
	}

	public int GetCurrentMode ()
	{
		return m_currentMode;
	}

	public int GetCurrentLevel ()
	{
		return m_currentLevel;
	}

	public void SelectMode (int mode)
	{
		m_currentMode = mode;
		m_currentLevel = m_dataManager.GetLastPlayedDifficulty ();
		gameStateFSM.SendEvent ("select mode");
	}

	/// <summary>
	/// Shows the mark of each difficulty of the current mode that has a saved game; called whenever
	/// the level select opens.
	/// </summary>
	public void UpdateLevelPlayingMarks ()
	{
		for (int i = 0; i < levelPlayingMarks.Length; i++) {
			levelPlayingMarks [i].SetActive (m_dataManager.IsLevelPlaying (m_currentMode.ToString () + "##" + i.ToString ()));
		}
	}

	public void SelectLevel (int level)
	{
		m_currentLevel = level;
		gameStateFSM.SendEvent ("select level");
	}

	public void CheckContinue (bool confirmed)
	{
		gameStateFSM.SendEvent (confirmed ? "continue" : "cancel");
	}

	/// <summary>
	/// Asks for a new game straight after the level unloads; the state machine reads IsNewGame.
	/// </summary>
	public void NewGame ()
	{
		m_newGame = true;
	}

	public void ResetNewGame ()
	{
		m_newGame = false;
	}

	public bool IsNewGame ()
	{
		return m_newGame;
	}

	public void SetBoard (int type)
	{
		puzzleDoor.SetBoard (type);
	}
}
