/*
 * Shows a three-button rating dialog by instantiating the Prefabs/RateMenu resource and wiring its
 * confirm, cancel and later buttons. Each button plays the press sound, destroys the dialog,
 * decrements the shared dialogBoxCount and then runs its optional callback, so a callback runs
 * after the dialog is already destroyed. Labels get the given strings and the localized black
 * font.
 */
using UnityEngine;
using UnityEngine.UI;

public class RatingBox : DialogBox {

    public Button buttonLater;
    public Text textLater;

    /// <summary>
    /// The method is static, so callers need no existing instance. If the prefab has no RatingBox
    /// component, no button is wired and the counter is not incremented.
    /// </summary>
    public static void ShowRatingBox(string message, string textConfirm, System.Action OnConfirm, string textCancel, System.Action OnCancel, string textLater, System.Action OnLater)
    {
        GameObject prefabRate = Resources.Load<GameObject>("Prefabs/RateMenu");
		GameObject o = Instantiate (prefabRate);
		RatingBox b = o.GetComponent<RatingBox> ();
		if (b != null) {
			b.buttonConfirm.onClick.AddListener (() => {
				SoundManager.Instance.PlayOneShot("ButtonPressed");
				GameObject.Destroy (o);
				dialogBoxCount--;

                if(OnConfirm != null)
                {
                    OnConfirm();
                }
			});
			b.buttonCancel.onClick.AddListener (() => {
                SoundManager.Instance.PlayOneShot("ButtonPressed");
				GameObject.Destroy (o);
				dialogBoxCount--;

                if (OnCancel != null)
                {
                    OnCancel();
                }
            });
            b.buttonLater.onClick.AddListener(() => {
                SoundManager.Instance.PlayOneShot("ButtonPressed");
                GameObject.Destroy(o);
                dialogBoxCount--;

                if (OnLater != null)
                {
                    OnLater();
                }
            });
            b.message.text = message;
            Font fontRes = Resources.Load<Font> (LocalizeManager.Instance.GetFont ("ID_FONT_BLACK"));
            if (fontRes != null) {
                b.message.font = fontRes;
            }
            b.textConfirm.text = textConfirm;
            // The font loaded here is reused for the cancel and later labels below.
            fontRes = Resources.Load<Font> (LocalizeManager.Instance.GetFont ("ID_FONT_BLACK"));
            if (fontRes != null) {
                b.textConfirm.font = fontRes;
            }
            b.textCancel.text = textCancel;
            if (fontRes != null) {
                b.textCancel.font = fontRes;
            }
            b.textLater.text = textLater;
            if (fontRes != null)
            {
                b.textLater.font = fontRes;
            }
            dialogBoxCount++;
		}

    }
}
