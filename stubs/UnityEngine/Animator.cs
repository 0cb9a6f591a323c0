// Stand-in for Unity's Animator. The host gives each animator its clips: a trigger, a parameter
// value or the object's enabling starts a clip of a length; at its end (length / speed) the
// animator enters the clip's state and runs the clip's event. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string m_name;
		public bool IsName(string name) { return m_name == name; }
	}

	public class Animator : Behaviour
	{
		class Clip
		{
			public string state;
			public float length;
			public Action onEnd;
		}

		/// <summary>What starts a clip when the object is enabled.</summary>
		public const string OnEnabled = "enabled";

		readonly Dictionary<string, Clip> m_clips = new Dictionary<string, Clip>();
		Clip m_playing;
		float m_time;
		string m_state = "";
		public float speed = 1f;

		/// <summary>For the host: a clip started by a trigger, by "parameter=value", or by OnEnabled.</summary>
		public void AddClip(string cue, string state, float length, Action onEnd = null)
		{
			m_clips[cue] = new Clip { state = state, length = length, onEnd = onEnd };
		}

		public void SetTrigger(string name) { Play(name); }
		public void SetInteger(string name, int value) { Play(name + "=" + value); }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { m_name = m_state }; }

		void OnEnable() { Play(OnEnabled); }
		void OnDisable() { m_playing = null; }

		void Play(string cue)
		{
			Clip clip;
			if (m_clips.TryGetValue(cue, out clip)) {
				m_playing = clip;
				m_time = 0f;
			}
		}

		internal void Advance(float deltaTime)
		{
			if (m_playing == null)
				return;
			m_time += deltaTime * speed;
			if (m_time < m_playing.length)
				return;
			Clip clip = m_playing;
			m_playing = null;
			m_state = clip.state;
			if (clip.onEnd != null)
				clip.onEnd();
		}
	}
}
