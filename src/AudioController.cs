/*
 * Plays music and sound effects from inspector lists of named clip sets, picking a set by
 * comparing its name with an enum tag's text. Awake clones the "Music" and "Effects" child sources
 * into a pair of music sources and a pool of ten effect sources, and takes the mixer from the
 * music source's output group. Tagged music cross-fades between the pair in a coroutine, while
 * SwitchMusic plays one clip per source in sync and Update fades between these layers on a timer.
 * PlayMusic sets _volTimer to zero, which ends that layering.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class AudioController : MonoBehaviour
{
	[System.Serializable]
	public class AudioItem
	{
		public AudioClip[] clips;

		[Range(0, 1)]
		public float volume = 1;

		[Range(-3, 3)]
		public float pitch = 1;
		public string name;
	}

	public List<AudioItem> MusicItems;
	public List<AudioItem> AudioItems;

	/// <summary>
	/// Set in Awake, so the last instance to wake wins.
	/// </summary>
	public static AudioController Instance { get; private set; }


	AudioMixer audioMixer;
	/// <summary>
	/// Lets the first PlayMusic call through even when its tag equals the enum's default value held
	/// in currentMusic.
	/// </summary>
	bool firstRun = true;
	/// <summary>
	/// Blocks only the effect methods, not music.
	/// </summary>
	bool Disabled;


	void Awake()
	{
		Instance = this;
		ConnectAudioSource();
		// ConnectAudioSource must run first, and the Music source needs a mixer group assigned.
		audioMixer = musicSource.outputAudioMixerGroup.audioMixer;
	}

	public void SetMusicVolume(float vol)
	{
		// Maps 0..1 to -10..6 dB, e.g. 0.5 gives -2 dB, while exactly 0 mutes at -80 dB.
		float newVol = -10f + vol * 16f;
		audioMixer.SetFloat("MusicVolume", vol == 0 ? -80 : newVol);
	}

	public void SetSFXVolume(float vol)
	{
		// Maps 0..1 to -10..5 dB, e.g. 0.5 gives -2.5 dB.
		float newVol = -10f + vol * 15f;
		audioMixer.SetFloat("EffectsVolume", vol == 0 ? -80 : newVol);
	}

	AudioSource musicSource;
	AudioSource effectSource;
	AudioSource[] effectSources;
	AudioSource[] musicSources;
	/// <summary>
	/// Holds the running cross-fade so a later call can stop it.
	/// </summary>
	IEnumerator musicFade;

	AudioTag.AudioTagMusic currentMusic;

	void ConnectAudioSource()
	{
		musicSource = transform.Find("Music").GetComponent<AudioSource>();
		// Set before cloning so the copies loop too.
		musicSource.loop = true;

		musicSources = new AudioSource[2];
		musicSources[0] = musicSource;
		for (int i = 1; i < musicSources.Length; i++)
		{
			GameObject inst = Instantiate(musicSource.gameObject, transform);
			inst.name = "Music" + (i + 1);
			musicSources[i] = inst.GetComponent<AudioSource>();
		}

		effectSource = transform.Find("Effects").GetComponent<AudioSource>();
		effectSources = new AudioSource[10];
		effectSources[0] = effectSource;
		for (int i = 1; i < effectSources.Length; i++)
		{
			GameObject inst = Instantiate(effectSource.gameObject, transform);
			inst.name = "Effects" + (i + 1);
			effectSources[i] = inst.GetComponent<AudioSource>();
		}
	}

	public void SetAudioOn(bool enable)
	{
		Disabled = !enable;
	}

	public void PlayMusic(AudioTag.AudioTagMusic musicTag)
	{
		// Requesting the track already chosen is ignored, while an unknown tag returns below
		// without changing state.
		if (!firstRun && currentMusic == musicTag)
			return;
		var music = GetMusicByTag(musicTag);
		if (music == null)
			return;
		firstRun = false;
		currentMusic = musicTag;
		PlayMusic(music);
	}

	public void PlayMusic(AudioItem music)
	{
		AudioSource curr = musicSources[0];
		AudioSource next = musicSources[1];

		// The silent source takes the new track, so the one playing becomes curr and fades out.
		if (next.isPlaying)
		{
			next = musicSources[0];
			curr = musicSources[1];
		}

		next.volume = 0;
		// Random.Range with ints excludes the max, so any index of a non-empty clips array can be
		// picked.
		next.clip = music.clips[UnityEngine.Random.Range(0, music.clips.Length)];

		next.pitch = music.pitch;
		next.Play();
		// A fade still running would stop the source that now plays this track.
		if (musicFade != null)
			StopCoroutine(musicFade);
		StartCoroutine(musicFade = ChangeMusic(next, curr, music.volume));
		// Update no longer changes layers.
		_volTimer = 0;

	}

	/// <summary>
	/// clips needs at least as many entries as musicSources (two), one layer per source, all
	/// started together so they stay in step.
	/// </summary>
	public void SwitchMusic(AudioItem music)
	{
		if (musicFade != null)
			StopCoroutine(musicFade);
		_musicDefaultVolume = music.volume;
		for (int i = 0; i < musicSources.Length; i++)
		{
			AudioSource source = musicSources[i];
			source.volume = 0;
			source.pitch = music.pitch;
			source.clip = music.clips[i];
			source.Play();
		}
		_currentMusicClip = UnityEngine.Random.Range(0, musicSources.Length);
		musicSources[_currentMusicClip].volume = _musicDefaultVolume;
		// E.g. a 30 s clip gives the first switch at 28.9 s.
		_volTimer = musicSources[_currentMusicClip].clip.length - 1.1f;
	}

	float _musicDefaultVolume = 1f;
	/// <summary>
	/// Above zero only while layered music is active.
	/// </summary>
	float _volTimer = 0;
	int _currentMusicClip = 0;
	void Update()
	{
		if (_volTimer > 0)
		{
			_volTimer -= Time.deltaTime;
			if (_volTimer <= 0)
			{
				int newClip = UnityEngine.Random.Range(0, musicSources.Length);
				// Later checks come every clip length minus 0.7 s; drawing the current layer again
				// just restarts the timer.
				_volTimer = musicSources[newClip].clip.length - .7f;
				if (newClip != _currentMusicClip)
				{
					StartCoroutine(ChangeVolume(musicSources[newClip], _musicDefaultVolume));
					StartCoroutine(ChangeVolume(musicSources[_currentMusicClip], 0));

					_currentMusicClip = newClip;
				}
			}
		}
	}

	IEnumerator ChangeMusic(AudioSource nextAudio, AudioSource currentAudio, float targetVol)
	{
		float fTimeCounter = 0;
		float timer = Time.deltaTime;
		while (!Mathf.Approximately(fTimeCounter, 1))
		{
			// Rate 0.85 per second of the time a step spans makes the cross-fade last about 1.2 s,
			// in steps at least 0.03 s apart.
			fTimeCounter = Mathf.Clamp01(fTimeCounter + timer * .85f);
			if (currentAudio.isPlaying)
			{
				// Scaling by (1 - progress) at each step makes the old track fall faster than the
				// new one rises, reaching 0 when progress hits 1.
				currentAudio.volume = currentAudio.volume * (1 - fTimeCounter);
			}

			nextAudio.volume = targetVol * fTimeCounter;
			timer = 0;
			while (timer <= .03f)
			{
				timer += Time.deltaTime;
				yield return null;
			}
		}

		currentAudio.Stop();
		StopCoroutine(ChangeMusic(nextAudio, currentAudio, targetVol));
	}

	static IEnumerator ChangeVolume(AudioSource volAudio, float target)
	{
		float fTimeCounter = 0;
		float timer = Time.deltaTime;
		while (!Mathf.Approximately(fTimeCounter, 1))
		{
			// Rate 5 makes the change take about 0.2 s.
			fTimeCounter = Mathf.Clamp01(fTimeCounter + timer * 5);
			// Each step moves the fraction fTimeCounter of the remaining distance, e.g. 0 to 1
			// with steps of 0.15 and 0.30 gives 0.15 then 0.405, and the target exactly at 1.
			volAudio.volume = Mathf.Lerp(volAudio.volume, target, fTimeCounter);
			timer = 0;
			while (timer <= .03f)
			{
				timer += Time.deltaTime;
				yield return null;
			}
		}
	}

	public AudioClip GetClip(AudioItem effect)
	{
		return effect.clips[UnityEngine.Random.Range(0, effect.clips.Length)];
	}

	public void Play(AudioTag.AudioTagEffect effectTag, float overrideVolume = -1)
	{
		// An overrideVolume of -1 means the item's own volume is used.
		if (Disabled || effectTag == AudioTag.AudioTagEffect.None)
			return;
		var effect = GetAudioByTag(effectTag);
		if (effect != null && effect.clips != null)
		{
			if (effectSource == null)
				ConnectAudioSource();
			var source = GetFreeSource();
			// Zero makes the sound fully 2D.
			source.spatialBlend = 0;
			// When all ten sources are busy the first is reused, and this pitch then also applies
			// to one-shots still sounding on it.
			source.pitch = effect.pitch;
			source.PlayOneShot(GetClip(effect), overrideVolume == -1 ? effect.volume : overrideVolume);
		}
	}

	

	public void PlayDelayed(AudioTag.AudioTagEffect effectTag, float delay, float overrideVolume = -1)
	{
		if (Disabled || effectTag == AudioTag.AudioTagEffect.None)
			return;
		var effect = GetAudioByTag(effectTag);
		if (effect != null && effect.clips != null)
		{
			if (effectSource == null)
				ConnectAudioSource();
			var source = GetFreeSource();
			source.spatialBlend = 0;
			source.pitch = effect.pitch;
			// Unlike PlayOneShot this sets the clip and volume on the source itself.
			source.clip = GetClip(effect);
			source.volume = overrideVolume == -1 ? effect.volume : overrideVolume;
			source.PlayDelayed(delay);
		}
	}

	public void PlayWithSource(AudioTag.AudioTagEffect effectTag, AudioSource aSource)
	{
		if (Disabled || effectTag == AudioTag.AudioTagEffect.None)
			return;
		var effect = GetAudioByTag(effectTag);
		if (effect != null && effect.clips != null)
		{
			// The caller's source keeps its own spatial and volume settings.
			aSource.pitch = effect.pitch;
			aSource.PlayOneShot(GetClip(effect));
		}
	}

	/// <summary>
	/// Returns the first idle source, checking the original first, or the original when all ten are
	/// busy.
	/// </summary>
	AudioSource GetFreeSource()
	{
		AudioSource source = effectSource;
		if (source.isPlaying)
		{
			for (int i = 1; i < effectSources.Length; i++)
			{
				if (!effectSources[i].isPlaying)
				{
					return effectSources[i];
				}
			}
		}
		return source;
	}

	public AudioItem GetAudioByTag(AudioTag.AudioTagEffect effectTag)
	{
		// The first item whose name matches wins; null when none does.
		return AudioItems.FirstOrDefault((item) => item.name == effectTag.ToString());
	}
	AudioItem GetMusicByTag(AudioTag.AudioTagMusic musicTag)
	{
		return MusicItems.FirstOrDefault((item) => item.name == musicTag.ToString());
	}
}
