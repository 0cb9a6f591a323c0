/*
 * Treats a Slider as an on/off switch, where any value above 0.5 counts as on. OnValueChanged
 * swaps the handle sprite and icons to match, then raises OnToggled with the new state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SSSlider : MonoBehaviour {

    // Use this for initialization
    void Start () {
		slider = GetComponent<Slider>();
	}
	
	// Update is called once per frame
	void Update () {

    }

    public Image Handle;
    public Sprite SpriteOn;
    public Sprite SpriteOff;

    public GameObject IconOn;
    public GameObject IconOff;

    public event Action<bool> OnToggled;

    public void SetValue(bool value)
    {
        // The slider is fetched lazily because SetValue can be called before Start has run.
        if(slider == null)
        {
            slider = GetComponent<Slider>();
        }
        // Only the extremes 0 and 1 are written, well clear of the 0.5 threshold.
        slider.value = value ? 1.0f : 0.0f;
    }

    private Slider slider;

    public void OnValueChanged()
    {
        if (slider == null)
        {
            slider = GetComponent<Slider>();
        }
        if (slider.value > 0.5f)
        {
            Handle.sprite = SpriteOn;
            IconOn.SetActive(true);
            IconOff.SetActive(false);
        }
        else
        {
            Handle.sprite = SpriteOff;
            IconOn.SetActive(false);
            IconOff.SetActive(true);
        }
        if(OnToggled != null)
        {
            OnToggled(slider.value > 0.5f);
        }
    }
}
