/*
 * Shows and hides a popup through its parent object and keeps a static count of open popups shared
 * by all instances. The camera group is hidden when the count leaves zero and shown again when it
 * returns to zero.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class PopupMenu : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	static int m_sPoppedCounter = 0;

	public void Open()
	{
		transform.parent.gameObject.SetActive(true);
	}
	
	public void Close()
	{
		m_sPoppedCounter--;
		if(m_sPoppedCounter == 0)
		{
			CameraManager.Instance.CameraGroup.SetActive(true);
		}
		Animator animator = GetComponent<Animator>();
		animator.SetTrigger("close");
	}

	/// <summary>
	/// OnOpen, not Open, does the counting, so Open alone leaves the count and camera group
	/// unchanged.
	/// </summary>
	public void OnOpen()
	{
		if(m_sPoppedCounter == 0)
		{
			CameraManager.Instance.CameraGroup.SetActive(false);
		}
		m_sPoppedCounter++;
	}
	
	public void OnClosed()
	{
		transform.parent.gameObject.SetActive(false);
	}

	public bool isOpen()
	{
		if(transform.parent.gameObject.activeSelf)
		{
			return true;
		}
		return false;
	}
}
