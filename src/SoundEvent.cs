/*
 * Forwards a sound name to the shared SoundManager's PlayOneShot.
 */
using UnityEngine;

public class SoundEvent : MonoBehaviour
{
	
	public void PlaySound(string sound)
	{
		SoundManager.Instance.PlayOneShot(sound);
	}
}
