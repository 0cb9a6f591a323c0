using UnityEngine;
using System.Collections.Generic;


[RequireComponent(typeof(AudioListener))]
public class SoundManager : MonoBehaviour
{	
	private static SoundManager _instance = null;
	public static SoundManager Instance
	{
		get { return _instance; }
		private set { ; }
	}

	private void Awake()
	{
		if (SoundManager._instance == null)
		{
			// create sound manager instance
			DontDestroyOnLoad(this.gameObject);
			SoundManager._instance = this;			
		}
		else
		if (SoundManager._instance != this)
		{
			// destroy duplicate sound manager created when load a new scene
			Destroy(this.gameObject);
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Built in Start, so PlayOneShot by name before then finds no list and plays nothing.
		soundList = new Dictionary<string, AudioSource>();
		AudioSource[] sources = this.GetComponentsInChildren<AudioSource>();

		for (int i = 0; i < sources.Length; ++i)
		{
			// Add throws on a repeated name, so child AudioSource names must be unique.
			soundList.Add(sources[i].name, sources[i]);
		}
	}

	private Dictionary<string, AudioSource> soundList;
	private bool m_bEnabled = true;

	/// <summary>
	/// Only blocks future playback; sounds already playing are not stopped.
	/// </summary>
	public void Enable(bool bEnable)
	{
		m_bEnabled = bEnable;
	}

	public bool IsEnabled()
	{
		return m_bEnabled;
	}

	public void PlayOneShot(string name)
	{
		if (!m_bEnabled)
		{
			// sound is disabled
			return;
		}

		if (soundList == null || !soundList.ContainsKey(name))
		{
			// not found
			return;
		}
		
		if (soundList[name] != null)
		{
			// Restarts that source, so playing the same name again cuts off its previous play.
			soundList[name].Play();
		}
	}

	public void PlayOneShot(AudioSource source)
	{
		if (!m_bEnabled || source == null)
		{
			// sound is disabled, exit
			return;
		}

		source.Play();
	}
}
