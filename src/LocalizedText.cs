/*
 * Sets the sibling Text's font and string from LocalizeManager using FontID and ContentID. These
 * are applied again whenever the manager's current locale differs from the one last applied.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LocalizedText : MonoBehaviour
{
	public string FontID;
	public string ContentID;

	private Text text;
	private string currentLoc = string.Empty;

	// Use this for initialization
	void Start ()
	{
		text = GetComponent<Text>();
		UpdateLoc();
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Polling every frame is how a LoadLocFile call made elsewhere reaches this text.
		if (currentLoc != LocalizeManager.Instance.GetCurrentLoc())
		{
			UpdateLoc();
		}
	}


	private void UpdateLoc()
	{
		Font font = null;
		if (!string.IsNullOrEmpty(FontID))
		{
			font = Resources.Load<Font>(LocalizeManager.Instance.GetFont(FontID));
		}
		else
		{
			// Load default font
			font = Resources.Load<Font>(LocalizeManager.Instance.GetFont("ID_FONT_DEFAULT"));
		}

		if (font != null)
		{
			text.font = font;
		}

		if (!string.IsNullOrEmpty(ContentID))
		{
			text.text = LocalizeManager.Instance.GetLocalizedText(ContentID);
		}

		currentLoc = LocalizeManager.Instance.GetCurrentLoc();
	}
}
