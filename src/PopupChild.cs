/*
 * Provides open and close hooks whose bodies are empty.
 */
using UnityEngine;

public class PopupChild : MonoBehaviour {

	public void OnOpen()
	{

	}

	public void OnClosed()
	{

	}
}
