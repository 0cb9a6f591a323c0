/*
 * Builds a one-button message box from the Resources prefab, sets its text and localized font, and
 * labels the button with buttonText or, when that is null or empty, the localized BUTTON_CONFIRM
 * text. Pressing the button plays a sound, lowers the shared open-box count, destroys the box and
 * runs OnOk if given, and IsMessageBoxShown reports whether any box is open.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageBox : MonoBehaviour
{
	public Text message;
	public Button buttonOk;

	private static int messageBoxCount = 0;

	public static void ShowMessageBox(string message, string buttonText = "", System.Action OnOk = null)
	{
		GameObject instantiated = Instantiate(Resources.Load<GameObject>("Prefabs/MessageBox"));
		var messageBox = instantiated.GetComponent<MessageBox>();
		if(messageBox != null)
		{
			messageBox.buttonOk.onClick.AddListener(() => {
                SoundManager.Instance.PlayOneShot("ButtonPressed");
				messageBoxCount--;
				Destroy(instantiated);
				if(OnOk != null)
				{
					OnOk();
				}
			});
			messageBox.message.text = message;
			var fontForMessage = Resources.Load<Font>(LocalizeManager.Instance.GetFont("ID_FONT_BLACK"));
			if(fontForMessage != null) {
				messageBox.message.font = fontForMessage;
			}

			var text = messageBox.buttonOk.GetComponentInChildren<Text>();
			if(text != null)
			{
				if(string.IsNullOrEmpty(buttonText) == false)
				{
					text.text = buttonText;
				}
				else
				{
					text.text = LocalizeManager.Instance.GetLocalizedText("BUTTON_CONFIRM");
				}
				if(fontForMessage != null) {
					text.font = fontForMessage;
				}
			}
			messageBoxCount++;
		}
	}

	public static bool IsMessageBoxShown()
	{
		return messageBoxCount > 0;
	}
}
