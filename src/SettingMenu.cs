/*
 * Drives the settings panel: three switches for music, sound and the in-game timer, navigation to
 * the credits, and a locale picker. Init takes a ConfigData and pushes its values into the
 * switches, the music and sound managers and the timer object. Start subscribes the toggle
 * handlers and labels the locale button. Each handler writes its change into m_configs and applies
 * it at once.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingMenu : MonoBehaviour {

    public SSSlider musicToggle;

    public SSSlider soundToggle;

    public SSSlider timeToggle;

    public Text localeButtonText;

    public PopupMenu thisMenu;

    public PopupMenu creditsMenu;

    public PopupMenu localeMenu;

    /// <summary>
    /// Every handler edits this config, and only Init assigns it.
    /// </summary>
    private ConfigData m_configs;

	// Use this for initialization
	void Start () {
        if (musicToggle != null)
        {
            // Handlers are attached only here, so switch changes made before Start are not written
            // into the config.
            musicToggle.OnToggled += OnMusicToggled;
        }
        if (soundToggle != null)
        {
            soundToggle.OnToggled += OnSoundToggled;
        }
        if(timeToggle != null)
        {
            timeToggle.OnToggled += OnTimeToggled;
        }

        UpdateLocaleButton();
    }

    public void Init(ConfigData data)
    {
        m_configs = data;

        // Null switches are skipped, but the managers below are still updated.
        if (musicToggle != null) {
            musicToggle.SetValue (m_configs.musicEnabled);
        }
        if (soundToggle != null) {
            soundToggle.SetValue (m_configs.soundEnabled);
        }
        if (timeToggle != null) {
            timeToggle.SetValue (m_configs.timeDisplayed);
        }

        // Applies the loaded values directly to the audio managers and the timer object, without
        // going through the switch handlers.
        MusicManager.Instance.Enable(m_configs.musicEnabled);
        SoundManager.Instance.Enable(m_configs.soundEnabled);
        if(m_configs.timeDisplayed)
        {
            GameManager.Instance.inGameTimer.SetActive(true);
        }
        else
        {
            GameManager.Instance.inGameTimer.SetActive(false);
        }
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Each toggle handler plays the toggle sound, logs the new value, stores it in m_configs and
    /// applies it immediately.
    /// </summary>
    public void OnMusicToggled(bool value)
    {
        SoundManager.Instance.PlayOneShot("SettingToggled");
        Debug.Log("set music: " + value);
        m_configs.musicEnabled = value;
        MusicManager.Instance.Enable(m_configs.musicEnabled);
    }

    public void OnSoundToggled(bool value)
    {
        SoundManager.Instance.PlayOneShot("SettingToggled");
        Debug.Log("set sound: " + value);
        m_configs.soundEnabled = value;
        SoundManager.Instance.Enable(m_configs.soundEnabled);
    }

    public void OnTimeToggled(bool value)
    {
        SoundManager.Instance.PlayOneShot("SettingToggled");
        Debug.Log("set time: " + value);
        m_configs.timeDisplayed = value;
        if(m_configs.timeDisplayed)
        {
            GameManager.Instance.inGameTimer.SetActive(true);
        }
        else
        {
            GameManager.Instance.inGameTimer.SetActive(false);
        }
    }

    /// <summary>
    /// Closes the settings popup before opening the credits; OnBackFromCredits does the same in
    /// reverse order.
    /// </summary>
    public void OnCreditsPressed()
    {
        if(thisMenu != null)
        {
            thisMenu.Close();
        }

        SoundManager.Instance.PlayOneShot("ButtonPressed");
        if (creditsMenu != null)
        {
            creditsMenu.Open();
        }
    }

    public void OnBackFromCredits()
    {
        SoundManager.Instance.PlayOneShot("ButtonPressed");
        if (creditsMenu != null)
        {
            creditsMenu.Close();
        }

        if(thisMenu != null)
        {
            thisMenu.Open();
        }
    }

    public void OnSelectLocale()
    {
        SoundManager.Instance.PlayOneShot("ButtonPressed");
        if (localeMenu != null)
        {
            localeMenu.Open();
        }
    }

    /// <summary>
    /// Each locale handler closes the picker, stores its locale code (en-us, zh-tw, zh-gb or ja) in
    /// the config and then relabels the locale button.
    /// </summary>
    public void OnLocaleEnglish()
    {
        SoundManager.Instance.PlayOneShot("ButtonPressed");
        if (localeMenu != null)
        {
            localeMenu.Close();
        }

        m_configs.SetPreferredLoc("en-us");
        UpdateLocaleButton();
    }

    public void OnLocaleTC()
    {
        SoundManager.Instance.PlayOneShot("ButtonPressed");
        if (localeMenu != null)
        {
            localeMenu.Close();
        }

        m_configs.SetPreferredLoc("zh-tw");
        UpdateLocaleButton();
    }

    public void OnLocaleSC()
    {
        SoundManager.Instance.PlayOneShot("ButtonPressed");
        if (localeMenu != null)
        {
            localeMenu.Close();
        }

        m_configs.SetPreferredLoc("zh-gb");
        UpdateLocaleButton();
    }

    public void OnLocaleJapanese()
    {
        SoundManager.Instance.PlayOneShot("ButtonPressed");
        if (localeMenu != null)
        {
            localeMenu.Close();
        }

        m_configs.SetPreferredLoc("ja");
        UpdateLocaleButton();
    }

    /// <summary>
    /// Maps the stored locale code to a localized button label. Any code other than zh-tw, zh-gb or
    /// ja, including an unset one, shows the English label.
    /// </summary>
    private void UpdateLocaleButton()
    {
        if(localeButtonText != null)
        {
            if (m_configs.preferredLocale == "zh-tw")
            {
                localeButtonText.text = LocalizeManager.Instance.GetLocalizedText("BUTTON_SETTING_TRADITIONAL");
            }
            else if (m_configs.preferredLocale == "zh-gb")
            {
                localeButtonText.text = LocalizeManager.Instance.GetLocalizedText("BUTTON_SETTING_SIMPLIFIED");
            }
            else if(m_configs.preferredLocale == "ja")
            {
                localeButtonText.text = LocalizeManager.Instance.GetLocalizedText("BUTTON_SETTING_JAPAN");
            }
            else
            {
                localeButtonText.text = LocalizeManager.Instance.GetLocalizedText("BUTTON_SETTING_ENGLISH");
            }
        }
    }

    /// <summary>
    /// Closes the picker without changing the locale.
    /// </summary>
    public void OnExitLocale()
    {
        SoundManager.Instance.PlayOneShot("ButtonPressed");
        if (localeMenu != null)
        {
            localeMenu.Close();
        }
    }
}
