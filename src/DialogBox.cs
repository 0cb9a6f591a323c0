/*
 * Builds a two-button dialog from the Resources prefab, sets its message, labels and localized
 * font, and wires each button to play a sound, destroy the box, lower a shared open-box count and
 * then run the caller's callback. The close button is shown and wired only when OnClose is given.
 * The count rises only when the prefab carries a DialogBox.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogBox : MonoBehaviour {

	public Button buttonConfirm;
	public Text textConfirm;
	public Button buttonCancel;
	public Text textCancel;
	public Text message;
	public Image imgConfirm;
	public Image imgCancel;
	public Button buttonClose;

	protected static int dialogBoxCount = 0;

	public static void ShowDialogBox(string message, string ConfirmText, string CancelText, 
	                                 System.Action OnConfirm, System.Action OnCancel, System.Action OnClose = null) {

		GameObject instantiated = Instantiate(Resources.Load<GameObject>("Prefabs/DialogBox"));
		var dialogBox = instantiated.GetComponent<DialogBox>();
		if(dialogBox != null) {
			dialogBox.buttonConfirm.onClick.AddListener(() => {
				SoundManager.Instance.PlayOneShot("ButtonPressed");
				// The count drops before the callback runs, so a callback that checks
				// IsDialogBoxShown sees this box as closed; Destroy itself takes effect at the end
				// of the frame.
				Destroy(instantiated);
				dialogBoxCount--;
				if(OnConfirm != null) {
					OnConfirm();
				}
			});
			dialogBox.buttonCancel.onClick.AddListener(() => {
				SoundManager.Instance.PlayOneShot("ButtonPressed");
				Destroy(instantiated);
				dialogBoxCount--;
				if(OnCancel != null) {
					OnCancel();
				}
			});
			dialogBox.message.text = message;
			var fontForMessage = Resources.Load<Font>(LocalizeManager.Instance.GetFont("ID_FONT_BLACK"));
			if(fontForMessage != null) {
				dialogBox.message.font = fontForMessage;
			}
			// A non-empty label hides the button's image, while an empty one hides the label and
			// leaves the image showing.
			if(string.IsNullOrEmpty(ConfirmText) == false) {
				dialogBox.textConfirm.text = ConfirmText;
				dialogBox.imgConfirm.gameObject.SetActive(false);
				if(fontForMessage != null) {
					dialogBox.textConfirm.font = fontForMessage;
				}
			}
			else {
				dialogBox.textConfirm.gameObject.SetActive(false);
			}
			if(string.IsNullOrEmpty(CancelText) == false) {
				dialogBox.textCancel.text = CancelText;
				dialogBox.imgCancel.gameObject.SetActive(false);
				if(fontForMessage != null) {
					dialogBox.textCancel.font = fontForMessage;
				}
			}
			else {
				dialogBox.textCancel.gameObject.SetActive(false);
			}
			if(OnClose != null) {
				dialogBox.buttonClose.gameObject.SetActive(true);
				dialogBox.buttonClose.onClick.AddListener(() => {
					SoundManager.Instance.PlayOneShot("ButtonPressed");
					Destroy(instantiated);
					dialogBoxCount--;
					if(OnClose != null) {
						OnClose();
					}
				});
			}
			dialogBoxCount++;
		}
	}

	public static bool IsDialogBoxShown() {
		return dialogBoxCount > 0;
	}
}
