/*
 * Holds the player's save state and stores it as Base64 text of JSON in playerInfo.dat under the
 * persistent data path. Save does nothing until Load has run. Load falls back to a fresh
 * PlayerData when the file is missing, empty or unreadable, then chooses a locale. Callers then
 * read and edit the in-memory data through DataManager: in-progress boards keyed by level string,
 * best and average times per level and hint use, tutorial flags and a rating-reminder countdown.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using GalriVo;

[System.Serializable]
public class PieceData
{
    public int id;
    public int x;
    public int y;
}
/// <summary>
/// One dragged group as stored: its origin, its lock state, and each piece's id with its offset
/// inside the group.
/// </summary>
[System.Serializable]
public class GroupData
{
    public int x;
    public int y;
    public List<PieceData> pieces;
    public bool isLocked;
}

[System.Serializable]
public class LevelData
{
    public float cameraPosX;
    public float cameraPosY;
    public float cameraSize;
    public List<GroupData> groups;
    public LevelInfo levelInfo;
    public float playTime;
    public bool useHint;
}


[System.Serializable]
public class RecordData
{
    public float bestTime;
    public float averageTime;
    public int finishCounter;

    public RecordData()
    {
    }

    public RecordData(RecordData rd)
    {
        bestTime = rd.bestTime;
        averageTime = rd.averageTime;
        finishCounter = rd.finishCounter;
    }
}

[System.Serializable]
public class ConfigData
{
    /// <summary>
    /// Null means no choice yet, and Load then tries the system locale.
    /// </summary>
    public string preferredLocale = null;
    public bool musicEnabled = true;
    public bool soundEnabled = true;
    public bool timeDisplayed = true;

    /// <summary>
    /// Records the locale only when LocalizeManager loads its file, so a failed load keeps the
    /// previous choice.
    /// </summary>
    public void SetPreferredLoc(string loc)
    {
        if(LocalizeManager.Instance.LoadLocFile(loc))
        {
            preferredLocale = loc;
        }
    }
}

[System.Serializable]
class PlayerData
{
    public Dictionary<string, LevelData> playingLevels;
    public Dictionary<string, RecordData> records;
    public ConfigData configs;

    /// <summary>
    /// Countdown of finished levels before a rating prompt: FinishLevel lowers positive values, 0
    /// means prompt now, -1 means never, and RemindLater sets 5.
    /// </summary>
    public int remindRating;

    public bool skipTutorial;
    public bool fixedModeTutorial;
    public bool unitModeTutorial;
    public bool levelSelectTutorial;

    public string lastPlayedLevel;

    public int saveDataVersion;
    public int currentGameVersion;
/// <summary>
/// Defaults for a new player; the JSON deserializer also uses this constructor, so fields absent
/// from the file keep these values.
/// </summary>
public PlayerData()
    {
        playingLevels = new Dictionary<string, LevelData>();
        records = new Dictionary<string, RecordData>();
        configs = new ConfigData();
        remindRating = 3;
        skipTutorial = false;
        fixedModeTutorial = false;
        unitModeTutorial = false;
        levelSelectTutorial = false;
        lastPlayedLevel = string.Empty;
        saveDataVersion = GlobalConfig.SAVEDATA_VERSION;
        currentGameVersion = GlobalConfig.GAME_VERSION;
    }
}
public class DataManager
{
    PlayerData m_data;

    /// <summary>
    /// Stays false until Load finishes, so Save cannot overwrite the file with data that was never
    /// read.
    /// </summary>
    bool m_isDataLoaded = false;

    public DataManager()
    {
    }

    string GetDataPath()
    {
        return Path.Combine(Application.persistentDataPath, "playerInfo.dat");
    }

    public void Save()
    {
        if(!m_isDataLoaded)
        {
            return;
        }
        // The stored form is JSON turned into ASCII bytes and then Base64 text; Load reverses the
        // same three steps.
        byte[] bytesToEncode = Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(m_data));
        string encodedText = System.Convert.ToBase64String(bytesToEncode);
        File.WriteAllText(GetDataPath(),encodedText);
    }

    public void Load()
    {
        string content = null;

        if (File.Exists(GetDataPath()))
        {
            content = File.ReadAllText(GetDataPath());
        }

        if (!string.IsNullOrEmpty(content))
        {
            // Any decode or parse error discards the content and falls through to a new
            // PlayerData.
            try
            {
                byte[] data = System.Convert.FromBase64String(content);
                string decodedString = Encoding.ASCII.GetString(data);
                m_data = JsonConvert.DeserializeObject<PlayerData>(decodedString);
            }
            catch
            {
                m_data = null;
                Debug.Log("Read saving data failed");
            }
        }

        if(m_data == null)
        {
            m_data = new PlayerData();
        }

        // A saved locale whose file no longer loads is cleared; with no saved locale, the system
        // locale is adopted only if its file loads.
        if (!string.IsNullOrEmpty(m_data.configs.preferredLocale))
        {
            bool dataCorrupted = !LocalizeManager.Instance.LoadLocFile(m_data.configs.preferredLocale);
            if (dataCorrupted)
            {
                m_data.configs.preferredLocale = null;
            }
        }
        else
        {
            bool loc = LocalizeManager.Instance.LoadLocFile(SSSystemLocale.GetLocID());
            if (loc)
            {
                m_data.configs.preferredLocale = SSSystemLocale.GetLocID();
            }
        }
        m_isDataLoaded = true;
    }

    public bool IsLevelPlaying(string difficulty)
    {
        return m_data.playingLevels.ContainsKey(difficulty);
    }

    /// <summary>
    /// Clears the in-progress board, counts down the rating reminder, and updates the record under
    /// the level key, with ##hint appended when hints were used. The average becomes
    /// (average*count+playtime)/(count+1), so an average of 60 over 2 runs plus a run of 30 gives
    /// 50. newRecord is true for a first finish or a strictly lower time.
    /// </summary>
    public RecordData FinishLevel(string difficulty, float playtime, bool usehint, out bool newRecord)
    {
        if (m_data.playingLevels.ContainsKey(difficulty))
        {
            m_data.playingLevels.Remove(difficulty);
        }

        if(m_data.remindRating > 0)
        {
            m_data.remindRating--;
        }


        string key = difficulty;
        if(usehint)
        {
            key += "##hint";
        }
        RecordData record = null;
        newRecord = false;
        if (m_data.records.ContainsKey(key))
        {
            record = m_data.records[key];
            record.averageTime = (record.averageTime * record.finishCounter + playtime) / (record.finishCounter + 1);
            if (record.bestTime > playtime)
            {
                newRecord = true;
                record.bestTime = playtime;
            }
            record.finishCounter++;
        }
        else
        {
            record = new RecordData();
            record.bestTime = playtime;
            record.averageTime = playtime;
            record.finishCounter = 1;
            newRecord = true;
        }

        if(record != null)
        {
            m_data.records[key] = record;
        }

        return record;
    }

    /// <summary>
    /// Snapshots the camera and every ControlPieces in the scene that has children, ignoring
    /// children without a LogicPiece. The snapshot replaces any earlier one for the same key but is
    /// not written to disk here.
    /// </summary>
    public void SaveLevel(string difficulty, LevelInfo info, float playtime, bool usehint)
    {
        LevelData data = new LevelData();
        data.cameraPosX = CameraManager.Instance.GameplayCamera.transform.position.x;
        data.cameraPosY = CameraManager.Instance.GameplayCamera.transform.position.y;
        data.cameraSize = CameraManager.Instance.GameplayCamera.orthographicSize;
        data.groups = new List<GroupData>();
        data.levelInfo = info;
        data.playTime = playtime;
        data.useHint = usehint;

        ControlPieces[] controlPieces = GameObject.FindObjectsOfType<ControlPieces>();
        foreach (ControlPieces piece in controlPieces)
        {
            int count = piece.transform.childCount;
            if(count == 0)
            {
                continue;
            }

            GroupData group = new GroupData();
            group.pieces = new List<PieceData>();
            group.x = piece.XPos;
            group.y = piece.YPos;
            group.isLocked = piece.Locked;
            for (int i=0; i< count; ++i)
            {
                LogicPiece p = piece.transform.GetChild(i).GetComponent<LogicPiece>();
                if (p != null)
                {
                    PieceData pd = new PieceData();
                    pd.id = p.id;
                    pd.x = p.XPos;
                    pd.y = p.YPos;
                    group.pieces.Add(pd);
                }
            }
            data.groups.Add(group);
        }

        m_data.playingLevels[difficulty] = data;
        m_data.lastPlayedLevel = difficulty;
    }

    public bool HasLevelData(string difficulty)
    {
        return m_data.playingLevels.ContainsKey(difficulty);
    }

    public LevelData LoadLevel(string difficulty)
    {
        if (m_data.playingLevels.ContainsKey(difficulty))
        {
            // Returns the stored instance, so changes to it alter the in-memory save.
            return m_data.playingLevels[difficulty];
        }
        return null;
    }

    public void DeleteLevelProgress(string difficulty)
    {
        if (m_data.playingLevels.ContainsKey(difficulty))
        {
            m_data.playingLevels.Remove(difficulty);
        }
    }

    public RecordData GetStatisticRecord(int mode, int difficulty, bool hint)
    {
        // Keys take the form mode##difficulty with optional ##hint, e.g. 1##3##hint; they match
        // FinishLevel's keys only when the level string passed there has this form.
        string key = mode.ToString() + "##" + difficulty.ToString();
        if(hint)
        {
            key += "##hint";
        }
        if (m_data.records.ContainsKey(key))
        {
            // Returns a copy, so callers cannot change the stored record.
            return new RecordData(m_data.records[key]);
        }

        return null;
    }

    public ConfigData GetConfigs()
    {
        // Returns the live ConfigData, and edits to it reach disk on the next Save.
        return m_data.configs;
    }

    public bool IsSkipTutorial()
    {
        return m_data.skipTutorial;
    }

    public void SkipTutorial()
    {
        m_data.skipTutorial = true;
        // Of the setters here, only this one saves immediately; the other flag and reminder
        // changes wait for a later Save.
        Save();
    }

    public bool IsModeTutorialDisplayed(int mode)
    {
        // Mode 0 uses the fixed-mode flag, and every other mode shares the unit-mode flag.
        if (mode == 0)
        {
            return m_data.fixedModeTutorial;
        }
        else
        {
            return m_data.unitModeTutorial;
        }
    }

    public void ConfirmModeTutorial(int mode)
    {
        if (mode == 0)
        {
            m_data.fixedModeTutorial = true;
        }
        else
        {
            m_data.unitModeTutorial = true;
        }
    }

    public bool IsLevelSelectionTutorialDisplayed()
    {
        return m_data.levelSelectTutorial;
    }

    public void ConfirmLevelSelectionTutorial()
    {
        m_data.levelSelectTutorial = true;
    }

    public int GetLastPlayedDifficulty()
    {
        if(string.IsNullOrEmpty(m_data.lastPlayedLevel))
        {
            return 0;
        }
        // Reads the second ##-separated field of the last played key, so 1##3 yields 3; a missing
        // or non-numeric field yields 0.
        string[] strs = m_data.lastPlayedLevel.Split(new string[] { "##" }, System.StringSplitOptions.None);
        if(strs.Length < 2)
        {
            return 0;
        }
        int diff = 0;
        if(int.TryParse(strs[1], out diff))
        {
            return diff;
        }
        return 0;
    }

    public bool RemindRating()
    {
        // Only 0 prompts, and FinishLevel never lowers -1 to 0 because it decrements positive
        // values only.
        if (m_data.remindRating == 0)
        {
            return true;
        }
        return false;
    }

    public void NeverRemindRatingAgain()
    {
        m_data.remindRating = -1;
    }

    public void RemindLater()
    {
        m_data.remindRating = 5;
    }
}
