// Stand-in for the engine's API (UnityEngine object model, messages, coroutines), written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		internal bool dead;
		public virtual string name { get; set; }

		static bool Eq(Object a, Object b) { object x = a, y = b; return x == null ? y == null || b.dead : y == null ? a.dead : x == y; }
		public static bool operator ==(Object a, Object b) { return Eq(a, b); }
		public static bool operator !=(Object a, Object b) { return !Eq(a, b); }
		public static implicit operator bool(Object o) { return !Eq(o, null); }
		public override bool Equals(object o) { return Eq(this, o as Object); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static GameObject Instantiate(GameObject original) { return (GameObject)Clone(original)[original]; }
		public static T Instantiate<T>(T original) where T : Object
		{
			var c = original as Component;
			var g = (object)c != null ? c.go : original as GameObject;
			return (T)((object)g == null ? ((Object)original).MemberwiseClone() : Clone(g)[original]);
		}

		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
		static Dictionary<object, object> Clone(GameObject g)
		{
			if (g == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var list = new List<Object>();
			Copy(g, map, list);
			foreach (var o in list)
			{
				FieldInfo[] fs;
				if (!fields.TryGetValue(o.GetType(), out fs))
				{
					var l = new List<FieldInfo>();
					for (var t = o.GetType(); t != typeof(object); t = t.BaseType)
						l.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.FieldType.IsValueType));
					fields[o.GetType()] = fs = l.ToArray();
				}
				foreach (var f in fs) f.SetValue(o, Map(f.GetValue(o), map));
			}
			var root = (GameObject)map[g];
			root.name = g.name + "(Clone)";
			root.transform.p = null;
			root.transform.localPosition = g.transform.position;
			foreach (var o in list) if (o is MonoBehaviour) Engine.Wake((MonoBehaviour)o);
			return map;
		}
		static void Copy(GameObject g, Dictionary<object, object> map, List<Object> list)
		{
			// MemberwiseClone copies every field, private ones included, and reference fields
			// other than Objects, arrays and List<T> stay shared with the original. Unity copies
			// only serialized fields.
			var n = (GameObject)g.MemberwiseClone();
			map[g] = n; list.Add(n); Engine.Created(n);
			foreach (var c in g.comps)
			{
				var k = (Component)c.MemberwiseClone();
				map[c] = k; list.Add(k);
				var b = k as MonoBehaviour;
				if (b != null) b.awoke = b.started = false;
			}
			foreach (var t in g.transform.kids) Copy(t.go, map, list);
		}
		static object Map(object v, Dictionary<object, object> map)
		{
			object r;
			if (v is Object) return map.TryGetValue(v, out r) ? r : v;
			var a = v as Array;
			if (a != null)
			{
				a = (Array)a.Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(Map(a.GetValue(i), map), i);
				return a;
			}
			if (v == null || !v.GetType().IsGenericType || v.GetType().GetGenericTypeDefinition() != typeof(List<>)) return v;
			var n = (IList)Activator.CreateInstance(v.GetType());
			foreach (var e in (IList)v) n.Add(Map(e, map));
			return n;
		}

		static IEnumerable<T> Find<T>() where T : Object
		{
			foreach (var g in Engine.objs)
				if (g.activeInHierarchy)
				{
					if (g is T) yield return (T)(Object)g;
					foreach (var c in g.comps) if (c is T) yield return (T)(Object)c;
				}
		}
		public static T FindObjectOfType<T>() where T : Object { return Find<T>().FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Find<T>().ToArray(); }

		/// <summary>
		/// Destruction happens at once, with OnDestroy sent and the object gone before Destroy
		/// returns, unlike Unity, which destroys at the end of the frame.
		/// </summary>
		public static void Destroy(Object o)
		{
			if (o == null) return;
			var g = o as GameObject;
			var c = o as Component;
			if (g != null)
			{
				var t = g.transform;
				if (t.p != null) t.p.kids.Remove(t);
				Kill(g);
			}
			else if (c != null) { c.go.comps.Remove(c); Engine.Gone(c); }
			else o.dead = true;
		}
		static void Kill(GameObject g)
		{
			g.dead = true;
			Engine.objs.Remove(g);
			foreach (var c in g.comps.ToArray()) Engine.Gone(c);
			foreach (var k in g.transform.kids.ToArray()) Kill(k.go);
		}
	}

	public class GameObject : Object
	{
		internal List<Component> comps = new List<Component>();
		internal bool act = true;
		internal SceneData sc;

		public GameObject(string name = "GameObject") { this.name = name; comps.Add(new Transform { go = this }); Engine.Created(this); }
		public Transform transform { get { return (Transform)comps[0]; } }
		public bool activeSelf { get { return act; } }
		public bool activeInHierarchy { get { var p = transform.p; return act && (p == null || p.go.activeInHierarchy); } }
		public void SetActive(bool value) { if (act == value) return; act = value; Changed(); }
		internal void Changed()
		{
			var l = new List<MonoBehaviour>();
			Collect(l, true);
			bool a = activeInHierarchy;
			// Deactivation stops coroutines and activation wakes behaviours, but no OnEnable or
			// OnDisable is sent here, unlike Unity.
			foreach (var b in l) if (a) Engine.Wake(b); else Engine.Stop(b);
		}
		public Scene scene { get { var t = transform; while (t.p != null) t = t.p; return new Scene { d = t.go.sc }; } }
		public T GetComponent<T>() { foreach (var c in comps) if (c is T) return (T)(object)c; return default(T); }
		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T { go = this };
			comps.Add(c);
			if (c is MonoBehaviour) Engine.Wake((MonoBehaviour)(Component)c);
			return c;
		}
		internal void Collect<T>(List<T> l, bool all)
		{
			if (!all && !activeInHierarchy) return;
			foreach (var c in comps) if (c is T) l.Add((T)(object)c);
			foreach (var k in transform.kids) k.go.Collect(l, all);
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public override string name { get { return go.name; } set { go.name = value; } }
		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); go.Collect(l, includeInactive); return l.ToArray(); }
	}

	public class Transform : Component
	{
		internal Transform p;
		internal List<Transform> kids = new List<Transform>();
		public Vector3 localPosition, localScale = Vector3.one;
		public Transform parent
		{
			get { return p; }
			set
			{
				// localPosition is kept, so reparenting moves the object in world space, unlike
				// Unity's parent setter, which keeps world position.
				go.sc = go.scene.d;
				if (p != null) p.kids.Remove(this);
				p = value;
				if (p != null) p.kids.Add(this);
				go.Changed();
			}
		}
		public Vector3 position
		{
			// World position is only the sum of local positions up the chain; scale and rotation
			// play no part, unlike Unity.
			get { return p == null ? localPosition : p.position + localPosition; }
			set { localPosition = p == null ? value : value - p.position; }
		}
	}

	public class Behaviour : Component { public bool enabled = true; }

	public class MonoBehaviour : Behaviour
	{
		internal bool awoke, started;
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { e = routine, owner = this };
			Engine.cos.Add(c);
			Engine.Step(c);
			return c;
		}
		public void StopCoroutine(IEnumerator routine) { foreach (var c in Engine.cos) if (c.owner == this && c.e == routine) c.done = true; }
		public void StopCoroutine(Coroutine routine) { routine.done = true; }
	}

	public sealed class Coroutine
	{
		internal IEnumerator e;
		internal MonoBehaviour owner;
		internal object wait;
		internal float until;
		internal int stamp;
		internal bool done;
		internal Coroutine() { }
	}

	public sealed class WaitForSeconds
	{
		internal float s;
		public WaitForSeconds(float seconds) { s = seconds; }
	}

	public class AsyncOperation { public bool isDone { get; internal set; } }
}
