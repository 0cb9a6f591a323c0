/*
 * Runs a sliding-piece number puzzle as a persistent singleton that drives a PlayMaker state
 * machine, whose active state name gates input, timing and most menu handlers. CheckContinue picks
 * the generation settings and looks up saved progress. LoadLevel then either restores the saved
 * level or asks PuzzleGenerator for a new one, and InitLevel builds a LogicPiece inside its own
 * ControlPieces holder for each block. During play, Update feeds the first touch to the drag
 * handlers. m_gameboard, the shared grid of occupied cells, is what ValidateAnswer, CheckConflict,
 * UpdateMark and the completion checks all read. Completed rows and columns are merged into larger
 * holders, and a finished board is recorded, reported and handed to the result menus.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using GalriVo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps one instance alive across scene loads and sends state changes to the PlayMakerFSM on the
/// same GameObject through named events, such as "load complete", "give up" and "back to title".
/// </summary>
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// The world position of this object is the origin that board cells are laid out from.
	/// UpdateBoardOffset moves it, and GetStockOffset reads it to place beams, hints, the click
	/// marker and the final piece, and to turn drop positions back into cells.
	/// </summary>
	public GameObject StockOffsetObject;
	/// <summary>
	/// Extra world-space vertical shift that UpdateBoardOffset subtracts before placing the stock
	/// origin.
	/// </summary>
	public float boardOffset;
	/// <summary>
	/// EnterGame indexes entries 0 to 8 without a length check, so at least nine buttons are
	/// needed. The button at index i toggles the hint for the number i + 1.
	/// </summary>
	public ToggleButton[] numberHelperButtons;
	public Button hintButton;
	public ResultMenu resultMenu;
	/// <summary>
	/// Receives the same result data as resultMenu at the end of a game.
	/// </summary>
	public ResultMenu resultShareMenu;
	public StatsMenu statsMenu;
	public SettingMenu settingMenu;
	/// <summary>
	/// Opened by PauseSetting and closed by SettingBack while gameplay is running.
	/// </summary>
	public PopupMenu settingMenuChild;
	public GameObject pauseMenu;
	public GameObject hintEffectObject;
	public Scene scene;
	public GameObject inGameTimer;
	public Canvas gameplayCanvas;
	public Canvas levelMenuCanvas;
	public Camera shareCamera;
	public RenderTexture shareTexture;
	/// <summary>
	/// sudokuID, cutID and initNumbersID are drawn at random in GeneratePuzzleRoutine unless the
	/// matching force flag is set.
	/// </summary>
	private int sudokuID;
	private int cutID;
	private int initNumbersID;
	private DataManager m_dataManager = new DataManager ();
	private PlayMakerFSM m_gameStateFSM;
	/// <summary>
	/// Grid of BoardSize by BoardSize cells indexed [x, y], with y growing downward, since cells
	/// are drawn at -y. Each cell holds the ArithmeticUnit covering it, or null. The puzzle
	/// occupies a square of m_puzzleLength cells that starts at the xoffset and yoffset computed in
	/// several methods below.
	/// </summary>
	private ArithmeticUnit[, ] m_gameboard;
	private LevelInfo m_currentLevelInfo;
	/// <summary>
	/// Save, statistics and leaderboard key built by FillInLevelData as mode + "##" + level. For
	/// example, mode 1 at level 3 gives "1##3".
	/// </summary>
	private string m_currentDifficulty;
	/// <summary>
	/// Saved progress found by CheckContinue. When it is non-null, LoadLevel restores its levelInfo
	/// and InitLevel regroups the pieces from it instead of generating a fresh puzzle.
	/// </summary>
	private LevelData m_currentLevelData;
	private int selectionDifficulty;
	private bool lockPiece;
	private bool hidePiece;
	/// <summary>
	/// The lock piece count is lockCountIdx + 1. The three pick indices fill pickRule[0..2] in
	/// GeneratePuzzleRoutine.
	/// </summary>
	private int lockCountIdx;
	private int lockPickIdx;
	private int lockPick2Idx;
	private int lockPick3Idx;
	private bool forceSudokuID;
	private bool forceCutID;
	private bool variantSudoku;
	private bool variantCut;
	private bool variantInitNumber;
	private bool initWithNumber;
	private bool forceInitID;
	private readonly string[] lockCountTypes = new string[] {"1", "2", "3"};
	private readonly string[] lockPickTypes = new string[] {"random", "max", "min"};
	private string assignedSudokuID = "1";
	private string assignedCutID = "1";
	/// <summary>
	/// autoLink, autoCheckError and enableNumberHint are reset to true by every FillInLevelData
	/// call.
	/// </summary>
	private bool autoLink = true;
	private bool autoCheckError = true;
	private bool enableNumberHint = true;
	private string assignedInitID = "1";
	/// <summary>
	/// Maps block ID to its LogicPiece. EnterGame, EndGameAnimation, ClickOnBoard and other loops
	/// read m_pieces[i] for i from 0 to Count - 1, so block IDs are expected to run contiguously
	/// from 0.
	/// </summary>
	private Dictionary<int, LogicPiece> m_pieces;
	/// <summary>
	/// Set to true once a row (or, for m_solutions_column, a column) has been completed and joined.
	/// ValidateAnswer skips a flagged line, and the game ends when all 2 × m_puzzleLength flags are
	/// set.
	/// </summary>
	private bool[] m_solutions_row;
	private bool[] m_solutions_column;
	/// <summary>
	/// Beam effects spawned by PlayBeamEffect on a fresh start. WaitEnterGameAnimation destroys
	/// them and clears the list.
	/// </summary>
	private List<GameObject> m_enterGameEffects = new List<GameObject> ();
	/// <summary>
	/// Side length of the puzzle grid, equal to baseWidth × baseHeight. For example, 3 × 2 regions
	/// give a 6 × 6 grid.
	/// </summary>
	private int m_puzzleLength;
	private int m_totalWidth;
	private int m_totalHeight;
	/// <summary>
	/// Index taken from GlobalConfig.PuzzleSize. It selects the padding entries in GlobalConfig and
	/// the NextTriggerName value sent to the FSM.
	/// </summary>
	private int m_puzzleSizeType;
	/// <summary>
	/// World distance from cell 0 to the board centre, (BoardSize - 1) × 0.5 × UnitSize. For
	/// example, BoardSize 9 with UnitSize 1 gives 4.
	/// </summary>
	private float m_boardCenterOffset;
	private float m_boardCenterOffsetY;
	/// <summary>
	/// True while InitLevel rebuilds saved groups. During that time JoinPieces does not create new
	/// holders and ValidateAnswer plays no sound.
	/// </summary>
	private bool deserializing;
	/// <summary>
	/// Set by EndGameAnimation and cleared by EnterGame. Once set, TouchUp stops saving progress
	/// and skips the alternate-solution check.
	/// </summary>
	private bool m_gamefinished;
	private bool m_gameinitialized;
	/// <summary>
	/// The holder that was just dropped. TouchUp sets it only around SetPosition, and JoinPieces
	/// uses it to measure how far each matched cell is from it.
	/// </summary>
	private ControlPieces m_matchObject;
	private GameObject m_hint;
	private GameObject m_initNumbers;
	/// <summary>
	/// One dictionary per column, row or region (m_initNumberOnRows and m_initNumberOnRegions work
	/// the same way). Each maps a given number's text to its index within that line. InitLevel
	/// builds them and CheckConflict reads them. They stay null for levels without given numbers.
	/// </summary>
	private Dictionary<string, int>[] m_initNumberOnRows;
	private Dictionary<string, int>[] m_initNumberOnColumns;
	private Dictionary<string, int>[] m_initNumberOnRegions;
	/// <summary>
	/// True after a saved level has been restored. EnterGame and WaitEnterGameAnimation then skip
	/// the entry beams and animations.
	/// </summary>
	private bool m_isContinue;
	private float m_gameplayTime;
	private bool m_useHint;
	private Tutorial m_tutorial;
	public Animator CameraCurtains;
	private GameObject m_modeTutorial;
	/// <summary>
	/// The empty cell chosen for candidate marking, or null when no cell is chosen.
	/// </summary>
	private MarkHelper m_currentMark;
	public GameObject m_boardClickObject;
	private bool levelinitdone;
	private bool puzzleGenerationComplete;
	/// <summary>
	/// Set after InitLevel and after each join. Update then calls UpdateCorners, which clears it
	/// again.
	/// </summary>
	private bool needUpdateCorners;
	private Vector3 endPiecePosition;
	private ControlPieces finalPiece;
	private ControlPieces m_draggingObject;
	private bool m_bTouchDown;
	/// <summary>
	/// Screen position of the previous touch. TouchMove uses it for frame deltas, and Update passes
	/// it to TouchUp if the touch disappears without an Ended phase.
	/// </summary>
	private Vector3 m_lastPos = Vector3.zero;
	/// <summary>
	/// xVelocity and yVelocity hold SmoothDamp state between frames for the dragged holder.
	/// smoothTime is the approximate time, in seconds, to reach m_targetPos.
	/// </summary>
	public float xVelocity = 0.0f;
	public float yVelocity = 0.0f;
	public float smoothTime = 0.03f;
	/// <summary>
	/// Where the dragged holder, or the camera while panning, is eased toward.
	/// </summary>
	private Vector3 m_targetPos = Vector3.zero;
	private GameObject m_levelSelectionTutorial;
	private static GameManager _instance = null;
	/// <summary>
	/// The setter is empty, so Instance changes only through Awake.
	/// </summary>
	public static GameManager Instance {
		get { return _instance; }
		private set { }
	}
	void Awake ()
	{
		// The first instance survives scene loads. Any later copy destroys its own GameObject, so
		// Start runs only on the surviving instance.
		if (_instance == null) {
			DontDestroyOnLoad (gameObject);
			_instance = this;
		} else if (_instance != this) {
			Destroy (gameObject);
		}
	}
	void Start ()
	{
		m_gameStateFSM = GetComponent<PlayMakerFSM> ();
		Input.multiTouchEnabled = false;
		// The grid must exist before pieces begin writing cells through SetUnit.
		m_gameboard = new ArithmeticUnit[GlobalConfig.BoardSize, GlobalConfig.BoardSize];
		m_boardCenterOffset = (GlobalConfig.BoardSize - 1.0f) * 0.5f * GlobalConfig.UnitSize;
		if (GlobalConfig.UIType == 2) {
			m_boardCenterOffsetY = GlobalConfig.TopPadding * GlobalConfig.UnitSize;
		}
		// An orthographic size of 9 × height / width fixes the visible width at 18 world units,
		// because the width equals 2 × size × width / height.
		Camera.main.orthographicSize = 9f * Screen.height / Screen.width;
		// Saved data is loaded before the scene and the settings menu are given the DataManager
		// and its configs.
		m_dataManager.Load ();
		scene.SetDataManager (m_dataManager);
		if (settingMenu != null) {
			settingMenu.Init (m_dataManager.GetConfigs ());
		}
		// On the first launch, the player is asked about the tutorial. Both answers call
		// SkipTutorial, so the question is asked only once.
		if (!m_dataManager.IsSkipTutorial ()) {
			DialogBox.ShowDialogBox (
				LocalizeManager.Instance.GetLocalizedText ("MESSAGE_ENTER_TUTORIAL"),
				"",
				"",
				() => {
					m_dataManager.SkipTutorial ();
					m_gameStateFSM.SendEvent ("enter tutorial");
				},
				() => {
					m_dataManager.SkipTutorial ();
					m_gameStateFSM.SendEvent ("back to title");
				}, null);
		} else {
			m_gameStateFSM.SendEvent ("back to title");
		}
		// Fills the ArithmeticUnit pool in a coroutine. InitLevel waits on IsPoolReady before it
		// builds any piece.
		StartCoroutine (ArithmeticUnit.InitPool (81));
		// OnApplicationPause and OnApplicationQuit save only after this flag is set, so a pause
		// before Start has finished writes nothing.
		m_gameinitialized = true;
		AchievementSystem.Instance.Authenticate (OnAuthenticateFinished);
	}

	void OnApplicationPause ()
	{
		if (m_gameinitialized)
			m_dataManager.Save ();
	}

	void OnApplicationQuit ()
	{
		if (m_gameinitialized)
			m_dataManager.Save ();
	}

	void OnAuthenticateFinished (bool success)
	{
		if (success) {
			Debug.Log ("authenticate success!");
		} else {
			Debug.Log ("authenticate failed!");
		}
	}

	private void Update ()
	{
		// Corner refresh runs in every state, so a restored board in LoadLevel is updated too.
		if (needUpdateCorners)
			UpdateCorners ();
		// The timer and touch handling run only in the GamePlay state with the pause menu hidden.
		// The accumulated time is mirrored into the FSM float "GamePlayTime" every frame.
		if (m_gameStateFSM.ActiveStateName != "GamePlay")
			return;
		if (pauseMenu.activeSelf)
			return;
		m_gameplayTime += Time.deltaTime;
		m_gameStateFSM.FsmVariables.GetFsmFloat ("GamePlayTime").Value = m_gameplayTime;
		// Only the first touch is used. TouchHold runs on every frame a finger is down, so the
		// piece keeps easing toward its target even while the finger is still.
		if (Input.touchCount > 0) {
			int idx = 0;
			if (Input.GetTouch (idx).phase == TouchPhase.Began) {
				TouchDown (new Vector3 (Input.GetTouch (idx).position.x, Input.GetTouch (idx).position.y, 0.0f));
			} else if (Input.GetTouch (idx).phase == TouchPhase.Ended) {
				TouchUp (new Vector3 (Input.GetTouch (idx).position.x, Input.GetTouch (idx).position.y, 0.0f));
			} else if (Input.GetTouch (idx).phase == TouchPhase.Moved) {
				TouchMove (new Vector3 (Input.GetTouch (idx).position.x, Input.GetTouch (idx).position.y, 0.0f));
			}
			TouchHold (new Vector3 (Input.GetTouch (idx).position.x, Input.GetTouch (idx).position.y, 0.0f));
		} else if (m_bTouchDown) {
			TouchUp (m_lastPos);
		}
	}

	public void UpdateConnection ()
	{
		UpdateConnection (m_gameboard);
	}

	/// <summary>
	/// For each dirty unit, shows the edge toward every orthogonal neighbour whose root transform
	/// is the same, meaning the neighbour belongs to the same holder. Up is y - 1 because rows grow
	/// downward. Edges that already exist are skipped.
	/// </summary>
	private void UpdateConnection (ArithmeticUnit[, ] board)
	{
		for (int x = 0; x < board.GetLength(0); x++) {
			for (int y = 0; y < board.GetLength(1); y++) {
				if (board [x, y] == null)
					continue;
				if (board [x, y].IsDirty ()) {
					if (!board [x, y].EdgeExist (ArithmeticUnit.EdgeType.Up) && y > 0) {
						ArithmeticUnit u = board [x, y - 1];
						if (u != null && u.transform.root == board [x, y].transform.root)
							board [x, y].ShowEdge (ArithmeticUnit.EdgeType.Up);
					}
					if (!board [x, y].EdgeExist (ArithmeticUnit.EdgeType.Down) && y < board.GetLength(1) - 1) {
						ArithmeticUnit d = board [x, y + 1];
						if (d != null && d.transform.root == board [x, y].transform.root)
							board [x, y].ShowEdge (ArithmeticUnit.EdgeType.Down);
					}
					if (!board [x, y].EdgeExist (ArithmeticUnit.EdgeType.Left) && x > 0) {
						ArithmeticUnit l = board [x - 1, y];
						if (l != null && l.transform.root == board [x, y].transform.root)
							board [x, y].ShowEdge (ArithmeticUnit.EdgeType.Left);
					}
					if (!board [x, y].EdgeExist (ArithmeticUnit.EdgeType.Right) && x < board.GetLength(0) - 1) {
						ArithmeticUnit r = board [x + 1, y];
						if (r != null && r.transform.root == board [x, y].transform.root)
							board [x, y].ShowEdge (ArithmeticUnit.EdgeType.Right);
					}
				}
			}
		}
	}

	/// <summary>
	/// Places the gameplay camera and the stock origin for the current m_puzzleLength. Odd lengths
	/// shift by half a unit. For example, with m_boardCenterOffset 4, UnitSize 1 and length 9,
	/// offset is 0.5 and xoffset is 4.5.
	/// </summary>
	private void UpdateBoardOffset ()
	{
		float xoffset;
		float yoffset;
		float offset = (m_puzzleLength % 2 * GlobalConfig.UnitSize * 0.5f);
		xoffset = m_boardCenterOffset + offset;
		if (GlobalConfig.UIType == 2) {
			// UIType 2 anchors the board to the top padding. Other types centre it vertically with
			// the mirrored x offset.
			yoffset = -m_boardCenterOffsetY + GlobalConfig.UnitSize * 0.5f;
		} else {
			yoffset = -m_boardCenterOffset - offset;
		}
		CameraManager.Instance.GameplayCamera.transform.localPosition = new Vector3 (xoffset, yoffset, -20.0f);
		// The camera size grows by one per cell of side length, so a length of 6 gives 13 and a
		// length of 9 gives 16.
		CameraManager.Instance.GameplayCamera.orthographicSize = 7 + m_puzzleLength * 1.0f;
		if (GlobalConfig.UIType == 2) {
			// Continuing the example without UIType 2, yoffset is -4.5 - 9 × 0.5 - boardOffset =
			// -9 - boardOffset, which puts the stock origin at (-4.5, 9 + boardOffset).
			yoffset -= m_totalHeight * GlobalConfig.UnitSize + boardOffset;
			CameraManager.Instance.GameplayCamera.transform.Translate (0.0f, -CameraManager.Instance.GameplayCamera.orthographicSize, 0.0f);
		} else {
			yoffset -= m_totalHeight * GlobalConfig.UnitSize * 0.5f + boardOffset;
		}
		StockOffsetObject.transform.position = new Vector3 (-xoffset, -yoffset, 0);
		// Passes the FSM the difference between the plain centre offsets and the applied offsets,
		// with z set to 33.
		m_gameStateFSM.FsmVariables.GetFsmVector3 ("BoardOffset").Value = 
            new Vector3 (m_boardCenterOffset - xoffset, -m_boardCenterOffset - yoffset, 33);
	}

	/// <summary>
	/// Delayed one-shot entry sound. EnterGame starts three of these, 0.3 seconds apart.
	/// </summary>
	IEnumerator PlayBeamSound (float delay)
	{
		yield return new WaitForSeconds (delay);
		SoundManager.Instance.PlayOneShot ("PieceEnter");
	}

	/// <summary>
	/// Spawns one light beam at the given world position after the delay and tracks it in
	/// m_enterGameEffects for later destruction.
	/// </summary>
	IEnumerator PlayBeamEffect (Vector3 pos, float delay)
	{
		yield return new WaitForSeconds (delay);
		GameObject beamEffectObj =
            Instantiate (Resources.Load<GameObject> ("UI/Effect/LightBeam"), pos, Quaternion.identity);
		m_enterGameEffects.Add (beamEffectObj);
	}

	/// <summary>
	/// Called from OnCutsceneFinished. It shows the board for play: number buttons, piece entry,
	/// given numbers, the conflict check, a restored hint and the gameplay BGM.
	/// </summary>
	private void EnterGame ()
	{
		// Buttons at or beyond m_puzzleLength stay hidden. For example, a 6 × 6 puzzle shows
		// buttons 1 to 6 and hides 7 to 9.
		for (int i = 0; i < 9; i++) {
			if (enableNumberHint) {
				if (i < m_puzzleLength) {
					numberHelperButtons [i].gameObject.SetActive (true);
					numberHelperButtons [i].IsOn = false;
				} else {
					numberHelperButtons [i].gameObject.SetActive (false);
				}
			} else {
				numberHelperButtons [i].gameObject.SetActive (false);
			}
		}
		for (int i = 0; i < m_pieces.Count; i++) {
			// Each piece is reached through its root holder. A holder that holds several pieces is
			// activated only once, because later passes find it already active.
			ControlPieces cp = m_pieces [i].transform.root.GetComponent<ControlPieces> ();
			if (cp != null) {
				// The integer Random.Range excludes its upper bound, so delay is 0, 1 or 2, and
				// the beams start at 0, 0.3 or 0.6 seconds.
				int delay = Random.Range (0, 3);
				if (!cp.gameObject.activeSelf) {
					cp.gameObject.SetActive (true);
					if (!m_isContinue && !cp.Locked) {
						// Centre of the holder in cells. For example, XPos 2 with Width 3 gives 2
						// + 1.5 - 0.5 = 3, which is the middle column.
						float posX = (cp.XPos + cp.Width * 0.5f - 0.5f) * GlobalConfig.UnitSize;
						float posY = (cp.YPos + cp.Height * 0.5f - 0.5f) * GlobalConfig.UnitSize;
						Vector3 newPos = new Vector3 (posX, -posY, 0) + GetStockOffset ();
						StartCoroutine (PlayBeamEffect (newPos, delay * 0.3f));
					}
				}
				// Locked pieces and restored games appear at once instead of animating.
				if (!m_isContinue && !cp.Locked)
					m_pieces [i].PlayEnterGameAnimation (delay);
				else
					m_pieces [i].EnterGameImmediate ();
			}
		}
		if (!m_isContinue) {
			for (int i = 0; i < 3; i++) {
				StartCoroutine (PlayBeamSound (i * 0.3f));
			}
		}
		if (m_initNumbers != null)
			m_initNumbers.SetActive (true);
		if (autoCheckError)
			CheckConflict ();
		if (scene != null) {
			Animator anim = scene.GetComponent<Animator> ();
			if (anim != null)
				anim.speed = 1.0f;
		}
		hintButton.interactable = true;
		// A restored game whose save had used the hint shows the hint again.
		if (m_useHint)
			RevealHint ();
		m_gamefinished = false;
		// EndGameAnimation later switches this canvas to camera space for the result screen.
		gameplayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
		MusicManager.Instance.ChangeBGM (MusicManager.BGM.FixedMode);
	}

	/// <summary>
	/// Builds the level in steps spread over frames. It waits for the unit pool, resets the line
	/// flags, then gives each block a LogicPiece in its own inactive ControlPieces holder. Next it
	/// places the given numbers and, for a continued game, regroups the pieces from the save.
	/// Finally it sets levelinitdone for LoadLevelInternal.
	/// </summary>
	private IEnumerator InitLevel ()
	{
		while (!ArithmeticUnit.IsPoolReady()) {
			yield return 1;
		}
		m_pieces = new Dictionary<int, LogicPiece> ();
		m_solutions_row = new bool[m_puzzleLength];
		m_solutions_column = new bool[m_puzzleLength];
		for (int i = 0; i < m_puzzleLength; i++) {
			m_solutions_row [i] = false;
			m_solutions_column [i] = false;
		}
		yield return 1;
		List<ControlPieces> cps = new List<ControlPieces> ();
		for (int i = 0; i < m_currentLevelInfo.Blocks.Count; i++) {
			LevelInfo.Piece data = m_currentLevelInfo.Blocks [i];
			// When two blocks share an ID, the first one is kept and the duplicate is only logged.
			if (m_pieces.ContainsKey (data.ID)) {
				Debug.LogError ("multiple blocks have the same ID");
			} else {
				GameObject newBlock = new GameObject ();
				LogicPiece block = newBlock.AddComponent<LogicPiece> ();
				block.id = data.ID;
				block.Init (data.Width, data.Height, data.units, m_currentLevelInfo.board, hidePiece && data.Locked);
				m_pieces.Add (data.ID, block);
				newBlock = new GameObject ("ControlPiece");
				ControlPieces cp = newBlock.AddComponent<ControlPieces> ();
				cp.AddPiece (block, 0, 0);
				cp.SetPosition (data.InitX, data.InitY);
				if (data.Locked) {
					cp.Locked = true;
				}
				// Holders stay inactive until EnterGame switches them on.
				newBlock.SetActive (false);
				cps.Add (cp);
				yield return 1;
			}
		}
		if (m_currentLevelInfo.initUnits != null && m_currentLevelInfo.initUnits.Count > 0) {
			// Integer offset that centres the puzzle on the board. For example, BoardSize 9 and
			// length 6 give 4 - 3 = 1.
			int xoffset = GlobalConfig.BoardSize / 2 - m_puzzleLength / 2;
			int yoffset = GlobalConfig.UIType == 2 ? GlobalConfig.TopPadding : xoffset;
			m_initNumbers = new GameObject ("InitNumberObjects");
			m_initNumbers.SetActive (false);
			m_initNumberOnColumns = new Dictionary<string, int>[m_puzzleLength];
			m_initNumberOnRows = new Dictionary<string, int>[m_puzzleLength];
			m_initNumberOnRegions = new Dictionary<string, int>[m_puzzleLength];
			for (int i = 0; i < m_initNumberOnColumns.Length; i++) {
				m_initNumberOnColumns [i] = new Dictionary<string, int> ();
				m_initNumberOnRows [i] = new Dictionary<string, int> ();
				m_initNumberOnRegions [i] = new Dictionary<string, int> ();
			}
			for (int i = 0; i < m_currentLevelInfo.initUnits.Count; i++) {
				// A cell index is stored column by column, as x × m_totalHeight + y. With length
				// 6, index 14 gives x = 2 and y = 2. The solution board uses the same layout.
				int x = m_currentLevelInfo.initUnits [i] / m_totalHeight;
				int y = m_currentLevelInfo.initUnits [i] % m_totalHeight;
				int num = m_currentLevelInfo.board [x * m_puzzleLength + y];
				// Dictionary.Add throws on a repeated key, so each column, row and region may hold
				// each given number only once.
				m_initNumberOnColumns [x].Add (num.ToString (), y);
				m_initNumberOnRows [y].Add (num.ToString (), x);
				// Region id and the cell's position inside that region, counted row by row. With
				// baseWidth 3, baseHeight 2 and cell (4, 3), rid = 1 × 2 + 1 = 3 and rd = 1 × 3 +
				// 1 = 4. CheckConflict numbers regions and positions the same way.
				int rid = (y / m_currentLevelInfo.baseHeight) * m_currentLevelInfo.baseHeight + x / m_currentLevelInfo.baseWidth;
				int rd = (y % m_currentLevelInfo.baseHeight) * m_currentLevelInfo.baseWidth + x % m_currentLevelInfo.baseWidth;
				m_initNumberOnRegions [rid].Add (num.ToString (), rd);
				GameObject io = Instantiate<GameObject> (Resources.Load<GameObject> ("Pieces/NumOverlay"));
				io.transform.SetParent (m_initNumbers.transform);
				InitNumObject ino = io.GetComponent<InitNumObject> ();
				if (ino != null) {
					ino.SetNumber (num.ToString ());
					ino.SetPosition (x + xoffset, y + yoffset);
				}
			}
			yield return 1;
		}
		// Fresh-game defaults. A restore below overwrites them with the saved values.
		m_gameplayTime = 0;
		m_useHint = false;
		m_isContinue = false;
		if (m_currentLevelData != null) {
			Debug.Log ("Start Deserialize");
			deserializing = true;
			// Every freshly built holder gets BeforeDrag before the saved groups take their
			// pieces.
			for (int i = 0; i < cps.Count; i++) {
				cps [i].BeforeDrag ();
			}
			yield return 1;
			// Each saved group becomes a new holder. Its pieces are added at their saved offsets,
			// and the holder is placed and locked as recorded. One group is built per frame.
			for (int i = 0; i < m_currentLevelData.groups.Count; i++) {
				GroupData gd = m_currentLevelData.groups [i];
				GameObject newBlock = new GameObject ("ControlPiece");
				ControlPieces newcp = newBlock.AddComponent<ControlPieces> ();
				for (int j = 0; j < gd.pieces.Count; j++) {
					PieceData pd = gd.pieces [j];
					newcp.AddPiece (m_pieces [pd.id], pd.x, pd.y);
				}
				newcp.SetPosition (gd.x, gd.y);
				newcp.Locked = gd.isLocked;
				yield return 1;
			}
			// Holders that lost all their pieces to the saved groups are destroyed. Pieces that
			// were not regrouped keep their original holders.
			for (int i = 0; i < cps.Count; i++) {
				if (cps [i].transform.childCount == 0)
					Destroy (cps [i].gameObject);
			}
			if (autoLink)
				UpdateConnection ();
			// The timer and hint state continue from the save, and m_isContinue tells EnterGame to
			// skip the entry effects.
			m_gameplayTime = m_currentLevelData.playTime;
			m_useHint = m_currentLevelData.useHint;
			deserializing = false;
			m_isContinue = true;
		}
		levelinitdone = true;
		needUpdateCorners = true;
	}

	/// <summary>
	/// Fills a PuzzleGenerator.PuzzleParam from the fields set by FillInLevelData and starts async
	/// generation, which finishes in PuzzleGenerationCallback. The integer Random.Range returns IDs
	/// from 1 up to one less than each GlobalConfig range.
	/// </summary>
	private void GeneratePuzzleRoutine ()
	{
		if (!forceSudokuID)
			sudokuID = Random.Range (1, GlobalConfig.SudokuPuzzleRange);
		if (!forceCutID)
			cutID = Random.Range (1, GlobalConfig.CutPuzzleRange);
		PuzzleGenerator.LockPieceParam lockPieceParam = null;
		if (lockPiece) {
			lockPieceParam = new PuzzleGenerator.LockPieceParam ();
			// lockCountIdx is zero-based, so for example 2 requests three locked pieces.
			lockPieceParam.pieceCount = lockCountIdx + 1;
			lockPieceParam.pickRule = new int[3];
			lockPieceParam.pickRule [0] = lockPickIdx;
			lockPieceParam.pickRule [1] = lockPick2Idx;
			lockPieceParam.pickRule [2] = lockPick3Idx;
		}
		PuzzleGenerator.InitNumberParam initNumParam = null;
		if (initWithNumber) {
			initNumParam = new PuzzleGenerator.InitNumberParam ();
			if (!forceInitID)
				initNumbersID = Random.Range (1, GlobalConfig.UnitPuzzleRange);
			initNumParam.initNumberID = initNumbersID;
			initNumParam.variantInitNumber = variantInitNumber;
		}
		PuzzleGenerator.PuzzleParam param = new PuzzleGenerator.PuzzleParam ();
		param.mode = scene.GetCurrentMode ();
		param.difficulty = selectionDifficulty;
		param.lockPiece = lockPieceParam;
		param.sudokuid = sudokuID;
		param.cutid = cutID;
		param.variantCut = variantCut;
		param.variantSudoku = variantSudoku;
		param.initNumber = initNumParam;
		param.debugMode = false;
		StartCoroutine (PuzzleGenerator.GeneratePuzzleAsync (param, PuzzleGenerationCallback));
	}

	private void PuzzleGenerationCallback (LevelInfo info)
	{
		// A failed generation (null) starts a new attempt with freshly drawn IDs, and this repeats
		// until one succeeds.
		if (info == null) {
			GeneratePuzzleRoutine ();
			return;
		}
		m_currentLevelInfo = info;
		puzzleGenerationComplete = true;
	}

	/// <summary>
	/// Gets the level, either from the caller or by generating one and polling
	/// puzzleGenerationComplete. It then sets sizes and camera, runs InitLevel to completion, and
	/// either sends "load complete" or starts the loaded tutorial.
	/// </summary>
	private IEnumerator LoadLevelInternal (LevelInfo info)
	{
		if (info == null) {
			puzzleGenerationComplete = false;
			GeneratePuzzleRoutine ();
			while (!puzzleGenerationComplete) {
				yield return 1;
			}
		} else {
			m_currentLevelInfo = info;
		}
		if (m_currentLevelInfo != null) {
			// Grid side equals region width × height. For example, 3 × 3 gives 9, 2 × 3 gives 6
			// and 2 × 2 gives 4.
			m_puzzleLength = m_currentLevelInfo.baseWidth * m_currentLevelInfo.baseHeight;
			m_totalWidth = m_puzzleLength;
			m_totalHeight = m_puzzleLength;
			UpdateBoardOffset ();
			yield return 1;
			scene.SetBoard (m_puzzleSizeType);
			levelinitdone = false;
			StartCoroutine (InitLevel ());
			while (!levelinitdone) {
				yield return 1;
			}
		}
		if (GlobalConfig.UIType == 2) {
			// Zoom limits for UIType 2. The maximum is the smaller of the size that fits the
			// padded width to the screen and the size that fits the padded height. The minimum
			// covers the puzzle plus its bottom padding and one extra cell.
			int boardWidth = m_puzzleLength + 2 * GlobalConfig.SidePadding [m_puzzleSizeType];
			int boardHeight = m_puzzleLength + GlobalConfig.TopPadding + GlobalConfig.BottomPadding [m_puzzleSizeType];
			float minOrthoSize = (m_puzzleLength + GlobalConfig.BottomPadding [m_puzzleSizeType] + 1) * GlobalConfig.UnitSize * 0.5f;
			float maxOrthoSize = Mathf.Min (boardWidth * GlobalConfig.UnitSize * Screen.height * 0.5f / Screen.width, boardHeight * GlobalConfig.UnitSize * 0.5f);
			CameraManager.Instance.SetZoomRange (minOrthoSize, maxOrthoSize);
		}
		CameraManager.Instance.ValidateCamera ();
		// Without a tutorial the FSM takes over. With one, the tutorial receives the pieces and
		// the curtains open directly on the gameplay camera.
		if (m_tutorial == null) {
			// Size type 0 sends "Next6", size type 2 sends "Next4", and any other value sends
			// "Next9".
			if (m_puzzleSizeType == 0)
				m_gameStateFSM.FsmVariables.GetFsmString ("NextTriggerName").Value = "Next6";
			else if (m_puzzleSizeType == 2)
				m_gameStateFSM.FsmVariables.GetFsmString ("NextTriggerName").Value = "Next4";
			else
				m_gameStateFSM.FsmVariables.GetFsmString ("NextTriggerName").Value = "Next9";
			m_gameStateFSM.SendEvent ("load complete");
		} else {
			m_tutorial.gameObject.SetActive (true);
			m_tutorial.Init (m_pieces);
			CameraManager.Instance.CutsceneCamera.gameObject.SetActive (false);
			CameraManager.Instance.GameplayCamera.gameObject.SetActive (true);
			MusicManager.Instance.ChangeBGM (MusicManager.BGM.Tutorial);
			CameraCurtains.SetTrigger ("onOpen");
		}
	}

	/// <summary>
	/// Number of spare columns on the left outside the side padding (UIType 2 only, otherwise 0).
	/// For example, BoardSize 9 and length 6 give (9 - 6 + 1) / 2 = 2 before padding, while
	/// GetRightLimit gives 1, which splits the 3 spare columns.
	/// </summary>
	public int GetLeftLimit ()
	{
		if (GlobalConfig.UIType == 2) {
			return (GlobalConfig.BoardSize - m_puzzleLength + 1) / 2 - GlobalConfig.SidePadding [m_puzzleSizeType];
		}
		return 0;
	}

	public int GetRightLimit ()
	{
		if (GlobalConfig.UIType == 2) {
			return (GlobalConfig.BoardSize - m_puzzleLength) / 2 - GlobalConfig.SidePadding [m_puzzleSizeType];
		}
		return 0;
	}

	/// <summary>
	/// Spare rows below the puzzle once the top and bottom padding are taken out (UIType 2 only,
	/// otherwise 0).
	/// </summary>
	public int GetBottomLimit ()
	{
		if (GlobalConfig.UIType == 2) {
			return GlobalConfig.BoardSize - m_puzzleLength - GlobalConfig.TopPadding - GlobalConfig.BottomPadding [m_puzzleSizeType];
		}
		return 0;
	}

	/// <summary>
	/// Sets every generation option from the scene's mode and level. Mode 1 uses given numbers
	/// without locks. Any other mode locks pieces according to difficulty: 0 gives one piece with
	/// rule 0, 1 gives three pieces with rules 0, 1, 2, 2 gives two pieces with rules 0, 1, 3 gives
	/// one piece with rule 1, and 4 gives none. Other difficulty values keep the previous lock
	/// indices.
	/// </summary>
	private void FillInLevelData ()
	{
		int mode = scene.GetCurrentMode ();
		selectionDifficulty = scene.GetCurrentLevel ();
		autoLink = true;
		autoCheckError = true;
		enableNumberHint = true;
		variantCut = true;
		variantSudoku = true;
		variantInitNumber = true;
		if (mode == 1) {
			initWithNumber = true;
			lockPiece = false;
			forceInitID = false;
		} else {
			initWithNumber = false;
			lockPiece = true;
			switch (selectionDifficulty) {
			case 0:
				lockCountIdx = 0;
				lockPickIdx = 0;
				break;

			case 1:
				lockCountIdx = 2;
				lockPickIdx = 0;
				lockPick2Idx = 1;
				lockPick3Idx = 2;
				break;

			case 2:
				lockCountIdx = 1;
				lockPickIdx = 0;
				lockPick2Idx = 1;
				break;

			case 3:
				lockCountIdx = 0;
				lockPickIdx = 1;
				break;

			case 4:
				lockPiece = false;
				break;
			}
		}
		m_currentDifficulty = mode.ToString () + "##" + selectionDifficulty.ToString ();
	}

	/// <summary>
	/// Must run before LoadLevel, because it sets selectionDifficulty and m_currentLevelData. When
	/// a save exists, the first dialog callback keeps it, the second deletes it and starts fresh,
	/// and the third passes false to the scene. ResetNewGame runs at once, before the player
	/// answers.
	/// </summary>
	public void CheckContinue ()
	{
		FillInLevelData ();
		m_currentLevelData = m_dataManager.LoadLevel (m_currentDifficulty);
		if (m_currentLevelData != null) {
			DialogBox.ShowDialogBox (
				LocalizeManager.Instance.GetLocalizedText ("MESSAGE_UNFINISHED_PROGRESS_EXISTS"),
				LocalizeManager.Instance.GetLocalizedText ("BUTTON_CONTINUE"),
				LocalizeManager.Instance.GetLocalizedText ("BUTTON_NEWGAME"),
				() => {
					scene.CheckContinue (true);
				}, () => {
					m_currentLevelData = null;
					m_dataManager.DeleteLevelProgress (m_currentDifficulty);
					scene.CheckContinue (true);
				}, () => {
					scene.CheckContinue (false);
				});
		} else {
			scene.CheckContinue (true);
		}
		scene.ResetNewGame ();
	}

	public void LoadLevel ()
	{
		// The size type depends on both the mode and the difficulty that FillInLevelData just
		// chose.
		m_puzzleSizeType = GlobalConfig.PuzzleSize [scene.GetCurrentMode (), selectionDifficulty];
		if (m_currentLevelData != null) {
			StartCoroutine (LoadLevelInternal (m_currentLevelData.levelInfo));
		} else
			StartCoroutine (LoadLevelInternal (null));
	}

	/// <summary>
	/// Waits for the entry animation, 0.1 seconds for a restored game or 1.35 seconds for a fresh
	/// one, removes the beams, then sends "cutscene complete".
	/// </summary>
	private IEnumerator WaitEnterGameAnimation ()
	{
		if (m_isContinue) {
			yield return new WaitForSeconds (0.1f);
		} else {
			yield return new WaitForSeconds (1.35f);
			for (int i = 0; i < m_enterGameEffects.Count; i++) {
				Destroy (m_enterGameEffects [i]);
			}
			m_enterGameEffects.Clear ();
		}
		m_gameStateFSM.SendEvent ("cutscene complete");
	}

	public void OnCutsceneFinished ()
	{
		EnterGame ();
		StartCoroutine (WaitEnterGameAnimation ());
		// Multi-touch is on only during play. Start and UnloadLevel switch it off.
		Input.multiTouchEnabled = true;
	}

	/// <summary>
	/// Removes the level over several frames. Holders are deactivated first so they vanish at once.
	/// Then the grid and overlays are cleared, each piece is de-initialised and destroyed (yielding
	/// after every second one), and the holders are destroyed last. The camera and level state are
	/// then reset before "unload complete".
	/// </summary>
	private IEnumerator UnloadLevel ()
	{
		m_draggingObject = null;
		ControlPieces[] cps = FindObjectsOfType<ControlPieces> ();
		for (int i = 0; i < cps.Length; i++) {
			cps [i].gameObject.SetActive (false);
		}
		for (int i = 0; i < GlobalConfig.BoardSize; i++) {
			for (int j = 0; j < GlobalConfig.BoardSize; j++) {
				m_gameboard [i, j] = null;
			}
		}
		if (m_hint != null) {
			Destroy (m_hint);
			m_hint = null;
		}
		if (m_initNumbers != null) {
			Destroy (m_initNumbers);
			m_initNumbers = null;
		}
		if (m_initNumberOnColumns != null) {
			for (int i = 0; i < m_initNumberOnColumns.Length; i++) {
				m_initNumberOnColumns [i] = null;
			}
			m_initNumberOnColumns = null;
		}
		if (m_initNumberOnRows != null) {
			for (int i = 0; i < m_initNumberOnRows.Length; i++) {
				m_initNumberOnRows [i] = null;
			}
			m_initNumberOnRows = null;
		}
		if (m_initNumberOnRegions != null) {
			for (int i = 0; i < m_initNumberOnRegions.Length; i++) {
				m_initNumberOnRegions [i] = null;
			}
			m_initNumberOnRegions = null;
		}
		if (m_pieces != null) {
			int counter = 0;
			foreach (KeyValuePair<int, LogicPiece> kv in m_pieces) {
				kv.Value.DeInit ();
				Destroy (kv.Value.gameObject);
				counter++;
				if (counter % 2 == 0)
					yield return 1;
			}
		}
		m_pieces = null;
		for (int i = 0; i < cps.Length; i++) {
			Destroy (cps [i].gameObject);
		}
		CameraManager.Instance.Reset ();
		m_currentLevelInfo = null;
		m_currentLevelData = null;
		Input.multiTouchEnabled = false;
		m_gameStateFSM.SendEvent ("unload complete");
	}

	/// <summary>
	/// Speeds up the scene animator fivefold. EnterGame sets it back to 1.
	/// </summary>
	public void SkipCutscene ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		if (scene != null) {
			Animator anim = scene.GetComponent<Animator> ();
			if (anim != null)
				anim.speed = 5.0f;
		}
	}

	/// <summary>
	/// HasUnit and GetUnitContent do not range-check their indices. Only SetUnit does.
	/// </summary>
	public bool HasUnit (int x, int y)
	{
		return m_gameboard [x, y] != null;
	}

	public string GetUnitContent (int x, int y, bool inStock)
	{
		if (m_gameboard [x, y] == null)
			return null;
		return m_gameboard [x, y].Content;
	}

	/// <summary>
	/// Returns false and leaves the grid unchanged when x or y is outside 0 to BoardSize - 1.
	/// </summary>
	public bool SetUnit (int x, int y, ArithmeticUnit unit)
	{
		if (x < 0 || x >= GlobalConfig.BoardSize)
			return false;
		if (y < 0 || y >= GlobalConfig.BoardSize)
			return false;
		m_gameboard [x, y] = unit;
		return true;
	}

	public int GetBaseWidth ()
	{
		return m_currentLevelInfo.baseWidth;
	}

	public int GetBaseHeight ()
	{
		return m_currentLevelInfo.baseHeight;
	}
	
	public int GetPuzzleLength ()
	{
		return m_puzzleLength;
	}
	
	public Vector3 GetStockOffset ()
	{
		return StockOffsetObject.transform.position;
	}

	/// <summary>
	/// Plays the match effect along a completed row, column or region starting at (startx, starty)
	/// and collects the distinct holders touched. Outside a restore, it merges all of them into one
	/// new holder.
	/// </summary>
	private void JoinPieces (ArithmeticUnit.MatchType type, int startx, int starty)
	{
		List<ControlPieces> cplist = new List<ControlPieces> ();
		ArithmeticUnit[, ] realboard = m_gameboard;
		if (type == ArithmeticUnit.MatchType.Horizontal) {
			int maxDistance = 0;
			int distance = 0;
			// distance and maxDistance feed Matched as the cell's distance from the dropped piece
			// and the farthest such distance, so the match effect spreads out from it.
			if (m_matchObject != null)
				maxDistance = Mathf.Max (m_matchObject.XPos - startx, m_puzzleLength - m_matchObject.XPos - m_matchObject.Width);
			// Example: a dropped holder at XPos 3 with Width 2, startx 1 and length 6 gives
			// maxDistance max(2, 1) = 2. The cells at i = 2 and 3, which the holder covers, get
			// distance 0, while i = 0 gives 2 and i = 4 gives 1.
			for (int i = 0; i < m_puzzleLength; i++) {
				if (m_matchObject != null)
					distance = Mathf.Max (0, Mathf.Max (m_matchObject.XPos - startx - i, startx + i - m_matchObject.XPos - m_matchObject.Width + 1));
				realboard [startx + i, starty].Matched (type, distance, maxDistance);
				LogicPiece lp = m_pieces [realboard [startx + i, starty].m_blockId];
				if (lp != null) {
					ControlPieces cp = lp.transform.parent.gameObject.GetComponent<ControlPieces> ();
					if (m_matchObject != null&&m_matchObject.ContainPiece (lp.id))
						m_matchObject.PrepareMatchEffect (startx + i, starty);
					if (cp != null && !cplist.Contains (cp)) {
						cplist.Add (cp);
					}
				}				
			}
		} else if (type == ArithmeticUnit.MatchType.Vertical) {
			int maxDistance = 0;
			int distance = 0;
			if (m_matchObject != null)
				maxDistance = Mathf.Max (m_matchObject.YPos - starty, m_puzzleLength - m_matchObject.YPos - m_matchObject.Height);
			for (int i = 0; i < m_puzzleLength; i++) {
				if (m_matchObject != null)
					distance = Mathf.Max (0, Mathf.Max (m_matchObject.YPos - starty - i, starty + i - m_matchObject.YPos - m_matchObject.Height + 1));
				realboard [startx, starty + i].Matched (type, distance, maxDistance);
				LogicPiece lp = m_pieces [realboard [startx, starty + i].m_blockId];
				if (lp != null) {
					ControlPieces cp = lp.transform.parent.gameObject.GetComponent<ControlPieces> ();
					if (m_matchObject != null&&m_matchObject.ContainPiece (lp.id))
						m_matchObject.PrepareMatchEffect (startx, starty + i);
					if (cp != null && !cplist.Contains (cp)) {
						cplist.Add (cp);
					}
				}
			}
		} else if (type == ArithmeticUnit.MatchType.Regional) {
			for (int i = 0; i < m_currentLevelInfo.baseHeight; i++) {
				for (int j = 0; j < m_currentLevelInfo.baseWidth; j++) {
					// Regional effects use i + j as the distance with a fixed maximum of 4, or 0
					// when no holder was dropped.
					if (m_matchObject == null)
						realboard [startx + j, starty + i].Matched (type, 0, 0);
					else
						realboard [startx + j, starty + i].Matched (type, i + j, 4);
					LogicPiece lp = m_pieces [realboard [startx + j, starty + i].m_blockId];
					if (lp != null) {
						ControlPieces cp = lp.transform.parent.gameObject.GetComponent<ControlPieces> ();
						if (cp != null && !cplist.Contains (cp)) {
							cplist.Add (cp);
						}
					}
				}
			}
		}

		if (!deserializing) {
			GameObject newBlock = new GameObject ("ControlPiece");
			ControlPieces newcp = newBlock.AddComponent<ControlPieces> ();

			// Starting at BoardSize, the minimums shrink to the top-left position among the merged
			// holders. The new holder is locked if any source holder was locked.
			int minx = GlobalConfig.BoardSize;
			int miny = GlobalConfig.BoardSize;
			bool locked = false;

			for (int i = 0; i < cplist.Count; i++) {
				if (cplist [i].XPos < minx)
					minx = cplist [i].XPos;
				if (cplist [i].YPos < miny)
					miny = cplist [i].YPos;
				if (cplist [i].Locked)
					locked = true;
			}
			for (int j = 0; j < cplist.Count; j++) {
				int count = cplist [j].transform.childCount;
				// Reads child 0 on each pass with the count taken beforehand, so all children are
				// visited only if AddPiece removes the piece from its old holder. Offsets are
				// measured from the new top-left. For example, a piece at local (0, 1) in a holder
				// at (2, 1) with min (2, 0) lands at (0, 2).
				for (int i = 0; i < count; i++) {
					Transform tf = cplist [j].transform.GetChild (0);
					LogicPiece lp = tf.GetComponent<LogicPiece> ();
					if (lp != null) {
						int xpos = lp.XPos + cplist [j].XPos - minx;
						int ypos = lp.YPos + cplist [j].YPos - miny;
						newcp.AddPiece (lp, xpos, ypos);
					}
				}
				Destroy (cplist [j].gameObject);
			}
			newcp.SetPositionDirectly (minx, miny);
			newcp.Locked = locked;
			
			int pieceCount = newcp.transform.childCount;
			for (int i = 0; i < pieceCount; i++) {
				Transform tf = newcp.transform.GetChild (i);
				LogicPiece lp = tf.GetComponent<LogicPiece> ();
				if (lp != null) {
					lp.JoinPiece ();
				}
			}
		} else {
			// During a restore the groups already come from the save, so only the pieces of the
			// first collected holder are marked joined, and no holder is rebuilt.
			int count = cplist [0].transform.childCount;
			for (int i = 0; i < count; i++) {
				Transform tf = cplist [0].transform.GetChild (i);
				LogicPiece lp = tf.GetComponent<LogicPiece> ();
				if (lp != null) {
					lp.JoinPiece ();
				}
			}
		}
		needUpdateCorners = true;
	}

	public void ZoomToCutScene ()
	{
		CameraManager.Instance.UICamera.gameObject.SetActive (false);
		StartCoroutine (UnloadLevel ());
	}

	/// <summary>
	/// When not signed in, it signs in first and reports only if that succeeds.
	/// </summary>
	private void ReportLeaderboard (string difficulty, float bestTime, int finishCount)
	{
		if (!Social.localUser.authenticated) {
			Debug.Log ("not authenticated");
			Social.localUser.Authenticate ((bool success) => {
				if (success) {
					Seed18Leaderboard.ReportLeaderboard (difficulty, bestTime, finishCount);
				}
			});
		} else {
			Seed18Leaderboard.ReportLeaderboard (difficulty, bestTime, finishCount); 
		}
	}

	/// <summary>
	/// Finishes a solved level. It records and saves the result, reports the leaderboard only when
	/// no hint was used, updates both result menus, points the FSM at the final piece, zooms the
	/// camera out over the board, hides the overlays and sends "game complete".
	/// </summary>
	public void EndGameAnimation ()
	{
		m_gamefinished = true;
		bool new_record = false;
		RecordData data = m_dataManager.FinishLevel (m_currentDifficulty, m_gameplayTime, m_useHint, out new_record);	
		m_dataManager.Save ();  
		if (!m_useHint)
			ReportLeaderboard (m_currentDifficulty, m_gameplayTime, data != null ? data.finishCounter : 1);
		GameAchievement.ReportMatches (m_currentDifficulty, m_gameplayTime);
		GameAchievement.Save ();

		CameraManager.Instance.UICamera.gameObject.SetActive (true);
		gameplayCanvas.renderMode = RenderMode.ScreenSpaceCamera;
		gameplayCanvas.worldCamera = CameraManager.Instance.UICamera;

		resultMenu.UpdateData (m_currentDifficulty, m_useHint, data, m_gameplayTime, new_record);
		resultShareMenu.UpdateData (m_currentDifficulty, m_useHint, data, m_gameplayTime, new_record);

		int xoffset = GlobalConfig.BoardSize / 2 - m_puzzleLength / 2;
		int yoffset = GlobalConfig.UIType == 2 ? GlobalConfig.TopPadding : xoffset;
		float width = m_totalWidth * GlobalConfig.UnitSize;

		// World position of the top-left puzzle cell plus the stock origin, pushed forward by 17.5
		// on z.
		m_gameStateFSM.FsmVariables.GetFsmVector3 ("FinalPiecePosition").Value = new Vector3 (xoffset, -yoffset, 0) * GlobalConfig.UnitSize + GetStockOffset () + new Vector3 (0, 0, 17.5f);
		// By this point all pieces are merged into one ControlPieces, so any piece's holder is
		// the whole board. The holders it replaced are only destroyed at the end of the frame.
		m_gameStateFSM.FsmVariables.GetFsmGameObject ("FinalPiece").Value = m_pieces [0].transform.parent.gameObject;
        
		// Zoom grows with board width and screen aspect. For example, width 9 on a 1080 × 1920
		// screen gives 1920 × 9 × 640 / (1080 × 775), about 13.2.
		float orthoSize = Screen.height * width * 640 / (Screen.width * 775);
		float offset = (m_puzzleLength % 2 * GlobalConfig.UnitSize * 0.5f);
		if (GlobalConfig.UIType == 2) {
			CameraManager.Instance.AnimateCamera (new Vector3 (m_boardCenterOffset + offset, -m_boardCenterOffsetY - offset, -30), orthoSize, null);
		} else {
			CameraManager.Instance.AnimateCamera (new Vector3 (m_boardCenterOffset + offset, -m_boardCenterOffset - offset, -30), orthoSize, null);
		}

		if (m_hint != null)
			m_hint.SetActive (false);
		if (m_initNumbers != null)
			m_initNumbers.SetActive (false);

		MusicManager.Instance.ChangeBGM (MusicManager.BGM.Result);
		m_gameStateFSM.Fsm.Event ("game complete");
		m_currentMark = null;
		// Clears any candidate mark and shows every piece as possible again.
		if (m_boardClickObject != null) {
			m_boardClickObject.SetActive (false);
			for (int i = 0; i < m_pieces.Count; i++) {
				m_pieces [i].MarkPossible (true);
			}
		}
	}

	/// <summary>
	/// Used when autoLink is off. Empty cells are skipped, so only occupied cells are compared with
	/// their offsets.
	/// </summary>
	public bool ValidateWholeBoard ()
	{
		bool start = false;
		int startx = 0;
		int starty = 0;
		// Scans rows top to bottom and uses the first cell as the anchor. That cell must be
		// solution cell (0,0), and every later cell, the rest of its row included, is compared
		// with its offset from the anchor.
		for (int j = 0; j < GlobalConfig.BoardSize; j++) {
			for (int i = 0; i < GlobalConfig.BoardSize; i++) {
				if (m_gameboard [i, j] == null)
					continue;
				if (!start) {
					if (m_gameboard [i, j].m_pieceRow != 0)
						return false;
					if (m_gameboard [i, j].m_pieceColumn != 0)
						return false;
					start = true;
					startx = i;
					starty = j;      
					continue;
				} else {
					if (m_gameboard [i, j].m_pieceRow + starty != j)
						return false;
					if (m_gameboard [i, j].m_pieceColumn + startx != i)
						return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Checks whether the row or column through cell (x, y) now holds every piece cell in solution
	/// order, and if so flags the line and joins it. Each finished line is checked for a complete
	/// board. Regional matches never count.
	/// </summary>
	public void ValidateAnswer (int x, int y, ArithmeticUnit.MatchType type)
	{
		if (!autoLink)
			return;
		// LoadLevel is accepted so that joins can happen while a saved game is being restored.
		if (m_gameStateFSM.ActiveStateName != "Tutorial" &&
            m_gameStateFSM.ActiveStateName != "GamePlay" &&
            m_gameStateFSM.ActiveStateName != "LoadLevel")
			return;
		ArithmeticUnit[, ] realboard = m_gameboard;
		bool correct = true;
		int column = realboard [x, y].m_pieceColumn;
		int row = realboard [x, y].m_pieceRow;
		if (type == ArithmeticUnit.MatchType.Horizontal) {
			if (m_solutions_row [row])
				return;
			// Walks left from the cell while the expected solution column counts down to 0, then
			// right up to m_puzzleLength - 1. Each step needs the same solution row and the next
			// solution column. For example, column 3 at x = 5 checks x = 4, 3, 2 for columns 2, 1,
			// 0.
			int j = column - 1;
			int i = x - 1;
			while (j >= 0) {
				if (i < 0 || realboard [i, y] == null || realboard [i, y].m_pieceRow != row || realboard [i, y].m_pieceColumn != j) {
					correct = false;
					break;
				}
				j--;
				i--;
			}
			if (correct) {
				j = column + 1;
				i = x + 1;
				while (j < m_puzzleLength) {
					if (i >= realboard.GetLength(0) || realboard [i, y] == null || realboard [i, y].m_pieceRow != row || realboard [i, y].m_pieceColumn != j) {
						correct = false;
						break;
					}
					j++;
					i++;
				}
			}
			
			if (correct) {
				m_solutions_row [row] = true;
				// The row's board start is x - column, for example 5 - 3 = 2.
				JoinPieces (type, x - column, y);
			}
			
		} else if (type == ArithmeticUnit.MatchType.Vertical) {
			if (m_solutions_column [column])
				return;
			// Same walk along the board column, comparing solution rows above and below while the
			// solution column stays the same.
			int j = row - 1;
			int i = y - 1;
			while (j >= 0) {
				if (i < 0 || realboard [x, i] == null || realboard [x, i].m_pieceColumn != column || realboard [x, i].m_pieceRow != j) {
					correct = false;
					break;
				}
				j--;
				i--;
			}
			if (correct) {
				j = row + 1;
				i = y + 1;
				while (j < m_puzzleLength) {
					if (i >= realboard.GetLength(1) || realboard [x, i] == null || realboard [x, i].m_pieceColumn != column || realboard [x, i].m_pieceRow != j) {
						correct = false;
						break;
					}
					j++;
					i++;
				}
			}
			
			if (correct) {
				m_solutions_column [column] = true;
				JoinPieces (type, x, y - row);
			}
		} else if (type == ArithmeticUnit.MatchType.Regional) {
			correct = false;
		} else {
			correct = false;
		}
		if (correct) {
			if (!deserializing)
				SoundManager.Instance.PlayOneShot ("CorrectAnswer");
			// The game is complete only when every row and every column flag is set, 2 ×
			// m_puzzleLength in all.
			int count = 0;
			for (int i = 0; i < m_puzzleLength; i++) {
				if (m_solutions_row [i])
					count++;
				if (m_solutions_column [i])
					count++;
			}
			int total = m_puzzleLength * 2;
			if (count == total) {
				// In the tutorial, completion shows a message whose callback is FinishTutorial,
				// instead of running the result flow.
				if (m_tutorial != null) {
					m_tutorial.Complete ();
					MessageBox.ShowMessageBox (LocalizeManager.Instance.GetLocalizedText ("MESSAGE_FINISH_TUTORIAL"), "", FinishTutorial);
				} else
					EndGameAnimation ();
			}
		}
	}

	private bool CheckClickOnBoard (Vector3 worldpos, out int x, out int y)
	{
		// Converts a world point to puzzle cell coordinates, with y flipped downward. For example,
		// with width 6 and UnitSize 1, world x -0.5 gives floor(2.5) = 2. Cells outside the width
		// or height return false.
		x = Mathf.FloorToInt (worldpos.x / GlobalConfig.UnitSize + m_totalWidth * 0.5f);
		y = m_totalHeight - 1 - Mathf.FloorToInt ((worldpos.y - boardOffset) / GlobalConfig.UnitSize);
		if (x < 0 || x >= m_totalWidth)
			return false;
		if (y < 0 || y >= m_totalHeight)
			return false;
		return true;
	}

	/// <summary>
	/// Tapping the marked cell again removes the mark and shows all pieces as possible. Tapping any
	/// other cell moves the marker there and recomputes the candidates.
	/// </summary>
	private void ClickOnBoard (int x, int y)
	{
		if (m_currentMark != null && m_currentMark.x == x && m_currentMark.y == y) {
			m_currentMark = null;
			m_boardClickObject.SetActive (false);
			for (int i = 0; i < m_pieces.Count; i++) {
				m_pieces [i].MarkPossible (true);
			}
			return;
		}
		m_currentMark = new MarkHelper ();
		m_currentMark.x = x;
		m_currentMark.y = y;
		m_currentMark.possibleNumber = new List<string> ();
		m_currentMark.numberInColumn = new List<string> ();
		m_currentMark.numberInRow = new List<string> ();
		int xoffset;
		int yoffset;
		if (GlobalConfig.UIType == 2) {
			xoffset = GlobalConfig.BoardSize / 2 - m_puzzleLength / 2;
			yoffset = GlobalConfig.TopPadding;
		} else {
			xoffset = GlobalConfig.BoardSize / 2 - m_puzzleLength / 2;
			yoffset = xoffset;
		}
		m_boardClickObject.SetActive (true);
		// x and y are puzzle coordinates, so the board offsets are added before conversion to
		// world space.
		m_boardClickObject.transform.localPosition = new Vector3 ((xoffset + x) * GlobalConfig.UnitSize, -(yoffset + y) * GlobalConfig.UnitSize, 0) + GetStockOffset ();
		UpdateMark ();
	}

	/// <summary>
	/// Rebuilds the candidates for the marked cell. It starts from "1" to the puzzle length as
	/// text, removes every value found in the cell's column or row, and records those values. Every
	/// holder then checks itself against the result.
	/// </summary>
	private void UpdateMark ()
	{
		if (m_currentMark == null)
			return;
		int x = m_currentMark.x;
		int y = m_currentMark.y;
		m_currentMark.possibleNumber.Clear ();
		m_currentMark.numberInColumn.Clear ();
		m_currentMark.numberInRow.Clear ();
		for (int i = 0; i < m_puzzleLength; i++) {
			m_currentMark.possibleNumber.Add ((i + 1).ToString ());
		}
		ArithmeticUnit[, ] board = m_gameboard;
		int xoffset;
		int yoffset;
		xoffset = GlobalConfig.BoardSize / 2 - m_puzzleLength / 2;
		yoffset = GlobalConfig.UIType == 2 ? GlobalConfig.TopPadding : xoffset;
		for (int i = 0; i < m_puzzleLength; i++) {
			if (board [x + xoffset, i + yoffset] != null) {
				if (!m_currentMark.numberInColumn.Contains (board [x + xoffset, i + yoffset].Content))
					m_currentMark.numberInColumn.Add (board [x + xoffset, i + yoffset].Content);
				if (m_currentMark.possibleNumber.Contains (board [x + xoffset, i + yoffset].Content))
					m_currentMark.possibleNumber.Remove (board [x + xoffset, i + yoffset].Content);
			}
			if (board [i + xoffset, y + yoffset] != null) {
				if (!m_currentMark.numberInRow.Contains (board [i + xoffset, y + yoffset].Content))
					m_currentMark.numberInRow.Add (board [i + xoffset, y + yoffset].Content);
				if (m_currentMark.possibleNumber.Contains (board [i + xoffset, y + yoffset].Content))
					m_currentMark.possibleNumber.Remove (board [i + xoffset, y + yoffset].Content);
			}
		}
		ControlPieces[] cps = FindObjectsOfType<ControlPieces> ();
		for (int i = 0; i < cps.Length; i++) {
			cps [i].CheckPossibility (m_currentMark);
		}
	}

	private void TouchDown (Vector3 pos)
	{
		// Touches are ignored while a dialog or message box is open.
		if (DialogBox.IsDialogBoxShown () || MessageBox.IsMessageBoxShown ())
			return;
		if (m_gameStateFSM.ActiveStateName == "GamePlay") {
			m_lastPos = pos;
			Ray ray = CameraManager.Instance.GameplayCamera.ScreenPointToRay (pos);
			RaycastHit hit;
			bool bHit = Physics.Raycast (ray, out hit);
			if (!bHit) {
				// When the direct ray misses, a sphere is cast from a ray shifted 20 pixels left
				// and up, with a radius equal to the distance between the two ray origins, which
				// gives a more forgiving hit area.
				Ray ray2 = Camera.main.ScreenPointToRay (pos - new Vector3 (20, -20f, 0));
				float dist = (ray.origin - ray2.origin).magnitude;
				bHit = Physics.SphereCast (ray2, dist, out hit);
			}
			if (bHit && hit.collider != null) {
				m_draggingObject = hit.collider.transform.root.gameObject.GetComponent<ControlPieces> ();
				// Locked holders cannot be picked up, so the touch pans the camera instead.
				if (m_draggingObject != null && m_draggingObject.Locked)
					m_draggingObject = null;
				if (m_draggingObject != null) {
					m_draggingObject.BeforeDrag (ray.origin);
					if (autoCheckError) {
						ClearConflict ();
						CheckConflict ();
					}
				}
			}
			// The drag target starts at the holder's position, or at the camera's position when
			// the touch pans the view.
			m_bTouchDown = true;
			if (m_draggingObject != null) {
				SoundManager.Instance.PlayOneShot ("PieceUp");
				m_targetPos = m_draggingObject.transform.position;
			} else
				m_targetPos = Camera.main.transform.localPosition;

		}
	}

	/// <summary>
	/// Drops the dragged holder. It snaps to the last target, rounds its position relative to the
	/// stock origin to a cell, and places it there. It then refreshes conflicts, candidates and the
	/// effect, saves progress, and checks for completion.
	/// </summary>
	private void TouchUp (Vector3 pos)
	{
		if (DialogBox.IsDialogBoxShown () || MessageBox.IsMessageBoxShown ())
			return;
		if (m_gameStateFSM.ActiveStateName == "GamePlay") {
			if (!m_bTouchDown)
				return;
			if (m_draggingObject != null) {
				SoundManager.Instance.PlayOneShot ("PieceDrop");
				m_draggingObject.transform.position = m_targetPos;
				Vector3 pp = m_draggingObject.transform.localPosition;
				pp -= GetStockOffset ();
				// For example, a local offset of (2.4, -3.6) with UnitSize 1 rounds to cell (2,
				// 4).
				int xpos = Mathf.RoundToInt (pp.x / GlobalConfig.UnitSize);
				int ypos = Mathf.RoundToInt (-pp.y / GlobalConfig.UnitSize);
				// The match object is set only around SetPosition, so JoinPieces can measure
				// effect distances from this holder during the placement.
				SetMatchObject (m_draggingObject);
				m_draggingObject.SetPosition (xpos, ypos);
				if (autoCheckError) {
					ClearConflict ();
					CheckConflict ();
				}
				UpdateMark ();
				if (m_draggingObject != null)
					m_draggingObject.PlayMatchEffect ();
                
				m_draggingObject = null;
				SetMatchObject (null);
                
				// Progress is saved after every drop until the game is marked finished.
				if (!m_gamefinished)
					m_dataManager.SaveLevel (m_currentDifficulty, m_currentLevelInfo, m_gameplayTime, m_useHint);
				if (autoLink) {
					UpdateConnection ();
				} else {
					// Without autoLink, the whole-board position check decides completion.
					if (ValidateWholeBoard ()) {
						GameComplete ();
					}
				}
                // A full grid with no repeats in any row, column or region also counts as solved,
                // even when the pieces are not in the generated layout.
                if (!m_gamefinished && CheckAlternateSolution()) {
                    GameComplete();
                }
				if (m_gamefinished && autoCheckError)
					ClearConflict ();
			}
			m_bTouchDown = false;
		}
	}

	/// <summary>
	/// Merges every active holder into one holder at the top-left, as JoinPieces does, then draws
	/// the connections and runs the end of the game.
	/// </summary>
	private void GameComplete ()
	{
		ControlPieces[] cplist = FindObjectsOfType<ControlPieces> ();
		GameObject newBlock = new GameObject ("ControlPiece");
		ControlPieces newcp = newBlock.AddComponent<ControlPieces> ();
		int minx = GlobalConfig.BoardSize;
		int miny = GlobalConfig.BoardSize;
		bool locked = false;
		for (int i = 0; i < cplist.Length; i++) {
			if (cplist [i].XPos < minx)
				minx = cplist [i].XPos;
			if (cplist [i].YPos < miny)
				miny = cplist [i].YPos;
			if (cplist [i].Locked)
				locked = true;
		}
		for (int j = 0; j < cplist.Length; j++) {
			int count = cplist [j].transform.childCount;
			for (int i = 0; i < count; i++) {
				Transform tf = cplist [j].transform.GetChild (0);
				LogicPiece lp = tf.GetComponent<LogicPiece> ();
				if (lp != null) {
					int xpos = lp.XPos + cplist [j].XPos - minx;
					int ypos = lp.YPos + cplist [j].YPos - miny;
					newcp.AddPiece (lp, xpos, ypos);
				}
			}
			Destroy (cplist [j].gameObject);
		}
		newcp.SetPositionDirectly (minx, miny);
		newcp.Locked = locked;
		
		int pieceCount = newcp.transform.childCount;
		for (int i = 0; i < pieceCount; i++) {
			Transform tf = newcp.transform.GetChild (i);
			LogicPiece lp = tf.GetComponent<LogicPiece> ();
			if (lp != null) {
				lp.JoinPiece ();
			}
		}
		UpdateConnection ();
		EndGameAnimation ();
	}

	private void TouchMove (Vector3 pos)
	{
		if (DialogBox.IsDialogBoxShown () || MessageBox.IsMessageBoxShown ()) {
			return;
		}
		if (m_gameStateFSM.ActiveStateName == "GamePlay") {
			if (!m_bTouchDown)
				return;
			Vector3 worldA = CameraManager.Instance.GameplayCamera.ScreenToWorldPoint (m_lastPos);
			Vector3 worldB = CameraManager.Instance.GameplayCamera.ScreenToWorldPoint (pos);
			if (m_draggingObject != null) {
				// A dragged holder follows the finger's world movement, while an empty drag moves
				// the camera the opposite way so the board moves with the finger.
				m_targetPos += (worldB - worldA);
			} else {
				m_targetPos += (worldA - worldB);
			}
			m_lastPos = pos;
		}
	}

	private void TouchHold (Vector3 pos)
	{
		if (DialogBox.IsDialogBoxShown () || MessageBox.IsMessageBoxShown ())
			return;
		if (m_bTouchDown && m_gameStateFSM.ActiveStateName == "GamePlay") {
			if (m_draggingObject != null) {
				// Eases x and y separately with SmoothDamp, keeping z so the holder stays on its
				// layer.
				m_draggingObject.transform.position = 
                    new Vector3 (Mathf.SmoothDamp (m_draggingObject.transform.position.x, m_targetPos.x, ref xVelocity, smoothTime), 
				             Mathf.SmoothDamp (m_draggingObject.transform.position.y, m_targetPos.y, ref yVelocity, smoothTime), 
				             m_draggingObject.transform.position.z);
			} else {
                CameraManager.Instance.MoveCameraToward(m_targetPos);
			}
		}
	}

	/// <summary>
	/// Button index i sends number i + 1 to every piece. A button that is not in
	/// numberHelperButtons does nothing.
	/// </summary>
	public void OnNumberHintToggled (ToggleButton obj, bool on)
	{
		if (m_gameStateFSM.ActiveStateName != "GamePlay")
			return;
		SoundManager.Instance.PlayOneShot ("NumberButtonPressed");
		for (int i = 0; i < numberHelperButtons.Length; i++) {
			if (obj == numberHelperButtons [i]) {
				for (int j = 0; j < m_pieces.Count; j++) {
					m_pieces [j].NumberHint (i + 1, on);
				}
				break;
			}
		}
	}

	public void ClearConflict ()
	{
        // Only the puzzle square is cleared. Cells outside it keep any conflict mark.
        int xoffset = GlobalConfig.BoardSize / 2 - m_puzzleLength / 2;
        int yoffset = GlobalConfig.UIType == 2 ? GlobalConfig.TopPadding : xoffset;
        for (int i = 0; i < m_puzzleLength; i++) {
            for (int j = 0; j < m_puzzleLength; j++) {
                if (m_gameboard[i + xoffset, j + yoffset] != null)
                    m_gameboard[i + xoffset, j + yoffset].ClearConflict();
            }
        }
	}

	/// <summary>
	/// Marks conflicts in three passes over the puzzle square: columns, rows and regions. A cell
	/// whose number is a given number placed elsewhere in that line is marked and skips the
	/// duplicate test. Otherwise each repeat marks both itself and the first cell seen with that
	/// number.
	/// </summary>
	public void CheckConflict ()
	{
        int xoffset = GlobalConfig.BoardSize / 2 - m_puzzleLength / 2;
        int yoffset = GlobalConfig.UIType == 2 ? GlobalConfig.TopPadding : xoffset;
        Dictionary<string, ArithmeticUnit> counter = new Dictionary<string, ArithmeticUnit>();
        for (int i = 0; i < m_puzzleLength; i++) {
            counter.Clear();
            for (int j = 0; j < m_puzzleLength; j++) {
                if (m_gameboard[i + xoffset, j + yoffset] != null) {
                    if (m_initNumberOnColumns != null && 
                        m_initNumberOnColumns[i].ContainsKey(m_gameboard[i + xoffset, j + yoffset].Content) &&
                        m_initNumberOnColumns[i][m_gameboard[i + xoffset, j + yoffset].Content] != j) {
                        m_gameboard[i + xoffset, j + yoffset].SetConflict();
                        continue;
                    }
                    if (counter.ContainsKey(m_gameboard[i + xoffset, j + yoffset].Content)) {
                        m_gameboard[i + xoffset, j + yoffset].SetConflict();
                        counter[m_gameboard[i + xoffset, j + yoffset].Content].SetConflict();
                    } else
                        counter.Add(m_gameboard[i + xoffset, j + yoffset].Content, m_gameboard[i + xoffset, j + yoffset]);
                }
            }
        }
        for (int j = 0; j < m_puzzleLength; j++) {
            counter.Clear();
            for (int i = 0; i < m_puzzleLength; i++) {
                if (m_gameboard[i + xoffset, j + yoffset] != null) {
                    if (m_initNumberOnRows != null && 
                        m_initNumberOnRows[j].ContainsKey(m_gameboard[i + xoffset, j + yoffset].Content) &&
                        m_initNumberOnRows[j][m_gameboard[i + xoffset, j + yoffset].Content] != i) {
                        m_gameboard[i + xoffset, j + yoffset].SetConflict();
                        continue;
                    }
                    if (counter.ContainsKey(m_gameboard[i + xoffset, j + yoffset].Content)) {
                        m_gameboard[i + xoffset, j + yoffset].SetConflict();
                        counter[m_gameboard[i + xoffset, j + yoffset].Content].SetConflict();
                    } else
                        counter.Add(m_gameboard[i + xoffset, j + yoffset].Content, m_gameboard[i + xoffset, j + yoffset]);
                }
            }
        }
        for (int i = 0; i < m_puzzleLength; i++) {
            // Regions are numbered row by row, with baseHeight regions across. With baseWidth 3,
            // baseHeight 2 and region 4, the start is (0 + 0 × 3, 2 × 2) = (0, 4) before the
            // offsets.
            int startX = xoffset + i % m_currentLevelInfo.baseHeight * m_currentLevelInfo.baseWidth;
            int startY = yoffset + i / m_currentLevelInfo.baseHeight * m_currentLevelInfo.baseHeight;
            int endX = startX + m_currentLevelInfo.baseWidth;
            int endY = startY + m_currentLevelInfo.baseHeight;
            counter.Clear();
            // Position of the cell inside its region, counted row by row. Empty cells advance it
            // too, so it matches the rd index stored in InitLevel.
            int order = 0;
            for (int k = startY; k < endY; k++) {
                for (int l = startX; l < endX; l++) {
                    if (m_gameboard [l, k] != null) {
                        if (m_initNumberOnRegions != null && 
                            m_initNumberOnRegions[i].ContainsKey(m_gameboard[l, k].Content) &&
                            m_initNumberOnRegions[i][m_gameboard[l, k].Content] != order) {
                            m_gameboard[l, k].SetConflict();
                            order++;
                            continue;
                        }
                        if (counter.ContainsKey(m_gameboard[l, k].Content)) {
                            m_gameboard[l, k].SetConflict();
                            counter[m_gameboard[l, k].Content].SetConflict();
                        } else
                            counter.Add(m_gameboard[l, k].Content, m_gameboard[l, k]);
                    }
                    order++;
                }
            }
        }
	}

	public void UpdateCorners ()
	{
		UpdateCorners (m_gameboard);
	}

	/// <summary>
	/// For each 2 × 2 block of occupied cells that share one root holder, marks the four corners
	/// that meet in the middle as interior, passing each unit's lock state. Once all eight link
	/// flags are set, each corner is marked Done exactly once.
	/// </summary>
	private void UpdateCorners (ArithmeticUnit[, ] board)
	{
		for (int x = 0; x < board.GetLength(0) - 1; x++) {
			for (int y = 0; y < board.GetLength(1) - 1; y++) {
				if (board [x, y] == null || board [x + 1, y] == null || board [x, y + 1] == null || board [x + 1, y + 1] == null)
					continue;
				if (!board [x, y].m_lowerRight.m_isInterior) {
					Transform findRoot = board [x, y].transform.root;
					if (findRoot != board [x + 1, y].transform.root)
						continue;
					if (findRoot != board [x, y + 1].transform.root)
						continue;
					if (findRoot != board [x + 1, y + 1].transform.root)
						continue;
					board [x, y].m_lowerRight.SetInterior (board [x, y].IsLocked ());  
					board [x + 1, y].m_lowerLeft.SetInterior (board [x + 1, y].IsLocked ());  
					board [x, y + 1].m_upperRight.SetInterior (board [x, y + 1].IsLocked ());  
					board [x + 1, y + 1].m_upperLeft.SetInterior (board [x + 1, y + 1].IsLocked ());

				}
				if (!board [x, y].m_lowerRight.m_isDone && board [x, y].m_lowerRight.m_isInterior && 
                    board [x, y].m_lowerRight.m_verticalLink && board [x, y].m_lowerRight.m_horizontalLink &&
				    board [x + 1, y].m_lowerLeft.m_verticalLink && board [x + 1, y].m_lowerLeft.m_horizontalLink &&
				    board [x, y + 1].m_upperRight.m_verticalLink && board [x, y + 1].m_upperRight.m_horizontalLink &&
                    board [x + 1, y + 1].m_upperLeft.m_verticalLink && board [x + 1, y + 1].m_upperLeft.m_horizontalLink) {
					board [x, y].m_lowerRight.Done (); 
					board [x + 1, y].m_lowerLeft.Done (); 
					board [x, y + 1].m_upperRight.Done (); 
					board [x + 1, y + 1].m_upperLeft.Done ();
				}
			}
		}
		needUpdateCorners = false;
	}

    /// <summary>
    /// Anchors at the first occupied cell in a row-by-row scan, then requires the m_puzzleLength
    /// square from there to be full, with unique values in every row, column and region. Cells
    /// outside the square are not examined.
    /// </summary>
    private bool CheckAlternateSolution() {
        bool start = false;
        int startx = 0;
        int starty = 0;
        for (int j = 0; j < GlobalConfig.BoardSize; j++) {
            for (int i = 0; i < GlobalConfig.BoardSize; i++) {
                if (m_gameboard[i, j] != null) {
                    startx = i;
                    starty = j;
                    start = true;
                    break;
                }
            }
            if (start)
                break;
        }
        int endx = startx + m_puzzleLength;
        int endy = starty + m_puzzleLength;
        // The ends are exclusive, so a grid may end on the final board index. This comparison
        // keeps every index in the loops below inside m_gameboard.
        if (endx > GlobalConfig.BoardSize)
            return false;
        if (endy > GlobalConfig.BoardSize)
            return false;
        HashSet<string> counter = new HashSet<string>();
        for (int i = starty; i < endy; i++) {
            counter.Clear();
            for (int j = startx; j < endx; j++) {
                if (m_gameboard[j, i] == null)
                    return false;
                if (counter.Contains(m_gameboard[j, i].Content))
                    return false;
                counter.Add(m_gameboard[j, i].Content);
            }
        }
        // The row pass already rejected empty cells, so this pass and the region pass can read
        // Content directly.
        for (int j = startx; j < endx; j++) {
            counter.Clear();
            for (int i = starty; i < endy; i++) {
                if (counter.Contains(m_gameboard[j, i].Content))
                    return false;
                counter.Add(m_gameboard[j, i].Content);
            }
        }
        for (int i = 0; i < m_puzzleLength; i++) {
            // Region corners use the same row-by-row numbering as CheckConflict, measured from the
            // anchor.
            int regionStartX = startx + i % m_currentLevelInfo.baseHeight * m_currentLevelInfo.baseWidth;
            int regionStartY = starty + i / m_currentLevelInfo.baseHeight * m_currentLevelInfo.baseHeight;
            int regionEndX = regionStartX + m_currentLevelInfo.baseWidth;
            int regionEndY = regionStartY + m_currentLevelInfo.baseHeight;
            counter.Clear();
            for (int k = regionStartY; k < regionEndY; k++) {
                for (int l = regionStartX; l < regionEndX; l++) {
                    if (counter.Contains(m_gameboard[l, k].Content))
                        return false;
                    counter.Add(m_gameboard[l, k].Content);
                }
            }
        }
        return true;
    }

	public RecordData GetStatisticRecord (int mode, int difficulty, bool hint)
	{
		return m_dataManager.GetStatisticRecord (mode, difficulty, hint);
	}

	/// <summary>
	/// Confirmed from the pause dialog. It drops the saved progress so the level cannot be
	/// continued, then leaves with "give up".
	/// </summary>
	private void ConfirmNewGame ()
	{
		pauseMenu.SetActive (false);
		m_dataManager.DeleteLevelProgress (m_currentDifficulty);
		scene.NewGame ();
		m_gameStateFSM.SendEvent ("give up");
		MusicManager.Instance.ChangeBGM (MusicManager.BGM.MainBGM);
	}

	public void SetMatchObject (ControlPieces cp)
	{
		m_matchObject = cp;
	}

	public bool IsInGamePlay ()
	{
		return m_gameStateFSM.ActiveStateName == "GamePlay";
	}

	/// <summary>
	/// OnRatingNow and OnNoRating both stop future prompts, and OnRatingNow also opens the rating
	/// page. OnRatingLater only postpones the prompt.
	/// </summary>
	private void OnRatingNow ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		m_dataManager.NeverRemindRatingAgain ();
		Application.OpenURL ("market://details?id=com.galrivo.seed18android");
	}

	private void OnRatingLater ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		m_dataManager.RemindLater ();
	}

	private void OnNoRating ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		m_dataManager.NeverRemindRatingAgain ();
	}

	/// <summary>
	/// Shows the rating box only when the DataManager says a reminder is due.
	/// </summary>
	public void CheckRating ()
	{
		if (m_dataManager.RemindRating ()) {
			RatingBox.ShowRatingBox (LocalizeManager.Instance.GetLocalizedText ("MESSAGE_RATING_US"), 
				LocalizeManager.Instance.GetLocalizedText ("BUTTON_RATING_YES"),
				OnRatingNow,
				LocalizeManager.Instance.GetLocalizedText ("BUTTON_RATING_NO"),
				OnNoRating,
				LocalizeManager.Instance.GetLocalizedText ("BUTTON_RATING_LATER"),
				OnRatingLater);
		}
	}

	/// <summary>
	/// Shows the hint outline once per level and sets m_useHint, which keeps the result off the
	/// leaderboard. The hint button is disabled even when the hint already exists.
	/// </summary>
	private void RevealHint ()
	{
		hintButton.interactable = false;
		if (m_hint != null)
			return;
		m_useHint = true;
		m_hint = new GameObject ("HintObjects");
		if (m_currentLevelInfo.hints != null) {
			int xoffset = GlobalConfig.BoardSize / 2 - m_puzzleLength / 2;
			int yoffset = GlobalConfig.UIType == 2 ? GlobalConfig.TopPadding : xoffset;
			for (int i = 0; i < m_currentLevelInfo.hints.Length; i++) {
				for (int j = 0; j < m_currentLevelInfo.hints[i].Count; j++) {
					int index = m_currentLevelInfo.hints [i] [j];
					GameObject newobj = Instantiate<GameObject> (Resources.Load<GameObject> ("Prefabs/hintObject"));
					newobj.transform.SetParent (m_hint.transform);
					// Hint indexes use the same column-by-column layout as given numbers. A side
					// gets a border where the neighbouring index is off the grid or belongs to
					// another hint group. For example, with height 6, index 12 is (2, 0), so its
					// top side always has a border.
					int x = index / m_totalHeight;
					int y = index % m_totalHeight;
					x += xoffset;
					y += yoffset;
					newobj.transform.localPosition = new Vector3 (x * GlobalConfig.UnitSize, -y * GlobalConfig.UnitSize, 0) + GetStockOffset ();
					HintObject ho = newobj.GetComponent<HintObject> ();
					if (ho != null) {
						bool up = index % m_totalHeight == 0 || !m_currentLevelInfo.hints [i].Contains (index - 1);
						bool down = (index + 1) % m_totalHeight == 0 || !m_currentLevelInfo.hints [i].Contains (index + 1);
						bool left = index / m_totalHeight == 0 || !m_currentLevelInfo.hints [i].Contains (index - m_totalHeight);
						bool right = index / m_totalHeight == m_totalWidth - 1 || !m_currentLevelInfo.hints [i].Contains (index + m_totalHeight);
						ho.Init (up, down, left, right);
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows the hint effect for one second, reveals the hint, and hides the effect two seconds
	/// later.
	/// </summary>
	private IEnumerator PlayHintEffect ()
	{
		if (hintEffectObject != null)
			hintEffectObject.SetActive (true);
		yield return new WaitForSeconds (1);
		RevealHint ();
		yield return new WaitForSeconds (2);
		if (hintEffectObject != null)
			hintEffectObject.SetActive (false);
	}

	public void UseHint ()
	{
		if (m_gameStateFSM.ActiveStateName != "GamePlay")
			return;
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		StartCoroutine (PlayHintEffect ());
	}

	public void PausePressed ()
	{
		if (m_gameStateFSM.ActiveStateName != "GamePlay")
			return;
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		pauseMenu.SetActive (true);
	}

	/// <summary>
	/// Saves the current level before leaving, so CheckContinue can offer it later.
	/// </summary>
	public void PauseBackToMenu ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		pauseMenu.SetActive (false);
		if (m_gameStateFSM.ActiveStateName != "GamePlay")
			return;
		m_currentMark = null;
		if (m_boardClickObject != null) {
			m_boardClickObject.SetActive (false);
			for (int i = 0; i < m_pieces.Count; i++) {
				m_pieces [i].MarkPossible (true);
			}
		}
		m_dataManager.SaveLevel (m_currentDifficulty, m_currentLevelInfo, m_gameplayTime, m_useHint);
		m_gameStateFSM.SendEvent ("give up");
		MusicManager.Instance.ChangeBGM (MusicManager.BGM.MainBGM);
	}

	public void PauseContinue ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		pauseMenu.SetActive (false);
	}

	/// <summary>
	/// Asks for confirmation first. ConfirmNewGame runs only if the player agrees.
	/// </summary>
	public void PauseNewGame ()
	{
		if (m_gameStateFSM.ActiveStateName != "GamePlay")
			return;
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		DialogBox.ShowDialogBox (LocalizeManager.Instance.GetLocalizedText ("MESSAGE_GIVEUP"),
			"", "", ConfirmNewGame, null, null);
	}

	public void PauseSetting ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		settingMenuChild.Open ();
	}

	public void NextLevel ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		MusicManager.Instance.ChangeBGM (MusicManager.BGM.MainBGM);
		m_gameStateFSM.SendEvent ("prees to continue");
	}

	public void ReturnToMenu ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		m_gameStateFSM.SendEvent ("give up");
		MusicManager.Instance.ChangeBGM (MusicManager.BGM.MainBGM);
	}

	public void ShowLeaderboard ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		if (!Social.localUser.authenticated) {
			MessageBox.ShowMessageBox (LocalizeManager.Instance.GetLocalizedText ("MESSAGE_NOTLOGIN_GOOGLEPLAYGAMES"), "", null);
			Debug.Log ("not authenticated");
			Social.localUser.Authenticate (OnAuthenticateFinished);
		} else {
			Social.ShowLeaderboardUI ();
		}
	}

	public void ShowAchievements ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		if (!Social.localUser.authenticated) {
			MessageBox.ShowMessageBox (LocalizeManager.Instance.GetLocalizedText ("MESSAGE_NOTLOGIN_GOOGLEPLAYGAMES"), "", null);
			Debug.Log ("not authenticated");
			Social.localUser.Authenticate (OnAuthenticateFinished);
		} else {
			GameAchievement.ShowAchievementUI ();
		}
	}

	public void StatsBack ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		m_gameStateFSM.SendEvent ("back to title");
	}

	public void StatsEnter ()
	{
		statsMenu.m_showDetail = false;
		statsMenu.UpdateStats ();
	}

	/// <summary>
	/// Saves the settings. During play it only closes the overlay, and anywhere else it returns to
	/// the title.
	/// </summary>
	public void SettingBack ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		m_dataManager.Save ();
		if (m_gameStateFSM.ActiveStateName == "GamePlay") {
			settingMenuChild.Close ();
		} else {
			m_gameStateFSM.SendEvent ("back to title");
		}
	}

	/// <summary>
	/// Loads the tutorial prefab. If it has no Tutorial component, it is destroyed and nothing else
	/// happens. Otherwise the curtains close and EnterTutorial continues once they have finished.
	/// </summary>
	public void LoadTutorial ()
	{
		GameObject go = Instantiate<GameObject> (Resources.Load<GameObject> ("Prefabs/Tutorial"));
		if (go != null) {
			m_tutorial = go.GetComponent<Tutorial> ();
		}
		if (m_tutorial == null) {
			if (go != null)
				Destroy (go);
			return;
		}
		CameraCurtains.SetTrigger ("onClose");
		StartCoroutine (EnterTutorial ());
	}

	private IEnumerator EnterTutorial ()
	{
		// Polls each frame until the curtain animator reaches "Scene Closed", so the switch
		// happens out of sight.
		while (!CameraCurtains.GetCurrentAnimatorStateInfo(0).IsName("Scene Closed"))
        {
			yield return null;
		}
		CameraManager.Instance.GameplayCamera.rect = new Rect (0, 0, 1, 1);
		LoadTutorialLevel ();
	}

	/// <summary>
	/// The tutorial level is read from a JSON resource with Json.NET. Because m_tutorial is set,
	/// LoadLevelInternal hands the pieces to the tutorial instead of the FSM.
	/// </summary>
	private void LoadTutorialLevel ()
	{
		TextAsset tutorialJSON = Resources.Load<TextAsset> ("tutorial");
		LevelInfo info = JsonConvert.DeserializeObject<LevelInfo> (tutorialJSON.text);
		StartCoroutine (LoadLevelInternal (info));
	}

	/// <summary>
	/// Waits until the curtains are closed. It then restores the gameplay viewport with a 5% strip
	/// at the bottom, removes the tutorial, clears the grid and switches back to the cutscene
	/// camera. After one frame it reopens the curtains and returns to the title.
	/// </summary>
	private IEnumerator TutorialBackToTitle ()
	{
		while (!CameraCurtains.GetCurrentAnimatorStateInfo(0).IsName("Scene Closed"))
        {
			yield return null;
		}
		CameraManager.Instance.GameplayCamera.rect = new Rect (0, 0.05f, 1, 0.95f);
		m_tutorial.DeInit ();
		Destroy (m_tutorial.gameObject);
		m_tutorial = null;
		for (int i = 0; i < GlobalConfig.BoardSize; i++) {
			for (int j = 0; j < GlobalConfig.BoardSize; j++) {
				m_gameboard [i, j] = null;
			}
		}
		CameraManager.Instance.CutsceneCamera.gameObject.SetActive (true);
		CameraManager.Instance.GameplayCamera.gameObject.SetActive (false);
		yield return null;
		MusicManager.Instance.ChangeBGM (MusicManager.BGM.MainBGM);
		CameraCurtains.SetTrigger ("onOpen");
		m_gameStateFSM.SendEvent ("back to title");
	}

	public void FinishTutorial ()
	{
		CameraCurtains.SetTrigger ("onClose");
		StartCoroutine (TutorialBackToTitle ());
	}

    /// <summary>
    /// The level-selection tutorial is shown only until it has been confirmed once. Otherwise the
    /// flow goes straight to scene.CheckContinue.
    /// </summary>
    public void ShowLevelSelectionTutorial()
    {
        if (!m_dataManager.IsLevelSelectionTutorialDisplayed())
        {
            m_levelSelectionTutorial = Instantiate(Resources.Load<GameObject>("UI/Prefab/Menu/LevelTMenu"));
            if (m_levelSelectionTutorial != null) {
                Button okButton = m_levelSelectionTutorial.GetComponentInChildren<Button>();
                okButton.onClick.AddListener(OnConfirmLevelSelectionTutorial);
            }
        } else scene.CheckContinue (true);
    }

	public void OnConfirmLevelSelectionTutorial ()
	{
		scene.CheckContinue (true);
		if (m_levelSelectionTutorial)
			Destroy (m_levelSelectionTutorial);
		m_dataManager.ConfirmLevelSelectionTutorial ();
	}

	/// <summary>
	/// Mode 0 and the other modes use different tutorial prefabs, each shown once per mode. If the
	/// prefab cannot be loaded, the flow continues at once.
	/// </summary>
	public void ShowModeTutorial ()
	{
		int mode = scene.GetCurrentMode ();
		if (!m_dataManager.IsModeTutorialDisplayed (mode)) {
			string path;
			if (mode == 0) {
				path = "UI/Prefab/Menu/TutorialPacaya";
			} else
				path = "UI/Prefab/Menu/TutorialObero";
			m_modeTutorial = Instantiate (Resources.Load<GameObject> (path));
			if (m_modeTutorial != null) {
				Button confirm = m_modeTutorial.GetComponentInChildren<Button> ();
				confirm.onClick.AddListener (OnConfirmModeTutorial);
				return;
			}
		}
		scene.CheckContinue (true);
	}

	public void OnConfirmModeTutorial ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
		scene.CheckContinue (true);
		if (m_modeTutorial != null) {
			PopupMenu popup = m_modeTutorial.GetComponentInChildren<PopupMenu> ();
			if (popup != null)
				popup.Close ();
			Destroy (m_modeTutorial);
		}
		m_dataManager.ConfirmModeTutorial (scene.GetCurrentMode ());
	}

	public void PlayButtonClickSound ()
	{
		SoundManager.Instance.PlayOneShot ("ButtonPressed");
	}

	/// <summary>
	/// Renders the share camera once into shareTexture and copies a 512 × 512 area through
	/// RenderTexture.active, restoring the previous active texture. It writes the PNG to the
	/// temporary cache and passes the file path with the localized text to an Android Java method.
	/// </summary>
	public void ShareToFriend ()
	{
		SoundManager.Instance.PlayOneShot ("Share");
		shareCamera.gameObject.SetActive (true);
		shareCamera.Render ();
		shareCamera.gameObject.SetActive (false);
		string screenshotfile = System.IO.Path.Combine (Application.temporaryCachePath, "screencapture.png");
		Texture2D screenShot = new Texture2D (512, 512, TextureFormat.RGB24, false);
		RenderTexture oldActiveTexture = RenderTexture.active;
		RenderTexture.active = shareTexture;
		screenShot.ReadPixels (new Rect (0, 0, 512, 512), 0, 0);
		RenderTexture.active = oldActiveTexture;
		byte[] bytes = screenShot.EncodeToPNG ();
		Destroy (screenShot);
		File.WriteAllBytes (screenshotfile, bytes);
		string title = LocalizeManager.Instance.GetLocalizedText ("SHARE_TITLE");
		string body = LocalizeManager.Instance.GetLocalizedText ("SHARE_BODY_ANDROID");
		using AndroidJavaClass sharePlugin = new AndroidJavaClass ("com.galrivo.seed18android.Seed18Activity");
		using AndroidJavaObject context = sharePlugin.GetStatic<AndroidJavaObject> ("context");
		context.Call ("sendMail", "Sudoku Jumble Send Message...", null, title, body, screenshotfile);
	}

	void OnGUI ()
	{
	}

    /// <summary>
    /// Candidate state for the marked cell. x and y are puzzle coordinates, possibleNumber holds
    /// the numbers still allowed, and the two lists hold the numbers already present in the cell's
    /// row and column.
    /// </summary>
    public class MarkHelper {
        public int x, y;
        public List<string> possibleNumber;
        public List<string> numberInRow;
        public List<string> numberInColumn;
    }
}
