// Stand-in for Unity's UI (UnityEngine.UI) and events (UnityEngine.Events): widgets keep the text,
// sprite and value that they would show, and buttons and sliders call their listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		readonly List<Action> m_listeners = new List<Action>();
		public void AddListener(Action call) { m_listeners.Add(call); }
		public void Invoke() { foreach (Action a in m_listeners.ToArray()) a(); }
	}

	public class UnityEvent<T0>
	{
		readonly List<Action<T0>> m_listeners = new List<Action<T0>>();
		public void AddListener(Action<T0> call) { m_listeners.Add(call); }
		public void Invoke(T0 arg0) { foreach (Action<T0> a in m_listeners.ToArray()) a(arg0); }
	}

	public class UnityEvent<T0, T1>
	{
		readonly List<Action<T0, T1>> m_listeners = new List<Action<T0, T1>>();
		public void AddListener(Action<T0, T1> call) { m_listeners.Add(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (Action<T0, T1> a in m_listeners.ToArray()) a(arg0, arg1); }
	}
}

namespace UnityEngine.SceneManagement
{
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;

	public class Text : Behaviour
	{
		public string text = "";
		public Font font;
		public Color color = Color.white;
	}

	public class Image : Behaviour
	{
		public Sprite sprite;
	}

	public class Selectable : Behaviour
	{
		public bool interactable = true;
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		float m_value;
		// A new value calls the listeners; the same value does not.
		public float value
		{
			get { return m_value; }
			set {
				if (m_value == value)
					return;
				m_value = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}
