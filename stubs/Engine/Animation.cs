// Stand-in for the engine's API (legacy Animation and AnimationClip), written for this project.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		public AnimationClip clip;
		List<string> names = new List<string>();
		List<AnimationClip> clips = new List<AnimationClip>();
		string current;
		float end;

		public void AddClip(AnimationClip clip, string newName) { names.Add(newName); clips.Add(clip); }
		public AnimationClip GetClip(string name) { int i = names.LastIndexOf(name); return i < 0 ? null : clips[i]; }
		public bool Play(string animation)
		{
			var c = GetClip(animation);
			if (c == null) return false;
			current = animation;
			end = c.wrapMode == WrapMode.Loop ? float.PositiveInfinity : Time.time + c.length;
			return true;
		}
		public bool IsPlaying(string name) { return isPlaying && current == name; }
		public bool isPlaying { get { return current != null && Time.time < end; } }
		public void Stop() { current = null; }
	}

	// Loop plays until stopped; Default ends after the clip's length.
	public enum WrapMode { Default, Loop }

	public class AnimationClip : Object
	{
		public float length, sampledTime;
		public WrapMode wrapMode;
		public AnimationClip(string name, float length) { this.name = name; this.length = length; }
		/// <summary>
		/// SampleAnimation only records the time and poses nothing, unlike Unity, which applies the
		/// clip to the object at that time.
		/// </summary>
		public void SampleAnimation(GameObject go, float time) { sampledTime = time; }
	}
}
