// Stand-in for PlayMaker (HutongGames.PlayMaker), the state-machine plug-in. The host gives the
// graph: states, each with enter and exit callbacks and FsmStateActions, and transitions by event. Actions
// run on enter and each frame until they Finish. An event sent while a state is being entered
// takes effect once the entering is done.
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public abstract class NamedVariable
	{
		public bool IsNone { get; set; }
	}
	public class FsmFloat : NamedVariable { public float Value; }
	public class FsmString : NamedVariable { public string Value; }
	public class FsmVector3 : NamedVariable { public Vector3 Value; }
	public class FsmGameObject : NamedVariable { public GameObject Value; }

	public class FsmVariables
	{
		readonly Dictionary<string, NamedVariable> m_variables = new Dictionary<string, NamedVariable>();
		T Get<T>(string name) where T : NamedVariable, new()
		{
			NamedVariable v;
			if (!m_variables.TryGetValue(name, out v))
				m_variables[name] = v = new T();
			return (T)v;
		}
		public FsmFloat GetFsmFloat(string name) { return Get<FsmFloat>(name); }
		public FsmString GetFsmString(string name) { return Get<FsmString>(name); }
		public FsmVector3 GetFsmVector3(string name) { return Get<FsmVector3>(name); }
		public FsmGameObject GetFsmGameObject(string name) { return Get<FsmGameObject>(name); }
	}

	public abstract class FsmStateAction
	{
		public bool Finished { get; private set; }
		public virtual void Reset() { }
		public virtual void OnEnter() { }
		public virtual void OnUpdate() { }
		public void Finish() { Finished = true; }
		internal void Enter() { Finished = false; OnEnter(); }
	}

	public class FsmState
	{
		public readonly string Name;
		internal readonly List<Action> m_onEnter = new List<Action>();
		internal readonly List<Action> m_onExit = new List<Action>();
		internal readonly List<FsmStateAction> m_actions = new List<FsmStateAction>();
		internal readonly Dictionary<string, string> m_transitions = new Dictionary<string, string>();
		internal FsmState(string name) { Name = name; }
		public FsmState OnEnter(Action action) { m_onEnter.Add(action); return this; }
		public FsmState OnExit(Action action) { m_onExit.Add(action); return this; }
		public FsmState Action(FsmStateAction action) { m_actions.Add(action); return this; }
		public FsmState On(string fsmEvent, string toState) { m_transitions[fsmEvent] = toState; return this; }
	}

	public class Fsm
	{
		readonly PlayMakerFSM m_owner;
		internal Fsm(PlayMakerFSM owner) { m_owner = owner; }
		public void Event(string fsmEvent) { m_owner.SendEvent(fsmEvent); }
	}

	public enum ActionCategory { String }
	public enum UIHint { Variable }
	public sealed class ActionCategoryAttribute : Attribute { public ActionCategoryAttribute(ActionCategory category) { } }
	public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string text) { } }
	public sealed class RequiredFieldAttribute : Attribute { }
	public sealed class UIHintAttribute : Attribute { public UIHintAttribute(UIHint hint) { } }
}

public class PlayMakerFSM : MonoBehaviour
{
	readonly Dictionary<string, FsmState> m_states = new Dictionary<string, FsmState>();
	readonly Queue<string> m_queued = new Queue<string>();
	FsmState m_start, m_active;
	bool m_entering;

	public FsmVariables FsmVariables { get; private set; }
	public Fsm Fsm { get; private set; }
	public string ActiveStateName { get { return m_active == null ? "" : m_active.Name; } }

	public PlayMakerFSM()
	{
		FsmVariables = new FsmVariables();
		Fsm = new Fsm(this);
	}

	/// <summary>For the host: adds a state; the first one added is where the machine starts.</summary>
	public FsmState AddState(string name)
	{
		FsmState state = new FsmState(name);
		m_states[name] = state;
		if (m_start == null)
			m_start = state;
		return state;
	}

	void Awake()
	{
		if (m_start != null)
			Enter(m_start);
	}

	void Update()
	{
		if (m_active == null)
			return;
		foreach (FsmStateAction action in m_active.m_actions.ToArray())
			if (!action.Finished)
				action.OnUpdate();
	}

	public void SendEvent(string eventName)
	{
		if (m_entering) {
			m_queued.Enqueue(eventName);
			return;
		}
		string next;
		if (m_active != null && m_active.m_transitions.TryGetValue(eventName, out next))
			Enter(m_states[next]);
	}

	void Enter(FsmState state)
	{
		m_entering = true;
		try {
			if (m_active != null)
				foreach (Action a in m_active.m_onExit)
					a();
			m_active = state;
			foreach (Action a in state.m_onEnter)
				a();
			foreach (FsmStateAction action in state.m_actions)
				action.Enter();
		} finally {
			m_entering = false;
		}
		while (m_queued.Count > 0)
			SendEvent(m_queued.Dequeue());
	}
}
