/*
 * Switches the statistics screen between mode 0 and mode 1. It pushes the mode into every
 * StatsItem collected under it at Start and disables the button for the mode already shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsMenu : MonoBehaviour {

    public bool m_showDetail = false;

    public Button fixedMode;

    public Button unitMode;

    private int m_currentMode;

    private StatsItem[] m_objects;

    // Use this for initialization
    void Start()
    {
        // The items are collected once, and only those active at this point, so StatsItems added
        // or activated later are not refreshed.
        m_objects = this.GetComponentsInChildren<StatsItem>();
        UpdateStats();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnButtonDetail()
    {
        m_showDetail = !m_showDetail;

        UpdateStats();
    }

    public void StatsFixedMode()
    {
        SoundManager.Instance.PlayOneShot("ButtonPressed");
        // Pressing the current mode's button only plays the sound.
        if (m_currentMode != 0)
        {
            m_currentMode = 0;
            UpdateStats();
        }
    }

    public void StatsUnitMode()
    {
        SoundManager.Instance.PlayOneShot("ButtonPressed");
        if (m_currentMode != 1)
        {
            m_currentMode = 1;
            UpdateStats();
        }
    }

    public void UpdateStats()
    {
        Debug.Log("UpdateStats");
        if (m_objects != null)
        {
            for (int i = 0; i < m_objects.Length; i++)
            {
                m_objects[i].SetMode(m_currentMode);
                m_objects[i].UpdateDisplayedRecord();
            }
        }

        // fixedMode and unitMode are used without null checks, so both must be assigned.
        if (m_currentMode == 0)
        {
            fixedMode.interactable = false;
            unitMode.interactable = true;
        }
        else
        {
            fixedMode.interactable = true;
            unitMode.interactable = false;
        }
    }
}
