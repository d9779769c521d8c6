// Stand-in for the Unity engine, which does not run here: only the members that AudioController
// and the example call. No sound is rendered; Engine.RunFrame plays one frame as the engine would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		// Copies the GameObject and its components' fields, as a child of parent.
		public static GameObject Instantiate(GameObject original, Transform parent)
		{
			// Only the top object's components are copied, shallowly; Unity's Instantiate also
			// clones the children.
			var copy = new GameObject(original.name + "(Clone)");
			foreach (var c in original.components.Where(c => !(c is Transform)))
				copy.Add((Component)c.MemberwiseClone());
			copy.transform.parent = parent;
			return copy;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
		}

		public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

		internal Component Add(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			Engine.live.Add(c);
			(c as MonoBehaviour)?.Call("Awake");
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		readonly List<Transform> children = new List<Transform>();
		Transform _parent;

		public Transform parent
		{
			get => _parent;
			set
			{
				_parent?.children.Remove(this);
				_parent = value;
				value?.children.Add(this);
			}
		}

		public Transform Find(string name) => children.FirstOrDefault(t => t.gameObject.name == name);
	}

	public class MonoBehaviour : Component
	{
		internal readonly List<IEnumerator> routines = new List<IEnumerator>();

		// Runs to the first yield at once, then a step a frame.
		public void StartCoroutine(IEnumerator routine)
		{
			if (routine.MoveNext())
				routines.Add(routine);
		}

		public void StopCoroutine(IEnumerator routine) => routines.Remove(routine);

		internal void Call(string method) =>
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
	}

	public class AudioSource : Component
	{
		public AudioClip clip;
		/// <summary>
		/// Volume is not clamped here, unlike Unity, which keeps it between 0 and 1.
		/// </summary>
		public float volume = 1, pitch = 1, spatialBlend;
		public bool loop;
		public UnityEngine.Audio.AudioMixerGroup outputAudioMixerGroup;

		// Not Unity's: the last one-shot started, and its volume scale.
		public AudioClip oneShot;
		public float oneShotVolume;

		float clipLeft, oneShotLeft;

		public bool isPlaying => clipLeft > 0 || oneShotLeft > 0;
		public void Play() => PlayDelayed(0);
		/// <summary>
		/// Pitch is ignored, so playback lasts clip.length at any pitch; in Unity, pitch changes
		/// playback speed.
		/// </summary>
		public void PlayDelayed(float delay) => clipLeft = delay + (loop ? float.PositiveInfinity : clip.length);
		public void Stop() => clipLeft = oneShotLeft = 0;

		public void PlayOneShot(AudioClip clip, float volumeScale = 1)
		{
			oneShot = clip;
			oneShotVolume = volumeScale;
			oneShotLeft = Math.Max(oneShotLeft, clip.length);
		}

		internal void Advance(float dt)
		{
			clipLeft -= dt;
			oneShotLeft -= dt;
		}
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
			new AudioClip { name = name, length = (float)lengthSamples / frequency };
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; }
	}

	public static class Mathf
	{
		public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-6f;
		public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();
		public static int Range(int min, int max) => random.Next(min, max);
	}

	public class RangeAttribute : Attribute
	{
		public RangeAttribute(float min, float max) { }
	}

	// Not Unity's: the engine's frame loop.
	public static class Engine
	{
		internal static readonly List<Component> live = new List<Component>();

		// Runs Update, steps the coroutines and moves playback on by dt seconds.
		public static void RunFrame(float dt)
		{
			Time.deltaTime = dt;
			var all = live.ToArray();
			// Coroutines started during this frame's Update take their next step a frame later.
			var steps = all.OfType<MonoBehaviour>().SelectMany(b => b.routines.Select(r => (b, r))).ToArray();
			foreach (var b in all.OfType<MonoBehaviour>())
				b.Call("Update");
			// Yielded values are ignored, so each routine steps once a frame; Unity waits on
			// WaitForSeconds and the like.
			foreach (var (b, r) in steps)
				if (b.routines.Contains(r) && !r.MoveNext())
					b.routines.Remove(r);
			foreach (var s in all.OfType<AudioSource>())
				s.Advance(dt);
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			// Any name is stored and true is returned; Unity returns false for a parameter that is
			// not exposed.
			exposed[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value) => exposed.TryGetValue(name, out value);
	}

	public class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer;
	}
}
