// Stand-in for the engine's API (UnityEngine.SceneManagement; scenes are built by host-registered builders), written for this project.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	internal class SceneData
	{
		internal string name;
		internal bool loaded = true;
	}

	public struct Scene
	{
		internal SceneData d;
		public string name { get { return d == null ? null : d.name; } }
		public bool isLoaded { get { return d != null && d.loaded; } }
		public bool IsValid() { return isLoaded; }
		public GameObject[] GetRootGameObjects() { var s = d; return Engine.objs.Where(g => g.sc == s && g.transform.p == null).ToArray(); }
	}

	public static class SceneManager
	{
		public static int sceneCount { get { return Engine.scenes.Count; } }
		public static Scene GetSceneAt(int index) { return new Scene { d = Engine.scenes[index] }; }
		public static Scene GetSceneByName(string name) { return new Scene { d = Engine.scenes.Find(s => s.name == name) }; }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Load(sceneName, mode); }
		/// <summary>
		/// LoadSceneAsync builds the scene at once and returns an operation already done, unlike
		/// Unity, which finishes loading on a later frame.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Load(sceneName, mode) ? new AsyncOperation { isDone = true } : null; }
		public static void UnloadScene(string sceneName) { Unload(Engine.scenes.Find(s => s.name == sceneName)); }

		static void Unload(SceneData d)
		{
			if (d == null) return;
			foreach (var g in new Scene { d = d }.GetRootGameObjects()) Object.Destroy(g);
			d.loaded = false;
			Engine.scenes.Remove(d);
		}
		static bool Load(string name, LoadSceneMode mode)
		{
			Action build;
			if (!Engine.reg.TryGetValue(name, out build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
				return false;
			}
			if (mode == LoadSceneMode.Single) foreach (var s in Engine.scenes.ToArray()) if (s != Engine.main) Unload(s);
			var d = new SceneData { name = name };
			Engine.scenes.Add(d);
			Engine.Build(d, build);
			return true;
		}
	}
}
