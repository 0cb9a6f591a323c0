/*
 * Plays the role of the scene file and the PlayMaker graph for a headless run of the game. Build
 * resets the engine, fixes a 720x1280 screen, registers the prefabs and builds the scene; Boot
 * then runs frames until the unit pool is ready, and Run advances time for the commands.
 * BuildScene makes each top-level object inactive through Root, fills the scripts' fields, and
 * hangs UI panels under one UI root, recording for each panel the FSM states it appears in.
 * BuildGraph then adds the states, whose entry shows exactly the panels listed for that state.
 * Only after that are the panels hidden and the roots activated, so the scripts wake with their
 * fields and graph in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalriVo;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part, which Unity's scene, prefabs and PlayMaker graph would play: builds in code the
/// objects that the scripts' fields, Resources paths and FSM states need, registers the prefabs,
/// gives GameManager's state machine its graph and each animator its clips. Nothing is laid out
/// for looks. Each object is built inactive, wired, then activated, as scene loading does.
/// </summary>
public partial class Stage
{
	/// <summary>
	/// Every frame advances the engine by 1/30 s; Run(1f) therefore steps about 30 frames, and
	/// Boot's 300-frame cap is about ten seconds.
	/// </summary>
	public const float FrameTime = 1f / 30f;
	/// <summary>
	/// Index order matters: position i is the level number passed to SelectLevel, the StatsItem
	/// difficulty and the order of ResultMenu's difficulty labels.
	/// </summary>
	static readonly string[] Levels = { "EASY", "NORMAL", "HARD", "EXPERT", "MASTER" };
	/// <summary>
	/// Each name becomes a child of the SoundManager with its own AudioSource; "CorrectAnswer" is
	/// the one the result animation plays.
	/// </summary>
	static readonly string[] Sounds = { "ButtonPressed", "CorrectAnswer", "NumberButtonPressed", "PieceDrop", "PieceEnter", "PieceUp", "Share", "SettingToggled", "TutorialNext" };

	public GameManager Game;
	public PlayMakerFSM Fsm;
	public Scene Scene;
	public CameraManager Cameras;
	public SoundManager Sound;
	public MusicManager Music;
	/// <summary>
	/// The UI root; PanelOf in Commands stops climbing at it, so its direct children count as
	/// panels.
	/// </summary>
	GameObject m_ui;
	/// <summary>
	/// Every object made by Root, activated at the end of BuildScene; objects removed from it stay
	/// inactive.
	/// </summary>
	readonly List<GameObject> m_roots = new List<GameObject>();
	/// <summary>
	/// Each panel and the FSM state names in which it is shown, read by ShowPanels.
	/// </summary>
	readonly Dictionary<GameObject, string[]> m_panels = new Dictionary<GameObject, string[]>();

	/// <summary>A fresh start, the prefabs registered and the scene built and activated.</summary>
	public static Stage Build()
	{
		// Clears the engine first, so a second Build does not see objects or prefabs from an
		// earlier one.
		Engine.Reset();
		// These sizes turn viewport points into pixels in CellToScreen; with the gameplay camera's
		// rect, viewport y 0 lands at 0.05 × 1280 = 64 px.
		Screen.width = 720;
		Screen.height = 1280;
		// Registered before the scene exists, so scripts that load prefabs while waking find them.
		RegisterPrefabs();
		Stage stage = new Stage();
		stage.BuildScene();
		return stage;
	}

	/// <summary>Runs frames until the unit pool that levels draw from is ready.</summary>
	public void Boot()
	{
		// Stops at 300 frames even if the pool is never ready; Boot then returns without reporting
		// it.
		for (int i = 0; i < 300 && !ArithmeticUnit.IsPoolReady(); i++)
			Engine.RunFrame(FrameTime);
	}

	public void Run(float seconds)
	{
		// Adds FrameTime until the sum reaches seconds, so zero or a negative value runs no frame,
		// and float rounding can add one.
		for (float t = 0f; t < seconds; t += FrameTime)
			Engine.RunFrame(FrameTime);
	}

	/// <summary>
	/// A top-level object, inactive and recorded so BuildScene can activate all roots together at
	/// the end.
	/// </summary>
	GameObject Root(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		m_roots.Add(go);
		return go;
	}

	/// <summary>
	/// False keeps the child's transform as made rather than adjusted to the parent; a child marked
	/// active still stays asleep while its root is inactive.
	/// </summary>
	static GameObject Child(GameObject parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}

	/// <summary>
	/// Without a key, a plain Text is added and returned; with one, only LocalizedText is added and
	/// the Text is looked up afterwards, so the result comes from what LocalizedText brings.
	/// </summary>
	static Text Label(GameObject parent, string name, string contentId = null)
	{
		GameObject go = Child(parent, name);
		if (contentId == null)
			return go.AddComponent<Text>();
		go.AddComponent<LocalizedText>().ContentID = contentId;
		return go.GetComponent<Text>();
	}

	/// <summary>
	/// The "Label" is the button's first child; Ui, DialogBox, RatingBox, the number toggles and
	/// the language button all read it with GetChild(0), so nothing may be inserted before it.
	/// </summary>
	static Button Button(GameObject parent, string name, Action onClick, string contentId = null)
	{
		GameObject go = Child(parent, name);
		Button button = go.AddComponent<Button>();
		button.onClick.AddListener(onClick);
		Label(go, "Label", contentId);
		return button;
	}

	// The popup sits under a container that Open activates and OnClosed hides; its animator
	// opens it when enabled and closes it on "close".
	static PopupMenu Popup(GameObject container, string name)
	{
		// The Animator is fetched, not added: it comes with PopupMenu. Enabling plays "Open" and
		// then calls OnOpen; the "close" trigger plays "Closed" and then calls OnClosed.
		PopupMenu popup = Child(container, name).AddComponent<PopupMenu>();
		Animator anim = popup.GetComponent<Animator>();
		anim.AddClip(Animator.OnEnabled, "Open", 0.5f, popup.OnOpen);
		anim.AddClip("close", "Closed", 0.5f, popup.OnClosed);
		return popup;
	}

	void Panel(GameObject panel, params string[] states)
	{
		m_panels[panel] = states;
	}

	void BuildScene()
	{
		// One object carries GameManager, its PlayMakerFSM and GlobalConfig, so they wake
		// together.
		GameObject gmObject = Root("GameManager");
		Game = gmObject.AddComponent<GameManager>();
		Fsm = gmObject.AddComponent<PlayMakerFSM>();
		gmObject.AddComponent<GlobalConfig>();

		GameObject soundObject = Root("SoundManager");
		Sound = soundObject.AddComponent<SoundManager>();
		foreach (string s in Sounds)
			Child(soundObject, s).AddComponent<AudioSource>();
		GameObject musicObject = Root("MusicManager");
		musicObject.AddComponent<AudioSource>();
		Music = musicObject.AddComponent<MusicManager>();
		Root("LocalizeManager").AddComponent<LocalizeManager>();
		Root("SpriteAtlasLoader").AddComponent<SpriteAtlasLoader>().atlasFiles = new[] { "UI/Atlas/Gameplay" };

		// The cameras' local positions are board coordinates, so their group moves with the board.
		GameObject stock = Root("StockOffsetObject");
		GameObject group = Child(stock, "CameraGroup");
		Camera gameplay = Child(group, "GameplayCamera").AddComponent<Camera>();
		gameplay.tag = "MainCamera";
		// The camera draws in the top 95% of the screen; CellToScreen uses this rect, so changing
		// it moves every drag.
		gameplay.rect = new Rect(0, 0.05f, 1, 0.95f);
		gameplay.transform.localPosition = new Vector3(0, 0, -20);
		// Starts inactive and in perspective, ready for the cutscene blend.
		Camera cutscene = Child(group, "CutsceneCamera", false).AddComponent<Camera>();
		cutscene.orthographic = false;
		cutscene.gameObject.AddComponent<CameraBlender>();
		Camera uiCamera = Root("UICamera").AddComponent<Camera>();
		RenderTexture shareTexture = new RenderTexture(512, 512, 24);
		GameObject shareObject = Root("ShareCamera");
		Camera shareCamera = shareObject.AddComponent<Camera>();
		shareCamera.targetTexture = shareTexture;
		// Dropped from the roots, so the share camera and the result copy under it stay inactive
		// and only render when the game turns them on.
		m_roots.Remove(shareObject);
		Cameras = Root("CameraManager").AddComponent<CameraManager>();
		Cameras.GameplayCamera = gameplay;
		Cameras.CutsceneCamera = cutscene;
		Cameras.UICamera = uiCamera;
		Cameras.CameraGroup = group;

		GameObject sceneObject = Root("Scene");
		Scene = sceneObject.AddComponent<Scene>();
		Scene.gameStateFSM = Fsm;
		Scene.puzzleDoor = sceneObject.AddComponent<PuzzleDoor>();
		Scene.puzzleDoor.board4x4 = Child(sceneObject, "Board4x4", false);
		Scene.puzzleDoor.board6x6 = Child(sceneObject, "Board6x6", false);
		Scene.puzzleDoor.board9x9 = Child(sceneObject, "Board9x9", false);
		Animator door = sceneObject.AddComponent<Animator>();
		// Each of the three door triggers plays a 2 s "Board Shown" clip, then finishes the switch
		// to the orthographic view and tells GameManager the cutscene is over.
		foreach (string trigger in new[] { "Next4", "Next6", "Next9" })
			door.AddClip(trigger, "Board Shown", 2f, () => {
				Cameras.SwitchToOrthogonalComplete();
				Game.OnCutsceneFinished();
			});
		Animator curtains = Root("CameraCurtains").AddComponent<Animator>();
		// The curtain clips only take time; no callback is attached.
		curtains.AddClip("onClose", "Scene Closed", 0.5f);
		curtains.AddClip("onOpen", "Scene Open", 0.5f);
		GameObject boardClick = Root("BoardClick");
		boardClick.AddComponent<SpriteRenderer>();
		// The board-click sprite is handed to GameManager but stays inactive.
		m_roots.Remove(boardClick);

		m_ui = Root("UI");
		// FPS and build number sit under the UI root without a Panel entry, so ShowPanels never
		// hides them.
		Label(m_ui, "FPS").gameObject.AddComponent<HUDFps>();
		Label(m_ui, "BuildNumber").gameObject.AddComponent<BuildNumber>();

		// Title
		GameObject title = Child(m_ui, "Title");
		// The title stays visible under the mode tutorial and the settings popup.
		Panel(title, "Title", "ModeTutorial", "Setting");
		// Mode 0 is the fixed mode and 1 the unit mode, matching the text keys.
		Button(title, "FixedMode", () => { Game.PlayButtonClickSound(); Scene.SelectMode(0); }, "UI_MODE_FIXED");
		Button(title, "UnitMode", () => { Game.PlayButtonClickSound(); Scene.SelectMode(1); }, "UI_MODE_UNIT");
		Button(title, "Stats", () => { Game.PlayButtonClickSound(); Fsm.SendEvent("stats"); }, "UI_STATS");
		Button(title, "Settings", () => { Game.PlayButtonClickSound(); Fsm.SendEvent("setting"); }, "UI_SETTING");
		Button(title, "Leaderboard", Game.ShowLeaderboard, "UI_LEADERBOARD");
		Button(title, "Achievements", Game.ShowAchievements, "UI_ACHIEVEMENTS");
		GameObject moreGames = Child(title, "MoreGames");
		moreGames.AddComponent<MoreGames>();
		moreGames.AddComponent<BoxCollider>();

		// Level select, with a mark on each difficulty that has a saved game
		GameObject levelSelect = Child(m_ui, "LevelSelect");
		// Level select stays up through its tutorial and while CheckContinue decides about a saved
		// game.
		Panel(levelSelect, "LevelTutorial", "LevelSelect", "CheckContinue");
		Game.levelMenuCanvas = levelSelect.AddComponent<Canvas>();
		Scene.levelPlayingMarks = new GameObject[Levels.Length];
		for (int i = 0; i < Levels.Length; i++) {
			int level = i;
			// "EASY" becomes "Easy", giving buttons "Easy" and marks "EasySaved"; these are the
			// names the click command uses.
			string name = Levels[i].Substring(0, 1) + Levels[i].Substring(1).ToLower();
			Button(levelSelect, name, () => { Game.PlayButtonClickSound(); Scene.SelectLevel(level); }, "UI_LEVEL_" + Levels[i]);
			Text mark = Label(levelSelect, name + "Saved");
			mark.text = "saved";
			// Marks start hidden; entering LevelSelect runs UpdateLevelPlayingMarks.
			mark.gameObject.SetActive(false);
			Scene.levelPlayingMarks[i] = mark.gameObject;
		}
		Button(levelSelect, "LevelBack", () => { Game.PlayButtonClickSound(); Fsm.SendEvent("back to title"); }, "UI_BACK");

		GameObject cutscenePanel = Child(m_ui, "Cutscene");
		Panel(cutscenePanel, "LoadLevel", "Cutscene");
		Button(cutscenePanel, "Skip", Game.SkipCutscene);

		// Gameplay HUD
		GameObject hud = Child(m_ui, "HUD");
		Panel(hud, "GamePlay");
		Game.gameplayCanvas = hud.AddComponent<Canvas>();
		Button(hud, "Pause", Game.PausePressed);
		Game.hintButton = Button(hud, "Hint", Game.UseHint);
		// Nine toggles for digits 1 to 9; their On and Off buttons have empty listeners, and the
		// toggle's own event reports to OnNumberHintToggled.
		Game.numberHelperButtons = new ToggleButton[9];
		for (int i = 0; i < 9; i++) {
			ToggleButton toggle = Child(hud, "Number" + (i + 1)).AddComponent<ToggleButton>();
			toggle.ButtonOn = Button(toggle.gameObject, toggle.name + "On", () => { });
			toggle.ButtonOff = Button(toggle.gameObject, toggle.name + "Off", () => { });
			// One chained assignment gives both the On and the Off label the digit i + 1.
			toggle.ButtonOn.transform.GetChild(0).GetComponent<Text>().text = toggle.ButtonOff.transform.GetChild(0).GetComponent<Text>().text = (i + 1).ToString();
			toggle.onClick = new ToggleButton.ToggleEvent();
			toggle.onClick.AddListener(Game.OnNumberHintToggled);
			Game.numberHelperButtons[i] = toggle;
		}
		Text timer = Label(hud, "Timer");
		Game.inGameTimer = timer.gameObject;
		Game.hintEffectObject = Child(hud, "HintEffect", false);

		// Not a Panel, so state changes never touch it; it starts hidden and GameManager shows it.
		GameObject pause = Child(m_ui, "PauseMenu", false);
		Game.pauseMenu = pause;
		Button(pause, "Continue", Game.PauseContinue, "UI_PAUSE_CONTINUE");
		Button(pause, "NewGame", Game.PauseNewGame, "UI_PAUSE_NEWGAME");
		Button(pause, "Menu", Game.PauseBackToMenu, "UI_PAUSE_MENU");
		Button(pause, "Setting", Game.PauseSetting, "UI_SETTING");

		// Settings, credits and language popups
		PopupMenu settings = Popup(Child(m_ui, "SettingsPopup", false), "Settings");
		// The settings container starts inactive; the Setting state opens the popup on entry and
		// closes it on exit.
		SettingMenu settingMenu = settings.gameObject.AddComponent<SettingMenu>();
		settingMenu.thisMenu = settings;
		settingMenu.musicToggle = Toggle(settings.gameObject, "Music", "UI_SETTING_MUSIC");
		settingMenu.soundToggle = Toggle(settings.gameObject, "Sound", "UI_SETTING_SOUND");
		settingMenu.timeToggle = Toggle(settings.gameObject, "Time", "UI_SETTING_TIME");
		Label(settings.gameObject, "LanguageTitle", "UI_SETTING_LANGUAGE");
		// Its label has no key, so the locale text is left for SettingMenu to fill.
		settingMenu.localeButtonText = Button(settings.gameObject, "Language", settingMenu.OnSelectLocale).transform.GetChild(0).GetComponent<Text>();
		Button(settings.gameObject, "Credits", settingMenu.OnCreditsPressed, "UI_CREDITS");
		Button(settings.gameObject, "SettingBack", Game.SettingBack, "UI_BACK");
		Game.settingMenu = settingMenu;
		Game.settingMenuChild = settings;
		settingMenu.creditsMenu = Popup(Child(m_ui, "CreditsPopup", false), "Credits");
		Label(settingMenu.creditsMenu.gameObject, "CreditsText").gameObject.AddComponent<Seed18Credits>();
		Button(settingMenu.creditsMenu.gameObject, "CreditsBack", settingMenu.OnBackFromCredits, "UI_BACK");
		settingMenu.localeMenu = Popup(Child(m_ui, "LanguagePopup", false), "Languages");
		GameObject languages = settingMenu.localeMenu.gameObject;
		Button(languages, "English", settingMenu.OnLocaleEnglish, "BUTTON_SETTING_ENGLISH");
		Button(languages, "TraditionalChinese", settingMenu.OnLocaleTC, "BUTTON_SETTING_TRADITIONAL");
		Button(languages, "SimplifiedChinese", settingMenu.OnLocaleSC, "BUTTON_SETTING_SIMPLIFIED");
		Button(languages, "Japanese", settingMenu.OnLocaleJapanese, "BUTTON_SETTING_JAPAN");
		Button(languages, "LanguageBack", settingMenu.OnExitLocale, "UI_BACK");

		// Statistics: a row per difficulty
		GameObject statsPanel = Child(m_ui, "Stats");
		// Shown only in the Stats state.
		Panel(statsPanel, "Stats");
		StatsMenu stats = statsPanel.AddComponent<StatsMenu>();
		stats.fixedMode = Button(statsPanel, "StatsFixed", stats.StatsFixedMode, "UI_MODE_FIXED");
		stats.unitMode = Button(statsPanel, "StatsUnit", stats.StatsUnitMode, "UI_MODE_UNIT");
		Button(statsPanel, "Detail", stats.OnButtonDetail);
		Button(statsPanel, "StatsBack", Game.StatsBack, "UI_BACK");
		Label(statsPanel, "BestTitle", "UI_STATS_BEST");
		Label(statsPanel, "AverageTitle", "UI_STATS_AVERAGE");
		Label(statsPanel, "WinsTitle", "UI_STATS_WINS");
		// One row per level, with Difficulty holding its index in Levels.
		for (int i = 0; i < Levels.Length; i++) {
			StatsItem item = Child(statsPanel, "Row" + (i + 1)).AddComponent<StatsItem>();
			item.Difficulty = i;
			item.TextDifficulty = Child(item.gameObject, "Difficulty").AddComponent<RectTransform>();
			item.BestTime = Label(item.gameObject, "BestTime");
			item.AverageTime = Label(item.gameObject, "AverageTime");
			item.FinishCount = Label(item.gameObject, "FinishCount");
			item.BestTimeWithHint = Label(item.gameObject, "BestTimeWithHint");
			item.AverageTimeWithHint = Label(item.gameObject, "AverageTimeWithHint");
			item.FinishCountWithHint = Label(item.gameObject, "FinishCountWithHint");
		}
		Game.statsMenu = stats;

		// Result, and the copy of it that the share camera renders
		GameObject result = Child(m_ui, "Result");
		Panel(result, "Result");
		Game.resultMenu = ResultPanel(result);
		Button(result, "Next", Game.NextLevel, "UI_RESULT_NEXT");
		Button(result, "Home", Game.ReturnToMenu, "UI_RESULT_MENU");
		Button(result, "Share", Game.ShareToFriend, "UI_SHARE");
		Child(result, "ResultSound").AddComponent<SoundAutoplayObject>();
		SoundEvent soundEvent = result.AddComponent<SoundEvent>();
		// Each time the result panel is enabled, a 1 s "Shown" clip plays, then the
		// "CorrectAnswer" sound.
		result.AddComponent<Animator>().AddClip(Animator.OnEnabled, "Shown", 1f, () => soundEvent.PlaySound("CorrectAnswer"));
		// The same layout is built a second time under the inactive share camera, for the image
		// the share camera renders.
		Game.resultShareMenu = ResultPanel(Child(shareObject, "ResultShare"));

		Game.StockOffsetObject = stock;
		Game.scene = Scene;
		Game.CameraCurtains = curtains;
		Game.m_boardClickObject = boardClick;
		Game.shareCamera = shareCamera;
		Game.shareTexture = shareTexture;
		// The graph is added before anything is activated, so the FSM has its states when
		// GameManager wakes.
		BuildGraph(door);
		// Panels are hidden first, so activating the UI root below wakes only what is not a panel;
		// the first state's entry then shows its own panels.
		foreach (GameObject panel in m_panels.Keys)
			panel.SetActive(false);
		foreach (GameObject root in m_roots)
			root.SetActive(true);
	}

	/// <summary>
	/// A Slider whose value change calls the SSSlider; the click command flips the value across
	/// 0.5, which fires this listener.
	/// </summary>
	static SSSlider Toggle(GameObject parent, string name, string contentId)
	{
		GameObject go = Child(parent, name);
		Slider slider = go.AddComponent<Slider>();
		SSSlider toggle = go.AddComponent<SSSlider>();
		toggle.Handle = Child(go, "Handle").AddComponent<Image>();
		toggle.IconOn = Child(go, "IconOn");
		toggle.IconOff = Child(go, "IconOff");
		// The new value is ignored; SSSlider reads the state itself.
		slider.onValueChanged.AddListener(value => toggle.OnValueChanged());
		Label(go, "Label", contentId);
		return toggle;
	}

	/// <summary>
	/// Shared by the visible result panel and its share copy, so both get the same fields.
	/// </summary>
	static ResultMenu ResultPanel(GameObject panel)
	{
		ResultMenu menu = panel.AddComponent<ResultMenu>();
		Label(panel, "TimeTitle", "UI_RESULT_TIME");
		menu.TextTime = Label(panel, "Time");
		Label(panel, "BestTitle", "UI_RESULT_BEST");
		menu.TextBestTime = Label(panel, "BestTime");
		Label(panel, "WinsTitle", "UI_RESULT_WINS");
		menu.TextWins = Label(panel, "Wins");
		menu.TextModes = new[] { Label(panel, "ModeFixed", "UI_MODE_FIXED").gameObject, Label(panel, "ModeUnit", "UI_MODE_UNIT").gameObject };
		menu.TextDifficulty = Levels.Select(l => Label(panel, "Level" + l, "UI_LEVEL_" + l).gameObject).ToArray();
		menu.DidUseHint = Label(panel, "HintUsed");
		Text crown = Label(panel, "Crown");
		crown.text = "crown";
		menu.CrownIcon = crown.gameObject;
		return menu;
	}

	/// <summary>
	/// A panel is active only if the state's name is in its list; entering "Setting" leaves only
	/// the title shown.
	/// </summary>
	void ShowPanels(string state)
	{
		foreach (KeyValuePair<GameObject, string[]> panel in m_panels)
			panel.Key.SetActive(panel.Value.Contains(state));
	}

	FsmState State(string name)
	{
		// The state's name is captured, so entering it runs ShowPanels for that name.
		return Fsm.AddState(name).OnEnter(() => ShowPanels(name));
	}

	// GameManager's game-state machine.
	void BuildGraph(Animator door)
	{
		FsmVariables vars = Fsm.FsmVariables;
		// Each On maps an event name to a target state; the graph's events are plain strings and
		// must match what the scripts send.
		State("Start").On("enter tutorial", "Tutorial").On("back to title", "Title");
		State("Tutorial").OnEnter(Game.LoadTutorial).On("back to title", "Title");
		State("Title").On("select mode", "ModeTutorial").On("stats", "Stats").On("setting", "Setting");
		State("ModeTutorial").OnEnter(Game.ShowModeTutorial).On("continue", "LevelTutorial");
		State("LevelTutorial").OnEnter(Game.ShowLevelSelectionTutorial).On("continue", "LevelSelect");
		State("LevelSelect").OnEnter(Scene.UpdateLevelPlayingMarks).On("select level", "CheckContinue").On("back to title", "Title");
		// CheckContinue either loads the level or, on "cancel", returns to level select.
		State("CheckContinue").OnEnter(Game.CheckContinue).On("continue", "LoadLevel").On("cancel", "LevelSelect");
		State("LoadLevel").OnEnter(Game.LoadLevel).On("load complete", "Cutscene");
		// The door trigger's name comes from the FSM string NextTriggerName; only "Next4", "Next6"
		// and "Next9" have door clips, and their end calls OnCutsceneFinished.
		State("Cutscene").OnEnter(() => {
			Cameras.SwitchToOrthogonal(1);
			door.SetTrigger(vars.GetFsmString("NextTriggerName").Value);
		}).On("cutscene complete", "GamePlay");
		FsmString timerText = vars.GetFsmString("TimerText");
		State("GamePlay")
			.Action(new ConvertSecondToString { floatVariable = vars.GetFsmFloat("GamePlayTime"), stringVariable = timerText, format = new FsmString { Value = "{1:00}:{2:00}" }, everyFrame = true })
			.Action(new ShowString { variable = timerText, text = Game.inGameTimer.GetComponent<Text>() })
			.On("give up", "Unload").On("game complete", "Result");
		State("Result").OnEnter(() => {
			// The final piece is moved to its stored position before CheckRating runs.
			vars.GetFsmGameObject("FinalPiece").Value.transform.position = vars.GetFsmVector3("FinalPiecePosition").Value;
			Game.CheckRating();
		}).On("prees to continue", "UnloadNext").On("give up", "Unload");
		// Unload and UnloadNext share one entry: back to perspective, then the zoom to the
		// cutscene view; they differ only in where "unload complete" leads.
		Action unload = () => {
			Cameras.SwitchToPerspective(1);
			Game.ZoomToCutScene();
		};
		State("Unload").OnEnter(unload).On("unload complete", "Unloaded");
		// Unloaded sends its own event on entry, so it passes straight on to CheckContinue or
		// LevelSelect.
		State("Unloaded").OnEnter(() => Fsm.SendEvent(Scene.IsNewGame() ? "new game" : "menu")).On("new game", "CheckContinue").On("menu", "LevelSelect");
		State("UnloadNext").OnEnter(unload).On("unload complete", "CheckContinue");
		State("Stats").OnEnter(Game.StatsEnter).On("back to title", "Title");
		// Entry opens the settings popup and exit closes it, whichever event leaves the state.
		State("Setting").OnEnter(Game.settingMenuChild.Open).OnExit(Game.settingMenuChild.Close).On("back to title", "Title");
	}

	/// <summary>Shows a string variable on a label each frame, as a UI binding in the graph would.</summary>
	class ShowString : FsmStateAction
	{
		public FsmString variable;
		public Text text;
		/// <summary>
		/// Entry sets the label at once, so it is right before the first update.
		/// </summary>
		public override void OnEnter() { OnUpdate(); }
		/// <summary>
		/// A null variable shows as an empty label.
		/// </summary>
		public override void OnUpdate() { text.text = variable.Value ?? ""; }
	}
}
