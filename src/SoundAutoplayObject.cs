using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class SoundAutoplayObject : MonoBehaviour {

	public bool IsLoop = false;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnEnable()
	{
		// Checked only when enabled, so turning sound off does not stop a clip already playing.
		if (SoundManager.Instance.IsEnabled())
		{
			AudioSource audio = this.GetComponent<AudioSource>();
			audio.Play();
		}
	}

	void OnDisable()
	{
		// One-shot clips are left to finish; only looping clips would keep sounding after the
		// object hides.
		if (IsLoop)
		{
			AudioSource audio = this.GetComponent<AudioSource>();
			audio.Stop();
		}
	}
}
