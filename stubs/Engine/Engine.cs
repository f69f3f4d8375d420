// Stand-in for the engine's API (the player loop the host drives: frames, taps, back key, pause, focus, scene builders), written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objs = new List<GameObject>();
		internal static List<Coroutine> cos = new List<Coroutine>();
		internal static List<MonoBehaviour> pending = new List<MonoBehaviour>();
		internal static Stack<SceneData> building = new Stack<SceneData>();
		internal static Dictionary<string, Action> reg = new Dictionary<string, Action>();
		internal static SceneData main = new SceneData { name = "Main" };
		internal static List<SceneData> scenes = new List<SceneData> { main };
		internal static string path = Path.Combine(Path.GetTempPath(), "UnityEngineStandIn");
		internal static int frame;
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		public static string PersistentDataPath { set { path = value; PlayerPrefs.d = null; } }
		public static void RegisterScene(string name, Action build) { reg[name] = build; }
		public static void PressBack() { Input.back = true; }
		public static void Pause(bool paused) { foreach (var b in Behaviours()) if (Live(b)) Send(b, "OnApplicationPause", paused); }
		public static void Focus(bool focused) { foreach (var b in Behaviours()) if (Live(b)) Send(b, "OnApplicationFocus", focused); }
		public static void Tap(GameObject g)
		{
			var c = g.GetComponent<Collider2D>();
			// OnMouseUpAsButton goes straight to the given object's behaviours, with no camera,
			// raycast or press needed, unlike Unity. Only an active object with an enabled
			// Collider2D gets it.
			if (g.activeInHierarchy && c != null && c.enabled) foreach (var b in g.comps.OfType<MonoBehaviour>().ToArray()) Send(b, "OnMouseUpAsButton");
		}
		public static void Frames(int n, float dt = 1 / 60f) { for (int i = 0; i < n; i++) Frame(dt); }
		/// <summary>
		/// Each frame sends only Start and Update and then steps coroutines. No FixedUpdate or
		/// LateUpdate is ever sent, unlike Unity.
		/// </summary>
		public static void Frame(float dt = 1 / 60f)
		{
			frame++;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.realtimeSinceStartup += dt;
			var bs = Behaviours();
			foreach (var b in bs) if (!b.started && b.enabled && Live(b)) { b.started = true; Send(b, "Start"); }
			foreach (var b in bs) if (b.started && b.enabled && Live(b)) Send(b, "Update");
			foreach (var c in cos.ToArray()) if (!c.done && Ready(c)) Step(c);
			cos.RemoveAll(c => c.done);
			Input.back = false;
		}
		public static void Reset()
		{
			foreach (var g in objs) { g.dead = true; foreach (var c in g.comps) c.dead = true; }
			foreach (var s in scenes) s.loaded = false;
			objs.Clear(); cos.Clear(); pending.Clear(); building.Clear(); reg.Clear();
			main = new SceneData { name = "Main" };
			scenes = new List<SceneData> { main };
			frame = 0;
			Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0f;
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.02f;
			Input.back = false;
			PlayerPrefs.d = null;
			Application.log = null;
		}

		static List<MonoBehaviour> Behaviours() { var l = new List<MonoBehaviour>(); foreach (var g in objs) l.AddRange(g.comps.OfType<MonoBehaviour>()); return l; }
		static bool Live(MonoBehaviour b) { return !b.dead && b.awoke && b.gameObject.activeInHierarchy; }
		internal static void Created(GameObject g) { g.sc = building.Count > 0 ? building.Peek() : main; objs.Add(g); }
		internal static void Wake(MonoBehaviour b)
		{
			if (b.awoke || !b.gameObject.activeInHierarchy) return;
			if (building.Count == 0) { b.awoke = true; Send(b, "Awake"); }
			else if (!pending.Contains(b)) pending.Add(b);
		}
		internal static void Build(SceneData d, Action build)
		{
			int n = pending.Count;
			building.Push(d);
			try { build(); }
			finally { building.Pop(); }
			var w = pending.GetRange(n, pending.Count - n);
			pending.RemoveRange(n, w.Count);
			foreach (var b in w) if (!b.awoke && !b.dead && b.gameObject.activeInHierarchy) { b.awoke = true; Send(b, "Awake"); }
		}
		internal static void Gone(Component c)
		{
			c.dead = true;
			var b = c as MonoBehaviour;
			if ((object)b == null) return;
			Stop(b);
			if (b.awoke) Send(b, "OnDestroy");
		}
		internal static void Stop(MonoBehaviour b) { foreach (var c in cos) if ((object)c.owner == b) c.done = true; }
		internal static void Send(MonoBehaviour b, string name, params object[] args)
		{
			var k = (b.GetType(), name);
			MethodInfo m;
			if (!methods.TryGetValue(k, out m))
			{
				var ts = args.Select(a => a.GetType()).ToArray();
				for (var t = k.Item1; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, ts, null);
				methods[k] = m;
			}
			if (m == null) return;
			try
			{
				var r = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null) as IEnumerator;
				if (r != null) b.StartCoroutine(r);
			}
			catch (Exception e) { Error(e); }
		}
		internal static void Step(Coroutine c)
		{
			try
			{
				if (!c.e.MoveNext()) { c.done = true; return; }
			}
			catch (Exception e) { c.done = true; Error(e); return; }
			c.wait = c.e.Current;
			c.stamp = frame;
			var w = c.wait as WaitForSeconds;
			c.until = w == null ? 0f : Time.time + w.s;
		}
		static bool Ready(Coroutine c)
		{
			var co = c.wait as Coroutine;
			var ww = c.wait as WWW;
			var op = c.wait as AsyncOperation;
			return frame > c.stamp && Time.time >= c.until && (co == null || co.done) && (ww == null || ww.isDone) && (op == null || op.isDone);
		}
		static void Error(Exception e) { Debug.Write(e.GetType().Name + ": " + e.Message, e.StackTrace, LogType.Error); }
	}
}
