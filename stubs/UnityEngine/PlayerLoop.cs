// Stand-in for the Unity engine's player loop: sends Awake/OnEnable/Start/Update/LateUpdate/OnDisable/OnDestroy
// (found by reflection, public or private), runs coroutines and Invoke timers, destroys objects at the end of the
// frame. A message that throws is logged through Debug.LogException and the loop goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// Not a Unity API: the host's handle on the loop (the stand-in for what the Unity player does natively).
	public static class PlayerLoopHost
	{
		/// <summary>
		/// Each Frame call moves the clock by this fixed amount however much wall time has passed,
		/// unlike the Unity player, whose frames advance by the real time measured between them.
		/// </summary>
		public static float FrameStep = 1f / 30f;   // virtual seconds per frame
		public static void Frame() => PlayerLoop.Frame(FrameStep);
		public static void SendPause(bool paused) { PlayerLoop.Broadcast("OnApplicationPause", paused); if (paused) PlayerPrefs.Save(); }
		public static void SendFocus(bool focus) => PlayerLoop.Broadcast("OnApplicationFocus", focus);
		public static void SendQuit() { PlayerLoop.Broadcast("OnApplicationQuit", null); PlayerPrefs.Save(); }
		public static void SetScreen(int width, int height) { Screen.w = width; Screen.h = height; }
		public static void SetMouse(float x, float y, bool leftDown) { Input.mouse = new Vector3(x, y, 0f); Input.left_next = leftDown; }
		public static void PressKey(KeyCode key) => Input.keys_next.Add(key);
		public static void SetTouches(params Touch[] touches) => Input.touches_next = touches;  // from the next frame on
		public static void TypeText(string text) => TouchScreenKeyboard.Type(text);  // into the open keyboard, then done
		// Destroys every scene object (with OnDisable/OnDestroy), forgets coroutines, timers, time, input, the
		// PlayerPrefs cache and the logMessageReceived subscribers: the next boot starts clean.
		public static void Reset() { PlayerLoop.Reset(); OpenedUrls.Clear(); QuitRequested = false; }
		public static readonly List<string> OpenedUrls = new List<string>();  // Application.OpenURL calls
		public static bool QuitRequested;                                     // set by Application.Quit; the host then ends the run
	}

	internal static class PlayerLoop
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly HashSet<MonoBehaviour> awoken = new HashSet<MonoBehaviour>(), started = new HashSet<MonoBehaviour>(), enabled_sent = new HashSet<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		class Timer { public MonoBehaviour mb; public string method; public float at, rate; }
		static List<Timer> timers = new List<Timer>();
		static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo[]> methods = new Dictionary<(Type, string), MethodInfo[]>();
		static bool end_pass;

		/// <summary>
		/// A frame here sends only Start, Update and LateUpdate to behaviours, with no FixedUpdate
		/// or OnGUI, both of which Unity's own loop calls.
		/// </summary>
		internal static void Frame(float step)
		{
			Debug.main_thread = Environment.CurrentManagedThreadId;
			Time.Advance(step);
			Input.BeginFrame();
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (awoken.Contains(mb) && !started.Contains(mb) && mb.isActiveAndEnabled && !mb.destroyed)
				{
					started.Add(mb);
					if (Call(mb, "Start", null) is IEnumerator e) StartCoroutine(mb, e, "Start");
				}
			Send("Update");
			RunCoroutines(false);
			Send("LateUpdate");
			RunCoroutines(true);
			foreach (Timer t in timers.ToArray())
			{
				if (t.mb.destroyed) { timers.Remove(t); continue; }
				if (Time.time < t.at || !timers.Contains(t)) continue;
				if (t.rate < 0f) timers.Remove(t); else t.at += Math.Max(t.rate, 1e-4f);
				Call(t.mb, t.method, null);
			}
			for (int pass = 0; pass < 8 && doomed.Count > 0; pass++)
				foreach (var d in doomed.ToArray())
					if (d.Value <= Time.time) { doomed.Remove(d); d.Key.DestroyNow(); }
		}

		static void Send(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (started.Contains(mb) && !mb.destroyed && mb.isActiveAndEnabled) Call(mb, message, null);
		}

		internal static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (awoken.Contains(mb) && !mb.destroyed && mb.gameObject.activeInHierarchy) Call(mb, message, arg);
		}

		// Calls a message (or an Invoke/SendMessage target) by name; returns what it returns.
		internal static object Call(Object mb, string name, object arg)
		{
			Type type = mb.GetType();
			if (!methods.TryGetValue((type, name), out MethodInfo[] found))
			{
				var l = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition && !l.Exists(x => x.GetBaseDefinition() == m.GetBaseDefinition())) l.Add(m);
				methods[(type, name)] = found = l.ToArray();
			}
			MethodInfo pick = Array.Find(found, m => (m.GetParameters().Length == 1) == (arg != null)) ?? (arg != null ? Array.Find(found, m => m.GetParameters().Length == 0) : null);
			if (pick == null) return null;
			try { return pick.Invoke(mb, pick.GetParameters().Length == 1 ? new[] { arg } : null); }  // a message that throws is logged
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		// ---- object life ----
		internal static void Added(Component c)
		{
			if (!(c is MonoBehaviour mb)) return;
			behaviours.Add(mb);
			if (mb.gameObject.activeInHierarchy) Wake(mb);
		}

		// A clone joins the scene: its behaviours are registered, then woken where active.
		internal static void Entered(GameObject g)
		{
			foreach (Component c in g.components) if (c is MonoBehaviour mb) behaviours.Add(mb);
			foreach (Transform ch in g.transform.children) Entered(ch.gameObject);
		}

		static void Wake(MonoBehaviour mb)
		{
			if (awoken.Add(mb)) Call(mb, "Awake", null);
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy && enabled_sent.Add(mb)) Call(mb, "OnEnable", null);
		}

		static void Disable(MonoBehaviour mb)
		{
			if (enabled_sent.Remove(mb)) Call(mb, "OnDisable", null);
		}

		internal static void EnabledChanged(MonoBehaviour mb, bool value)
		{
			if (!awoken.Contains(mb)) return;
			if (value) Wake(mb); else Disable(mb);
		}

		// The object's activeInHierarchy flipped; its subtree follows (children inactive on their own stay as they are).
		internal static void ActivationChanged(GameObject g, bool active)
		{
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour mb && behaviours.Contains(mb))
				{
					if (active) Wake(mb);
					else { Disable(mb); coroutines.ForEach(co => { if (co.owner == mb) co.stopped = true; }); }
				}
			foreach (Transform ch in g.transform.children.ToArray())
				if (ch.gameObject.active_self) ActivationChanged(ch.gameObject, active);
		}

		internal static void Destroyed(Component c)
		{
			if (!(c is MonoBehaviour mb)) return;
			Disable(mb);
			if (awoken.Contains(mb)) Call(mb, "OnDestroy", null);
			behaviours.Remove(mb);
			awoken.Remove(mb); started.Remove(mb);
			StopCoroutines(mb, co => true);
			CancelInvoke(mb, null);
		}

		internal static void ScheduleDestroy(Object o, float at) { if (!doomed.Exists(d => ReferenceEquals(d.Key, o))) doomed.Add(new KeyValuePair<Object, float>(o, at)); }

		internal static IEnumerable<GameObject> AllSceneObjects()
		{
			var stack = new Stack<Transform>();
			for (int i = roots.Count - 1; i >= 0; i--) stack.Push(roots[i].transform);
			while (stack.Count > 0)
			{
				Transform t = stack.Pop();
				yield return t.gameObject;
				for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
			}
		}

		internal static IEnumerable<Object> SceneObjects(Type type)
		{
			foreach (GameObject g in new List<GameObject>(AllSceneObjects()))
			{
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (Component c in g.components) if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
			}
		}

		// ---- coroutines ----
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			var c = new Coroutine { owner = owner, method = method };
			c.stack.Add(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		// Runs the coroutine to its next wait; a yielded IEnumerator runs nested, at once.
		static void Step(Coroutine c)
		{
			c.step_frame = Time.frameCount; c.step_end = end_pass;
			while (!c.stopped)
			{
				IEnumerator top = c.stack[c.stack.Count - 1];
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); more = false; c.stopped = true; }
				if (!more)
				{
					c.stack.RemoveAt(c.stack.Count - 1);
					if (c.stack.Count == 0) { c.done = true; return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator sub) { c.stack.Add(sub); continue; }
				c.waiting = y;
				if (y is WaitForSeconds w) c.wait_until = Time.time + w.seconds;
				return;
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			end_pass = endOfFrame;
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (!c.stopped && !c.done && (c.owner.destroyed || c.owner.gameObject != null && !c.owner.gameObject.activeInHierarchy)) c.stopped = true;
				if (c.stopped || c.done) { coroutines.Remove(c); continue; }
				bool eof = c.waiting is WaitForEndOfFrame;
				if (eof != endOfFrame || c.step_frame == Time.frameCount && (!eof || c.step_end)) continue;
				bool ready = c.waiting switch
				{
					WaitForSeconds _ => Time.time >= c.wait_until,
					Coroutine other => other.done || other.stopped,
					AsyncOperation op => op.isDone,
					_ => true,
				};
				if (ready) Step(c);
			}
			end_pass = false;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			foreach (Coroutine c in coroutines) if (c.owner == (object)owner && which(c)) c.stopped = true;
		}

		// ---- Invoke timers ----
		internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate) => timers.Add(new Timer { mb = mb, method = method, at = Time.time + time, rate = rate });
		internal static void CancelInvoke(MonoBehaviour mb, string method) => timers.RemoveAll(t => t.mb == (object)mb && (method == null || t.method == method));
		internal static bool IsInvoking(MonoBehaviour mb, string method) => timers.Exists(t => t.mb == (object)mb && (method == null || t.method == method));

		internal static void Reset()
		{
			Application.ResetCallbacks();
			Debug.main_thread = -1;  // known again at the next frame
			foreach (GameObject g in roots.ToArray()) g.DestroyNow();
			roots.Clear(); behaviours.Clear(); awoken.Clear(); started.Clear(); enabled_sent.Clear();
			coroutines.Clear(); timers.Clear(); doomed.Clear();
			Time.Reset(); Input.Reset(); PlayerPrefs.Reset(); Resources.Clear(); TouchScreenKeyboard.open_one = null;
			Screen.w = 1280; Screen.h = 720;
		}
	}
}
