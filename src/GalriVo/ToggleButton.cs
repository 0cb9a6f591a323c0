/*
 * Switches between two buttons so that only one is visible at a time. Clicking the visible button
 * flips the state, swaps the active button and raises onClick with this component and the new
 * state. Setting IsOn before Start only stores the value, which Start then applies. After Start,
 * setting IsOn swaps the buttons without raising onClick.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace GalriVo
{
	public class ToggleButton : MonoBehaviour
	{
		public Button ButtonOn;
		public Button ButtonOff;
		public ToggleEvent onClick;

		private bool m_initialized = false;

		// Use this for initialization
		private void Start()
		{
			if (ButtonOn == null)
			{
				Debug.LogError("Button On is not assigned in Toggle Button");
				// Returning early leaves m_initialized false, so later IsOn sets only store the
				// value.
				return;
			}

			if (ButtonOff == null)
			{
				Debug.LogError("Button Off is not assigned in Toggle Button");
				return;
			}

			ButtonOn.onClick.AddListener(() => Toggle());
			ButtonOff.onClick.AddListener(() => Toggle());

			if (m_on)
			{
				ButtonOn.gameObject.SetActive(true);
				ButtonOff.gameObject.SetActive(false);
			}
			else
			{
				ButtonOn.gameObject.SetActive(false);
				ButtonOff.gameObject.SetActive(true);
			}

			m_initialized = true;
		}

		public void Toggle()
		{
			if (m_on)
			{
				ButtonOn.gameObject.SetActive(false);
				ButtonOff.gameObject.SetActive(true);

				m_on = false;
			} else
			{
				ButtonOn.gameObject.SetActive(true);
				ButtonOff.gameObject.SetActive(false);

				m_on = true;
			}

			if (onClick != null) {
				onClick.Invoke(this, m_on);
			}			
		}

		[System.Serializable]
		public class ToggleEvent : UnityEvent<ToggleButton, bool>
		{
		}

		/// <summary>
		/// Defaults to on, so the on button shows unless IsOn is set false before Start.
		/// </summary>
		private bool m_on = true;
		public bool IsOn
		{
			get { return m_on; }
			set
			{
				if (!m_initialized)
				{
					m_on = value;
					return;
				}

				if (m_on != value)
				{
					if (m_on)
					{
						ButtonOn.gameObject.SetActive(false);
						ButtonOff.gameObject.SetActive(true);

						m_on = false;
					}
					else
					{
						ButtonOn.gameObject.SetActive(true);
						ButtonOff.gameObject.SetActive(false);

						m_on = true;
					}
				}
			}
		}
	}
}
