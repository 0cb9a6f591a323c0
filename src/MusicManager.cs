/*
 * Background music that persists across scenes, with volume fades. ChangeBGM starts a coroutine
 * that fades out and waits until Update has brought the volume to zero. It then loads the clip,
 * plays it if music is enabled, and fades back in. Update changes the volume by 0.05 per frame, so
 * a full fade takes 20 frames.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// Clip names come from ToString, so each member must match a file under
    /// Resources/Sounds/Music.
    /// </summary>
    public enum BGM
    {
        MainBGM,
        FixedMode,
        UnitMode,
        Result,
        Tutorial,
    };

    enum FadeState
    {
        Normal,
        FadeIn,
        FadeOut
    }

    private static MusicManager _instance = null;
    public static MusicManager Instance
    {
        get
        {
            return _instance;
        }
        private set
        {
        }
    }

    bool m_bEnabled = true;
    float m_volume = 1.0f;
    AudioSource source;

    FadeState m_fadeState;

    #region system methods
    /// <summary>
    /// The first instance is kept and gets the AudioSource. Any later copy is destroyed, so only
    /// one source plays.
    /// </summary>
    void Awake()
    {
        if (_instance == null)
        {
            DontDestroyOnLoad(gameObject);
            _instance = this;

            source = GetComponent<AudioSource>();
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Use this for initialization
    void Start()
    {
        ChangeBGM(BGM.MainBGM);        
    }

    // Update is called once per frame
    void Update()
    {
        if(m_fadeState == FadeState.FadeIn)
        {
            m_volume += 0.05f;
            if (m_volume >= 1.0f)
            {
                m_volume = 1.0f;
                m_fadeState = FadeState.Normal;
            }

            source.volume = m_volume;
        }
        else if (m_fadeState == FadeState.FadeOut)
        {
            m_volume -= 0.05f;
            if (m_volume <= 0f)
            {
                m_volume = 0.0f;
                m_fadeState = FadeState.Normal;
            }

            source.volume = m_volume;
        }
    }

    IEnumerator ChangeBGMInternal(BGM bgm)
    {        
        FadeOut();

        // Yields one frame at a time until Update ends the fade.
        while (m_fadeState != FadeState.Normal)
        {
            yield return true;
        }

        AudioClip clip = Resources.Load<AudioClip>("Sounds/Music/" + bgm.ToString());
        // If loading fails, the previous clip stays and is played again. The fade in runs even
        // when music is disabled.
        if (clip != null)
        {
            source.clip = clip;
        }

        if (m_bEnabled)
            source.Play();

        FadeIn();
    }
    #endregion

    public void ChangeBGM(BGM bgm)
    {
        StartCoroutine(ChangeBGMInternal(bgm));
    }

    public void FadeOut()
    {        
        m_fadeState = FadeState.FadeOut;
    }

    public void FadeIn()
    {
        m_fadeState = FadeState.FadeIn;
    }

    /// <summary>
    /// Starts or stops playback at once, whatever the fade state. The volume is left unchanged.
    /// </summary>
    public void Enable(bool bEnable)
    {
        m_bEnabled = bEnable;
        if (bEnable)
        {
            source.Play();
        }
        else
        {
            source.Stop();
        }
    }

    public bool IsEnabled()
    {
        return m_bEnabled;
    }
}
