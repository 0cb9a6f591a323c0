/*
 * Runs a scripted tutorial on the board as a state machine over States: three static pages, text
 * briefs, then guided steps that each require dragging one slot's piece to one cell, ending in
 * free movement of slots 5 to 8. Init must run first to fill the nine-slot table that the touch
 * and piece methods index. Taps on the textbox advance the text steps, while guided steps advance
 * only from TouchUp on a correct drop. The animationFinished flag, set through the DescUI event
 * and cleared on most step changes, gates input and the return of the message.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour {

	/// <summary>
	/// Order matters: TouchDown blocks dragging while m_state &lt;= BoardBrief5, so new steps must
	/// keep their place in this sequence.
	/// </summary>
	private enum States
	{
		StaticPage1,
		StaticPage2,
		StaticPage3,
		BoardBrief1,
		BoardBrief2,
		BoardBrief3,
		BoardBrief4,
		BoardBrief5,
		HorizontalMatch1,
		HorizontalMatch2,
		HorizontalMatch3,
		VerticalMatch,
		RegionalMatch1,
		RegionalMatch2,
		RegionalMatch3,
		FreeMove,
		Finished,
	}

	public Animator MoveHint;
	public Animator UserInterface;
	public Text Message;
	public GameObject[] PieceHint;
	public TutorialUI DescUI;
	public GameObject StaticRoot;
	public GameObject[] StaticPages;
	public GameObject LeftButton, RightButton1, RightButton2;
	public GameObject[] BoardHints;

	private LogicPiece[] m_pieces;

	private bool animationFinished = false;
	private States m_state = States.StaticPage1;
	private ControlPieces m_draggingObject = null;
	/// <summary>
	/// Default and target cells per slot, indexed like m_pieces: slot 2 starts at column 17, row 11
	/// and must be dropped at column 18, row 4. Free movement checks bounds instead of these
	/// targets.
	/// </summary>
	private int[] m_defaultPosX = {15, 20, 17, 17, 17, 18, 20, 18, 15 };
	private int[] m_defaultPosY = {5, 4, 11, 11, 11, 11, 13, 13, 11};
	private int[] m_targetPosX = { 15, 20, 18, 19, 15, 15, 18, 20, 16 };
	private int[] m_targetPosY = { 5, 4, 4, 7, 8, 4, 7, 7, 6 };
	/// <summary>
	/// Last screen point, used by TouchMove for per-frame deltas and by Update to release a drag
	/// when the touches vanish.
	/// </summary>
	private Vector3 m_lastPos = Vector3.zero;
	/// <summary>
	/// World position the dragged piece is steered toward; TouchMove shifts it and TouchHold eases
	/// the piece to it.
	/// </summary>
	private Vector3 m_targetPos = Vector3.zero;
	private bool m_bTouchDown = false;
	public float smoothTime = 0.03F;
	public float xVelocity = 0.0F;
	public float yVelocity = 0.0F;

	void Start () {
		DescUI.onAnimationFinished += OnAnimationFinished;
	}

	/// <summary>
	/// Needs m_pieces from Init. Roots are gathered without duplicates, so a root shared by more
	/// than one slot is destroyed once.
	/// </summary>
	public void DeInit() {
		List<GameObject> objectList = new List<GameObject>();
		for(int i = 0; i < 9; i++) {
			m_pieces[i].DeInit();
			GameObject obj = m_pieces[i].transform.root.gameObject;
			if(obj != null) {
				if(objectList.Contains(obj) == false) {
					objectList.Add(obj);
				}
			}
		}
		foreach(var obj in objectList) {
			Destroy(obj);
		}
	}

	/// <summary>
	/// Slots 6, 7 and 8 take the pieces keyed 7, 8 and 6. A missing key between 0 and 8 throws
	/// KeyNotFoundException.
	/// </summary>
	public void Init(Dictionary<int, LogicPiece> pieces) {
		m_pieces = new LogicPiece[9];
		m_pieces[0] = pieces[0];
		m_pieces[1] = pieces[1];
		m_pieces[2] = pieces[2];
		m_pieces[3] = pieces[3];
		m_pieces[4] = pieces[4];
		m_pieces[5] = pieces[5];
		m_pieces[6] = pieces[7];
		m_pieces[7] = pieces[8];
		m_pieces[8] = pieces[6];
		// Every slot is lifted off the board until ShowPiece places it.
		for(int i = 0; i < 9; i++) {
			ControlPieces pieceController = m_pieces[i].transform.root.GetComponent<ControlPieces>();
			pieceController.BeforeDrag();
		}
		CameraManager.Instance.GameplayCamera.orthographicSize = 11.36f;
		// Centres the camera over the board: BoardSize 9 with UnitSize 1 gives x = (9 - 1) * 0.5 *
		// 1 = 4.
		CameraManager.Instance.GameplayCamera.transform.localPosition = new Vector3((GlobalConfig.BoardSize - 1) * 0.5f * GlobalConfig.UnitSize, -12.8f, -20f);
		StaticRoot.SetActive(true);
	}
	
	void Update () {
		// Step changes hide the message and clear the flag, so the message returns on the first
		// frame after the flag is set again.
		if(animationFinished && Message.gameObject.activeSelf == false) {
			Message.gameObject.SetActive(true);
		}


		// Only the first touch is read. TouchHold runs on every frame that has a touch, after the
		// phase handler, so the piece keeps easing even while the finger rests.
		if(Input.touchCount > 0) {
			int index = 0;
			if(Input.GetTouch(index).phase == TouchPhase.Began) {
				TouchDown(new Vector3(Input.GetTouch(index).position.x, 
				                      Input.GetTouch(index).position.y, 0));
			}
			else if(Input.GetTouch(index).phase == TouchPhase.Ended) {
				TouchUp(new Vector3(Input.GetTouch(index).position.x, 
				                    Input.GetTouch(index).position.y, 0));
			}
			else if(Input.GetTouch(index).phase == TouchPhase.Moved) {
				TouchMove(new Vector3(Input.GetTouch(index).position.x, 
				                      Input.GetTouch(index).position.y, 0));
			}
			TouchHold(new Vector3(Input.GetTouch(index).position.x, 
			                      Input.GetTouch(index).position.y, 0));
		}
		else if(m_bTouchDown) {
			// A touch that ends without an Ended phase, such as a cancelled one, still releases
			// the drag on the next frame with no touches.
			TouchUp(m_lastPos);
		}
	}

	/// <summary>
	/// When animations are playing or during the pages and briefs, m_bTouchDown stays false, so
	/// TouchMove and TouchUp ignore the whole gesture.
	/// </summary>
	void  TouchDown(Vector3 pos) {
		if(animationFinished == false) {
			return;
		}
		if(m_state <= States.BoardBrief5) {
			return;
		}

		m_lastPos = pos;
		int layerMask = 1 << 8;
		layerMask = ~layerMask;
		Ray ray = CameraManager.Instance.GameplayCamera.ScreenPointToRay (pos);
		RaycastHit hit;
		bool hasHit = Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask);
		if(hasHit == false) {
			// On a miss, a sphere cast along a ray 20 pixels left of and above the touch, with a
			// radius equal to the distance between the two ray origins, catches touches that land
			// just beside a piece.
			Ray ray1 = Camera.main.ScreenPointToRay (pos - new Vector3(20, -20, 0));
			float rad = (ray.origin - ray1.origin).magnitude;
			hasHit = Physics.SphereCast(ray1, rad, out hit, Mathf.Infinity, layerMask);
		}
		
		if(hasHit && hit.collider != null) {
			ControlPieces controller = hit.collider.transform.root.gameObject.GetComponent<ControlPieces>();
			// Guided steps accept only their own slot (2, 3 or 4). Free movement accepts any
			// unlocked piece in slots 5 to 8.
			switch(m_state) {
			case States.HorizontalMatch3:
				if(controller == m_pieces[2].transform.root.GetComponent<ControlPieces>()) {
					m_draggingObject = controller;
					MoveHint.SetInteger("TutIndex", 0);
				}
				break;
			case States.VerticalMatch:
				if(controller == m_pieces[3].transform.root.GetComponent<ControlPieces>()) {
					m_draggingObject = controller;
					MoveHint.SetInteger("TutIndex", 0);
				}
				break;
			case States.RegionalMatch3:
				if(controller == m_pieces[4].transform.root.GetComponent<ControlPieces>()) {
					m_draggingObject = controller;
					MoveHint.SetInteger("TutIndex", 0);
				}
				break;
			case States.FreeMove:
				if(controller != null && controller.Locked == false) {
					for(int i = 5; i < 9; i++) {
						if(controller == m_pieces[i].transform.root.GetComponent<ControlPieces>()) {
							m_draggingObject = controller;
						}
					}
				}
				break;
			}
			if(m_draggingObject != null) {
				SoundManager.Instance.PlayOneShot("PieceUp");
				m_draggingObject.BeforeDrag(ray.origin);
				// The target starts at the piece's current position, so TouchHold does not jump
				// it.
				m_targetPos = m_draggingObject.transform.position;
				if(m_state == States.FreeMove) {
					GameManager.Instance.ClearConflict();
					GameManager.Instance.CheckConflict();
				}
			}
		}
		m_bTouchDown = true;
	}

	void TouchUp(Vector3 pos) {
		if(animationFinished == false) {
			return;
		}
		if(m_bTouchDown == false) {
			return;
		}
		if(m_draggingObject != null) {
			SoundManager.Instance.PlayOneShot("PieceDrop");
			GameManager.Instance.SetMatchObject(m_draggingObject);
			// The piece snaps to the target before its cell is read, so rounding uses where the
			// finger left it rather than the lagging eased position.
			m_draggingObject.transform.position = m_targetPos;
			Vector3 offset = m_draggingObject.transform.localPosition - GameManager.Instance.GetStockOffset();
			// With UnitSize 1, an offset of (18.4, -3.6) from the stock origin gives x 18 and y 4,
			// which is slot 2's target. The y value is negated because rows count downward.
			int x = Mathf.RoundToInt(offset.x / GlobalConfig.UnitSize);
			int y = Mathf.RoundToInt(-offset.y / GlobalConfig.UnitSize);
			// A guided drop on the exact target places the piece and enters the next step. Any
			// other cell sends the piece back to its default cell and restores that step's hint
			// index.
			switch(m_state) {
			case States.HorizontalMatch3:
				if(x == m_targetPosX[2] && y == m_targetPosY[2]) {
					m_draggingObject.SetPosition(x, y);
					GameManager.Instance.UpdateConnection();
					EnterVerticalMatch();
				}
				else {
					m_draggingObject.SetPosition(m_defaultPosX[2], m_defaultPosY[2]);
					MoveHint.SetInteger("TutIndex", 1);
				}
				break;
			case States.VerticalMatch:
				if(x == m_targetPosX[3] && y == m_targetPosY[3]) {
					m_draggingObject.SetPosition(x, y);
					GameManager.Instance.UpdateConnection();
					EnterRegionalMatch();
				}
				else {
					m_draggingObject.SetPosition(m_defaultPosX[3], m_defaultPosY[3]);
					MoveHint.SetInteger("TutIndex", 2);
				}
				break;
			case States.RegionalMatch3:
				if(x == m_targetPosX[4] && y == m_targetPosY[4]) {
					m_draggingObject.SetPosition(x, y);
					GameManager.Instance.UpdateConnection();
					EnterFreeMove();
				}
				else {
					m_draggingObject.SetPosition(m_defaultPosX[4], m_defaultPosY[4]);
					MoveHint.SetInteger("TutIndex", 3);
				}
				break;
			case States.FreeMove:
				// Bounds include the piece's size: with Width 3, x 20 passes because 23 < 24,
				// while x 21 gives 24 and the piece returns to its previous XPos and YPos.
				if(x > 12 && x + m_draggingObject.Width < 24 
				   && y > 1 && y + m_draggingObject.Height < 18) {
					Debug.Log("pos: " + x + ", " + y);
					m_draggingObject.SetPosition(x, y);
					GameManager.Instance.UpdateConnection();
					GameManager.Instance.ClearConflict();
					GameManager.Instance.CheckConflict();
				}
				else {
					m_draggingObject.SetPosition(m_draggingObject.XPos, 
					                             m_draggingObject.YPos);
				}
				break;
			}
			if(m_draggingObject != null) {
				m_draggingObject.PlayMatchEffect();
			}
			m_draggingObject = null;
			GameManager.Instance.SetMatchObject(null);
		}
		m_bTouchDown = false;
	}

	/// <summary>
	/// Both screen points go through the gameplay camera. The world delta moves the target while a
	/// piece is held; with no piece held it is subtracted, and TouchDown resets the target when a
	/// drag starts.
	/// </summary>
	void  TouchMove(Vector3 pos) {
		if(animationFinished == false) {
			return;
		}
		if(m_bTouchDown == false) {
			return;
		}
		Vector3 fromPos = CameraManager.Instance.GameplayCamera.ScreenToWorldPoint (m_lastPos);
		Vector3 toPos = CameraManager.Instance.GameplayCamera.ScreenToWorldPoint (pos);
		if(m_draggingObject != null) {
			m_targetPos += (toPos - fromPos);
		}
		else {
			m_targetPos += (fromPos - toPos);
		}
		m_lastPos = pos;
	}

	/// <summary>
	/// Eases x and y separately toward the target over about smoothTime seconds, and keeps z
	/// unchanged.
	/// </summary>
	void TouchHold(Vector3 pos) {
		if(m_draggingObject != null) {
			m_draggingObject.transform.position = new Vector3(
				Mathf.SmoothDamp(m_draggingObject.transform.position.x, m_targetPos.x, ref xVelocity, smoothTime),
				Mathf.SmoothDamp(m_draggingObject.transform.position.y, m_targetPos.y, ref yVelocity, smoothTime),
				m_draggingObject.transform.position.z);
		}
	}


	/// <summary>
	/// Places a slot on its default cell. Locked pieces appear at once; the others play their entry
	/// animation and get a light-beam effect at their centre.
	/// </summary>
	void ShowPiece(int index) {
		ControlPieces pieceController = m_pieces[index].transform.root.GetComponent<ControlPieces>();
		pieceController.gameObject.SetActive(true);
		pieceController.SetPosition(m_defaultPosX[index], m_defaultPosY[index]);
		if(pieceController.Locked) {
			m_pieces[index].EnterGameImmediate();
		}
		else {
			m_pieces[index].PlayEnterGameAnimation(0);
			// XPos 17 with Width 2 gives (17 + 1 - 0.5) * UnitSize, halfway between columns 17 and
			// 18. The y value is negated because rows count downward.
			float fPosX = (pieceController.XPos + pieceController.Width * 0.5f - 0.5f) * GlobalConfig.UnitSize;
			float fPosY = (pieceController.YPos + pieceController.Height * 0.5f - 0.5f) * GlobalConfig.UnitSize;
			Vector3 targetPos = new Vector3(fPosX, -fPosY, 0) + GameManager.Instance.GetStockOffset();
			var objEf = Instantiate(Resources.Load<GameObject>("UI/Effect/LightBeam"), targetPos, Quaternion.identity);
			objEf.transform.SetParent(transform, true);
		}
	}

	/// <summary>
	/// Raised through DescUI. Scales to zero the board hint tied to the current state, then
	/// re-enables input. BoardHints 1 and 2 are each hidden in two states and shown again in
	/// between by the Enter methods.
	/// </summary>
	public void OnAnimationFinished() {
		if(m_state == States.BoardBrief2) {
			BoardHints[0].transform.localScale = Vector3.zero;
		}
		else if(m_state == States.BoardBrief3) {
			BoardHints[1].transform.localScale = Vector3.zero;
		}
		else if(m_state == States.BoardBrief4) {
			BoardHints[2].transform.localScale = Vector3.zero;
		}
		else if(m_state == States.BoardBrief5) {
			BoardHints[3].transform.localScale = Vector3.zero;
		}
		else if(m_state == States.HorizontalMatch1) {
			BoardHints[4].transform.localScale = Vector3.zero;
		}
		else if(m_state == States.HorizontalMatch2) {
			BoardHints[1].transform.localScale = Vector3.zero;
		}
		else if(m_state == States.HorizontalMatch3) {
			BoardHints[5].transform.localScale = Vector3.zero;
		}
		else if(m_state == States.RegionalMatch2) {
			BoardHints[2].transform.localScale = Vector3.zero;
		}
		else if(m_state == States.RegionalMatch3) {
			BoardHints[6].transform.localScale = Vector3.zero;
		}
		 
		animationFinished = true;
	}

	/// <summary>
	/// Each text step hides the message, swaps its text, sets the next TutorialIndex (1 to 4, 6, 7,
	/// 10, 11) and clears the flag. Taps during HorizontalMatch3, VerticalMatch, RegionalMatch3 and
	/// FreeMove do nothing; the first three advance from a correct drop.
	/// </summary>
	public void OnTextboxTouched() {
		if(animationFinished == false) {
			return;
		}
		if(m_state == States.BoardBrief1) {
			SoundManager.Instance.PlayOneShot("TutorialNext");
			Message.gameObject.SetActive(false);
			Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_1-2");
			UserInterface.SetInteger("TutorialIndex", 1);
			animationFinished = false;
			m_state = States.BoardBrief2;
		}
		else if(m_state == States.BoardBrief2) {
			SoundManager.Instance.PlayOneShot("TutorialNext");
			Message.gameObject.SetActive(false);
			Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_1-3");
			UserInterface.SetInteger("TutorialIndex", 2);
			animationFinished = false;
			m_state = States.BoardBrief3;
		}
		else if(m_state == States.BoardBrief3) {
			SoundManager.Instance.PlayOneShot("TutorialNext");
			Message.gameObject.SetActive(false);
			Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_1-4");
			UserInterface.SetInteger("TutorialIndex", 3);
			animationFinished = false;
			m_state = States.BoardBrief4;
		}
		else if(m_state == States.BoardBrief4) {
			SoundManager.Instance.PlayOneShot("TutorialNext");
			Message.gameObject.SetActive(false);
			Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_1-5");
			UserInterface.SetInteger("TutorialIndex", 4);
			animationFinished = false;
			m_state = States.BoardBrief5;
		}
		else if(m_state == States.BoardBrief5) {
			SoundManager.Instance.PlayOneShot("TutorialNext");
			EnterHorizontalMatch();
		}
		else if(m_state == States.HorizontalMatch1) {
			SoundManager.Instance.PlayOneShot("TutorialNext");
			Message.gameObject.SetActive(false);
			Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_2-2");
			UserInterface.SetInteger("TutorialIndex", 6);
			animationFinished = false;
			m_state = States.HorizontalMatch2;
		}
		else if(m_state == States.HorizontalMatch2) {
			SoundManager.Instance.PlayOneShot("TutorialNext");
			// TouchUp sets this same hint index again after a missed drop.
			MoveHint.SetInteger("TutIndex", 1);
			UserInterface.SetInteger("TutorialIndex", 7);
			Message.gameObject.SetActive(false);
			Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_2-3");
			animationFinished = false;
			m_state = States.HorizontalMatch3;
		}
		else if(m_state == States.RegionalMatch1) {
			SoundManager.Instance.PlayOneShot("TutorialNext");
			UserInterface.SetInteger("TutorialIndex", 10);
			Message.gameObject.SetActive(false);
			Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_4-2");
			animationFinished = false;
			m_state = States.RegionalMatch2;
		}
		else if(m_state == States.RegionalMatch2) {
			SoundManager.Instance.PlayOneShot("TutorialNext");
			MoveHint.SetInteger("TutIndex", 3);
			UserInterface.SetInteger("TutorialIndex", 11);
			Message.gameObject.SetActive(false);
			Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_4-3");
			animationFinished = false;
			m_state = States.RegionalMatch3;
		}
	}

	public void Complete() {
		// Fires the same trigger as the leave dialog's confirm action, but does not call
		// FinishTutorial.
		UserInterface.SetTrigger("onMenuExit");
	}

	/// <summary>
	/// Every step that shows pieces calls UpdateCorners after ShowPiece.
	/// </summary>
	void EnterHorizontalMatch() {
		ShowPiece(0);
		ShowPiece(1);
		GameManager.Instance.UpdateCorners();
		PieceHint[0].SetActive(true);
		Message.gameObject.SetActive(false);
		Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_2-1");
		UserInterface.SetInteger("TutorialIndex", 5);
		BoardHints[1].transform.localScale = Vector3.one;
		animationFinished = false;
		m_state = States.HorizontalMatch1;
	}

	/// <summary>
	/// Entered from a correct drop. The flag stays set and the message stays visible, so slot 3 can
	/// be dragged at once.
	/// </summary>
	void EnterVerticalMatch() {
		SoundManager.Instance.PlayOneShot("PieceEnter");
		ShowPiece(3);
		GameManager.Instance.UpdateCorners();
		PieceHint[0].SetActive(false);
		PieceHint[1].SetActive(true);
		MoveHint.SetInteger("TutIndex", 2);
		Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_3");
		UserInterface.SetInteger("TutorialIndex", 8);
		m_state = States.VerticalMatch;
	}

	/// <summary>
	/// Unlike the vertical step, this hides the message and clears the flag, because RegionalMatch1
	/// and 2 are tap-driven text steps that come before slot 4 can be dragged.
	/// </summary>
	void EnterRegionalMatch() {
		SoundManager.Instance.PlayOneShot("PieceEnter");
		ShowPiece(4);
		GameManager.Instance.UpdateCorners();
		PieceHint[1].SetActive(false);
		PieceHint[2].SetActive(true);
		Message.gameObject.SetActive(false);
		Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_4-1");
		UserInterface.SetInteger("TutorialIndex", 9);
		BoardHints[2].transform.localScale = Vector3.one;
		animationFinished = false;
		m_state = States.RegionalMatch1;
	}

	void EnterFreeMove() {
		SoundManager.Instance.PlayOneShot("PieceEnter");
		ShowPiece(5);
		ShowPiece(6);
		ShowPiece(7);
		ShowPiece(8);
		GameManager.Instance.UpdateCorners();
		PieceHint[2].SetActive(false);
		Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_5");
		m_state = States.FreeMove;
	}

	/// <summary>
	/// Empty button texts make DialogBox hide both labels and keep the button images. Confirm exits
	/// and ends the tutorial, and the null cancel callback only closes the box.
	/// </summary>
	public void LeaveTutorial() {
		SoundManager.Instance.PlayOneShot("ButtonPressed");
		DialogBox.ShowDialogBox (
			LocalizeManager.Instance.GetLocalizedText ("MESSAGE_LEAVE_TUTORIAL"),
			string.Empty,
			string.Empty,
			delegate {
				UserInterface.SetTrigger ("onMenuExit");
				GameManager.Instance.FinishTutorial ();
			},
			null
		);
	}

	/// <summary>
	/// Leaves the static pages, places slot 2 and enters BoardBrief1, with the message hidden until
	/// the flag is set.
	/// </summary>
	public void OnButtonInteractive() {
		SoundManager.Instance.PlayOneShot("ButtonPressed");
		StaticRoot.SetActive(false);
		Message.gameObject.SetActive(false);
		Message.text = LocalizeManager.Instance.GetLocalizedText("TUTORIAL_MESSAGE_1-1");
		UserInterface.SetTrigger("onMenuEnter");
		SoundManager.Instance.PlayOneShot("PieceEnter");
		ShowPiece(2);
		GameManager.Instance.UpdateCorners();
		m_state = States.BoardBrief1;
	}   

	/// <summary>
	/// On page 3 the left button and the first right button are swapped for the second right
	/// button, and a further press only plays the sound.
	/// </summary>
	public void OnButtonNext() {
		SoundManager.Instance.PlayOneShot("ButtonPressed");
		if(m_state == States.StaticPage1) {
			StaticPages[0].SetActive(false);
			StaticPages[1].SetActive(true);
			m_state = States.StaticPage2;
		}
		else if(m_state == States.StaticPage2) {
			StaticPages[1].SetActive(false);
			StaticPages[2].SetActive(true);
			LeftButton.SetActive(false);
			RightButton1.SetActive(false);
			RightButton2.SetActive(true);
			m_state = States.StaticPage3;
		}
	}
}
