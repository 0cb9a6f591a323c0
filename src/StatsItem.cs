/*
 * Shows one difficulty's statistics row for the current mode in two columns. One column uses the
 * record fetched with the last argument false, and the WithHint labels use the record fetched with
 * true. Start instantiates the difficulty label prefab, and SetMode stores the mode and refreshes
 * both columns from GameManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsItem : MonoBehaviour {

    public int Difficulty;
    public Text BestTime;
    public Text AverageTime;
    public Text FinishCount;

    public Text BestTimeWithHint;
    public Text AverageTimeWithHint;
    public Text FinishCountWithHint;

    public RectTransform TextDifficulty;

    private int m_mode;

	// Use this for initialization
	void Start () {
        // An out-of-range Difficulty gets no label. For an in-range value, the path is built from
        // GlobalConfig.DIFFICULTY, so each name there must match a prefab under
        // UI/Prefab/TextLevel.
        if(Difficulty >= 0 && Difficulty < GlobalConfig.DIFFICULTY.Length)
        {
            string path = "UI/Prefab/TextLevel/" + GlobalConfig.DIFFICULTY[Difficulty];
            GameObject prefab = Resources.Load<GameObject>(path);
            GameObject obj = Instantiate(prefab);
            RectTransform rt = obj.GetComponent<RectTransform>();
            // Passing false keeps the prefab's local layout rather than its world position under
            // the new parent.
            rt.SetParent(TextDifficulty, false);
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public void SetMode(int mode)
    {
        m_mode = mode;
        UpdateDisplayedRecord();
    }

    /// <summary>
    /// Drops fractions and uses TimeSpan formatting: 3725.9 gives 01:02:05, and 90000 gives
    /// 1.01:00:00 once a full day is passed.
    /// </summary>
    private string GetFormattedTimeString(float time)
    {
        System.TimeSpan t = new System.TimeSpan(0, 0, Mathf.FloorToInt(time));
        return t.ToString();
    }

    /// <summary>
    /// Both columns are refreshed on each call. A missing record resets its labels to placeholders,
    /// so values from another mode do not linger.
    /// </summary>
    public void UpdateDisplayedRecord()
    {
        Debug.Log("UpdateDisplayedRecord");
        RecordData rd = GameManager.Instance.GetStatisticRecord(m_mode, Difficulty, false);
        if (rd != null)
        {
            if (BestTime != null)
            {
                BestTime.text = GetFormattedTimeString(rd.bestTime);
            }
            if (AverageTime != null)
            {
                AverageTime.text = GetFormattedTimeString(rd.averageTime);
            }
            if (FinishCount != null)
            {
                FinishCount.text = rd.finishCounter.ToString();
            }
        }
        else
        {
            // These placeholders are shown when there is no record for this mode and difficulty.
            if (BestTime != null)
            {
                BestTime.text = "--:--:--";
            }
            if (AverageTime != null)
            {
                AverageTime.text = "--:--:--";
            }
            if (FinishCount != null)
            {
                FinishCount.text = "0";
            }
        }

        rd = GameManager.Instance.GetStatisticRecord(m_mode, Difficulty, true);
        if (rd != null)
        {
            if (BestTimeWithHint != null)
            {
                BestTimeWithHint.text = GetFormattedTimeString(rd.bestTime);
            }
            if (AverageTimeWithHint != null)
            {
                AverageTimeWithHint.text = GetFormattedTimeString(rd.averageTime);
            }
            if (FinishCountWithHint != null)
            {
                FinishCountWithHint.text = rd.finishCounter.ToString();
            }
        }
        else
        {
            if (BestTimeWithHint != null)
            {
                BestTimeWithHint.text = "--:--:--";
            }
            if (AverageTimeWithHint != null)
            {
                AverageTimeWithHint.text = "--:--:--";
            }
            if (FinishCountWithHint != null)
            {
                FinishCountWithHint.text = "0";
            }
        }
    }
}
