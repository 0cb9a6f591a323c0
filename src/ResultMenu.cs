/*
 * Fills the end-of-game result panel with the elapsed time and the mode and difficulty labels.
 * When a record is supplied, it also fills in the best time, the win count, a new-record crown and
 * whether a hint was used. Every UI reference is null-checked, so a panel that lacks a field still
 * updates the rest.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultMenu : MonoBehaviour {

    public Text TextTime;
    public Text TextBestTime;
    public Text TextWins;
    public GameObject[] TextModes;
    public GameObject[] TextDifficulty;
    public Text DidUseHint;
    public GameObject CrownIcon;

    public void UpdateData(string difficulty, bool useHint, RecordData data, float time, bool newRecord)
    {
        if(TextTime != null)
        {
            // Fractions are dropped before formatting, so 125.7 seconds becomes 125 and prints as
            // 00:02:05.
            System.TimeSpan t = new System.TimeSpan(0, 0, Mathf.FloorToInt(time));
            TextTime.text = t.ToString();
        }

        if (!string.IsNullOrEmpty(difficulty))
        {
            // The string holds two integer indices joined by ##. For example, "1##2" shows
            // TextModes[1] and TextDifficulty[2] and hides the other entries.
            string[] choice = difficulty.Split(new string[] { "##" }, System.StringSplitOptions.None);

            // choice0: mode
            int indexMode = -1;
            // A missing, non-numeric or out-of-range index leaves the mode labels in their current
            // active states.
            if (choice.Length > 0 && TextModes != null && int.TryParse(choice[0], out indexMode) && indexMode >= 0 && indexMode < TextModes.Length)
            {
                for (int i = 0; i < TextModes.Length; i++)
                {
                    if (i == indexMode)
                    {
                        TextModes[i].SetActive(true);
                    }
                    else
                    {
                        TextModes[i].SetActive(false);
                    }
                }
            }

            // choice1: difficulty
            int indexDiff = -1;
            if (choice.Length > 1 && TextDifficulty != null && int.TryParse(choice[1], out indexDiff) && indexDiff >= 0 && indexDiff < TextDifficulty.Length)
            {
                for (int i = 0; i < TextDifficulty.Length; i++)
                {
                    if (i == indexDiff)
                    {
                        TextDifficulty[i].SetActive(true);
                    }
                    else
                    {
                        TextDifficulty[i].SetActive(false);
                    }
                }
            }
        }

        // Without a record, only the time and labels above are updated; the best time, wins, crown
        // and hint text keep their earlier contents.
        if (data == null)
        {
            return;
        }

        if(TextBestTime != null)
        {
            System.TimeSpan t = new System.TimeSpan(0, 0, Mathf.FloorToInt(data.bestTime));
            TextBestTime.text = t.ToString();
            // A new record switches the best-time text to the black font, and any other result
            // switches it back to the default font, so a reused panel does not keep the highlight.
            if (newRecord)
            {
                TextBestTime.font = Resources.Load<Font>(LocalizeManager.Instance.GetFont ("ID_FONT_BLACK"));
            }
            else
            {
                TextBestTime.font = Resources.Load<Font>(LocalizeManager.Instance.GetFont ("ID_FONT_DEFAULT"));
            }
        }

        if(TextWins != null)
        {
            TextWins.text = data.finishCounter.ToString();
        }

        if (CrownIcon != null)
        {
            if (newRecord)
            {
                CrownIcon.SetActive(true);
            }
            else
            {
                CrownIcon.SetActive(false);
            }
        }

        if(DidUseHint != null)
        {
            if (useHint)
            {
                DidUseHint.text = LocalizeManager.Instance.GetLocalizedText("UI_RECORD_HINT_USED");
            }
            else
            {
                DidUseHint.text = LocalizeManager.Instance.GetLocalizedText("UI_RECORD_HINT_NOTUSED");
            }
        }
    }
}
