/*
 * Forwards an animation-finished call to any subscribers of onAnimationFinished.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialUI : MonoBehaviour
{
	public event System.Action onAnimationFinished;

	void Start()
	{

	}

	void Update()
	{

	}

	public void OnAnimationFinish()
	{
		if(onAnimationFinished != null)
		{
			onAnimationFinished();
		}
	}
}
