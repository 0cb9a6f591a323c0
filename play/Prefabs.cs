/*
 * Builds in code the prefabs that the game's scripts load by Resources path, so a path lookup
 * finds a factory instead of an asset. RegisterPrefabs maps each path to a factory, and
 * Stage.Build calls it before the scene is built. Each factory starts from Prefab, then adds
 * components and named children with the Child, Label and Button helpers, and stores them in the
 * script fields that the scripts read. Larger builds such as the board tile and the tutorial have
 * their own methods. None of them set layout, only structure and wiring.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prefabs that the scripts load from Resources, built in code. Each factory returns an inactive
/// copy; Instantiate activates it.
/// </summary>
public partial class Stage
{
	/// <summary>
	/// The shared starting point of every factory: a bare, inactive object with the given name.
	/// </summary>
	static GameObject Prefab(string name)
	{
		GameObject go = new GameObject(name);
		// Deactivated before anything is added, so every component and field below is in place
		// before any of the prefab's scripts wake on Instantiate.
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// Each registration is a path paired with a factory; the factory runs when that path is
	/// loaded, not here.
	/// </summary>
	static void RegisterPrefabs()
	{
		Resources.RegisterPrefab("Prefabs/ArithmeticUnit", ArithmeticUnitPrefab);
		Resources.RegisterPrefab("Prefabs/UnitHint", () => {
			GameObject go = Prefab("UnitHint");
			go.AddComponent<SpriteRenderer>();
			return go;
		});
		Resources.RegisterPrefab("Prefabs/hintObject", () => {
			GameObject go = Prefab("hintObject");
			HintObject hint = go.AddComponent<HintObject>();
			hint.upperBorder = Child(go, "Up").AddComponent<TPHelper>();
			hint.lowerBorder = Child(go, "Down").AddComponent<TPHelper>();
			hint.leftBorder = Child(go, "Left").AddComponent<TPHelper>();
			hint.rightBorder = Child(go, "Right").AddComponent<TPHelper>();
			return go;
		});
		Resources.RegisterPrefab("Pieces/NumOverlay", () => {
			GameObject go = Prefab("NumOverlay");
			InitNumObject number = go.AddComponent<InitNumObject>();
			number.numberSprite = Child(go, "Number").AddComponent<SpriteRenderer>();
			number.numberSpriteFull = Child(go, "Full").AddComponent<SpriteRenderer>();
			return go;
		});
		// Burst and LightBeam get the same factory: a particle system plus a DestroyTimer.
		foreach (string effect in new[] { "Burst", "LightBeam" }) {
			// The lambda captures this per-iteration name, so each path builds an object named
			// after its own effect.
			string name = effect;
			Resources.RegisterPrefab("UI/Effect/" + name, () => {
				GameObject go = Prefab(name);
				go.AddComponent<ParticleSystem>();
				go.AddComponent<DestroyTimer>();
				return go;
			});
		}
		// One text prefab per entry of GlobalConfig.DIFFICULTY, under "UI/Prefab/TextLevel/" plus
		// that entry.
		foreach (string level in GlobalConfig.DIFFICULTY) {
			string name = level;
			Resources.RegisterPrefab("UI/Prefab/TextLevel/" + name, () => {
				GameObject go = Prefab(name);
				go.AddComponent<RectTransform>();
				// The localization key is the entry upper-cased; an entry "Hard" would give
				// "UI_LEVEL_HARD".
				go.AddComponent<LocalizedText>().ContentID = "UI_LEVEL_" + name.ToUpper();
				return go;
			});
		}
		Resources.RegisterPrefab("UI/Prefab/Menu/LevelTMenu", () => {
			GameObject go = Prefab("LevelTMenu");
			Label(go, "Text", "UI_TUTORIAL_LEVEL_SELECT");
			// The OK button's own listener is empty; it only gives the menu a clickable confirm
			// with a localized label.
			Button(go, "OK", () => { }, "BUTTON_CONFIRM");
			return go;
		});
		// Both mode tutorials share one layout and differ only in object name and text key.
		Resources.RegisterPrefab("UI/Prefab/Menu/TutorialPacaya", () => ModeTutorialPrefab("TutorialPacaya", "UI_TUTORIAL_MODE_FIXED"));
		Resources.RegisterPrefab("UI/Prefab/Menu/TutorialObero", () => ModeTutorialPrefab("TutorialObero", "UI_TUTORIAL_MODE_UNIT"));
		Resources.RegisterPrefab("Prefabs/MessageBox", () => {
			GameObject go = Prefab("MessageBox");
			MessageBox box = go.AddComponent<MessageBox>();
			box.message = Label(go, "Message");
			// MessageBox gets an OK button with an empty listener; its behaviour comes from what
			// MessageBox attaches.
			box.buttonOk = Button(go, "OK", () => { });
			return go;
		});
		Resources.RegisterPrefab("Prefabs/DialogBox", () => {
			GameObject go = Prefab("DialogBox");
			DialogBox box = go.AddComponent<DialogBox>();
			box.message = Label(go, "Message");
			box.buttonConfirm = Button(go, "Confirm", () => { });
			// Child 0 of a button is always the "Label" that Button creates first, so this reads
			// the confirm button's own Text; the Icon is added afterwards and sits at index 1.
			box.textConfirm = box.buttonConfirm.transform.GetChild(0).GetComponent<Text>();
			box.imgConfirm = Child(box.buttonConfirm.gameObject, "Icon").AddComponent<Image>();
			box.buttonCancel = Button(go, "Cancel", () => { });
			box.textCancel = box.buttonCancel.transform.GetChild(0).GetComponent<Text>();
			box.imgCancel = Child(box.buttonCancel.gameObject, "Icon").AddComponent<Image>();
			box.buttonClose = Button(go, "Close", () => { });
			// The close button exists for DialogBox's field but starts hidden.
			box.buttonClose.gameObject.SetActive(false);
			return go;
		});
		// RatingBox gets three answer buttons, each with its label Text taken from child 0 as in
		// DialogBox.
		Resources.RegisterPrefab("Prefabs/RateMenu", () => {
			GameObject go = Prefab("RateMenu");
			RatingBox box = go.AddComponent<RatingBox>();
			box.message = Label(go, "Message");
			box.buttonConfirm = Button(go, "Yes", () => { });
			box.textConfirm = box.buttonConfirm.transform.GetChild(0).GetComponent<Text>();
			box.buttonCancel = Button(go, "No", () => { });
			box.textCancel = box.buttonCancel.transform.GetChild(0).GetComponent<Text>();
			box.buttonLater = Button(go, "Later", () => { });
			box.textLater = box.buttonLater.transform.GetChild(0).GetComponent<Text>();
			return go;
		});
		Resources.RegisterPrefab("Prefabs/Tutorial", TutorialPrefab);
	}

	/// <summary>
	/// Wraps the text and OK button in a PopupMenu child named "Panel", so the popup's animator
	/// clips open and close the content while the root stays the prefab.
	/// </summary>
	static GameObject ModeTutorialPrefab(string name, string contentId)
	{
		GameObject go = Prefab(name);
		PopupMenu panel = Popup(go, "Panel");
		Label(panel.gameObject, "Text", contentId);
		Button(panel.gameObject, "OK", () => { }, "BUTTON_CONFIRM");
		return go;
	}

	// A board tile: background, four edges with particles, four corners, the digit and the blink
	// mask; the collider is what a touch hits.
	static GameObject ArithmeticUnitPrefab()
	{
		GameObject go = Prefab("ArithmeticUnit");
		go.AddComponent<BoxCollider>();
		ArithmeticUnit unit = go.AddComponent<ArithmeticUnit>();
		unit.m_background = Child(go, "Background");
		unit.m_background.AddComponent<TPHelper>();
		unit.m_background.AddComponent<UnitBackground>();
		// Each edge is a child with a TPHelper and a "Particles" grandchild that holds its
		// particle system.
		Func<string, GameObject> edge = name => {
			GameObject e = Child(go, name);
			e.AddComponent<TPHelper>();
			Child(e, "Particles").AddComponent<ParticleSystem>();
			return e;
		};
		unit.m_upperEdge = edge("UpperEdge");
		unit.m_lowerEdge = edge("LowerEdge");
		unit.m_leftEdge = edge("LeftEdge");
		unit.m_rightEdge = edge("RightEdge");
		// Each corner is a child with a TPHelper; the UnitCorner component is what goes into the
		// unit's field.
		Func<string, UnitCorner> corner = name => {
			GameObject c = Child(go, name);
			c.AddComponent<TPHelper>();
			return c.AddComponent<UnitCorner>();
		};
		unit.m_upperLeft = corner("UpperLeft");
		unit.m_upperRight = corner("UpperRight");
		unit.m_lowerLeft = corner("LowerLeft");
		unit.m_lowerRight = corner("LowerRight");
		unit.m_letter = Child(go, "Letter").AddComponent<TextMesh>();
		unit.m_symbol = Child(go, "Symbol").AddComponent<SpriteRenderer>();
		unit.m_blinkMask = Child(go, "BlinkMask").AddComponent<SpriteRenderer>();
		go.AddComponent<Animator>().AddClip("OnBlink", "Blink", 0.3f, () => {
			unit.OnAnimationMiddle();
			unit.OnAnimationEnd();
		});
		return go;
	}

	static GameObject TutorialPrefab()
	{
		GameObject go = Prefab("Tutorial");
		Tutorial tutorial = go.AddComponent<Tutorial>();
		// The static pages' root starts inactive, so the page buttons under it are hidden until
		// the tutorial shows the root.
		GameObject pages = Child(go, "StaticRoot", false);
		tutorial.StaticRoot = pages;
		// Three pages keyed "UI_TUTORIAL_PAGE_1" to "_3"; only the first stays active, so page one
		// is what shows first.
		tutorial.StaticPages = new GameObject[3];
		for (int i = 0; i < 3; i++)
			tutorial.StaticPages[i] = Label(pages, "Page" + (i + 1), "UI_TUTORIAL_PAGE_" + (i + 1)).gameObject;
		tutorial.StaticPages[1].SetActive(false);
		tutorial.StaticPages[2].SetActive(false);
		tutorial.LeftButton = Button(pages, "Leave", tutorial.LeaveTutorial, "UI_BACK").gameObject;
		tutorial.RightButton1 = Button(pages, "Next", tutorial.OnButtonNext, "UI_RESULT_NEXT").gameObject;
		// The "Interactive" button shares the Next label and starts hidden; it is placed where
		// Next sits, as the tutorial's second right button.
		tutorial.RightButton2 = Button(pages, "Interactive", tutorial.OnButtonInteractive, "UI_RESULT_NEXT").gameObject;
		tutorial.RightButton2.SetActive(false);

		// The briefing's text box, whose animations tell the tutorial when a step has shown.
		GameObject ui = Child(go, "UserInterface");
		tutorial.DescUI = ui.AddComponent<TutorialUI>();
		tutorial.UserInterface = ui.AddComponent<Animator>();
		// Entering, and each of the eleven "TutorialIndex=N" steps below, plays a 0.5 s clip that
		// ends by calling the UI's OnAnimationFinish, which is how the tutorial learns a step has
		// shown.
		tutorial.UserInterface.AddClip("onMenuEnter", "Shown", 0.5f, tutorial.DescUI.OnAnimationFinish);
		for (int i = 1; i <= 11; i++)
			tutorial.UserInterface.AddClip("TutorialIndex=" + i, "Step" + i, 0.5f, tutorial.DescUI.OnAnimationFinish);
		// Exiting has no callback; nothing waits on the hide.
		tutorial.UserInterface.AddClip("onMenuExit", "Hidden", 0.5f);
		tutorial.Message = Label(ui, "Message");
		// The message label starts hidden.
		tutorial.Message.gameObject.SetActive(false);
		// The text box is a button with no text key, so its label is a plain Text; touching it
		// advances via OnTextboxTouched.
		Button(ui, "TextBox", tutorial.OnTextboxTouched);
		Button(ui, "Exit", tutorial.LeaveTutorial, "UI_BACK");
		// MoveHint gets an Animator with no clips registered here.
		tutorial.MoveHint = Child(go, "MoveHint").AddComponent<Animator>();
		// Three piece hints start inactive; the seven board hints below start active under the
		// inactive root.
		tutorial.PieceHint = new GameObject[3];
		for (int i = 0; i < 3; i++)
			tutorial.PieceHint[i] = Child(go, "PieceHint" + (i + 1), false);
		tutorial.BoardHints = new GameObject[7];
		for (int i = 0; i < 7; i++)
			tutorial.BoardHints[i] = Child(go, "BoardHint" + (i + 1));
		return go;
	}
}
