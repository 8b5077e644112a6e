/*
 * Plays game sounds from an inspector list keyed by SoundName. One-shots go through the required
 * AudioSource and are throttled per name. Each looping sound gets its own added AudioSource,
 * tracked by name so it can later be stopped and destroyed. Initialize must run before PlaySound
 * because it fetches the main source. It also restores the sound and music toggles from
 * PlayerPrefs and starts the main theme when music is on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(AudioListener))]
public class AudioController : MonoBehaviour, IController
{
	public bool IsSoundsOn = true;
	public bool IsMusicOn = true;
	
	[Serializable]
	class Sound
	{
		public SoundName Name;
		public AudioClip Clip;
		[Range(0f, 1f)]
		public float Volume = 1f;
	}

	[Serializable]
	class LoopSound
	{
		public AudioSource AudioSource;
		public SoundName Name;

		public LoopSound(AudioSource audioSource, SoundName name)
		{
			AudioSource = audioSource;
			Name = name;
		}
	}
	
	class PlayedSound
	{
		public SoundName Name;
		public float LastPlayedTime;

		public PlayedSound(SoundName name, float lastPlayedTime)
		{
			Name = name;
			LastPlayedTime = lastPlayedTime;
		}
	}
	
	[SerializeField] 
	private List<Sound> _sounds;
	private AudioSource _mainAudioSource;
	private List<LoopSound> _loopSounds = new List<LoopSound>();
	/// <summary>
	/// Keeps the last play time per sound name, so repeats inside PlayThreshold seconds are
	/// dropped.
	/// </summary>
	private List<PlayedSound> _playedSounds = new List<PlayedSound>();
	private const float PlayThreshold = 0.05f;

	public void PlaySound(SoundName soundName)
	{
		if (!IsSoundExists(soundName)) 
			return;
		
		if (!IsSoundsOn) 
			return;
		// Example: a sound played at 1.00 s is ignored at 1.03 s, since 0.03 < 0.05, but plays
		// again at 1.06 s, which also resets its stored time.
		var foundSound = _playedSounds.Find(sound => sound.Name == soundName);
		if (foundSound != null && Time.time - foundSound.LastPlayedTime < PlayThreshold)
			return;
		if (foundSound == null)
		{
			_playedSounds.Add(new PlayedSound(soundName, Time.time));
		}
		else
		{
			foundSound.LastPlayedTime = Time.time;
		}
		_mainAudioSource.PlayOneShot(GetAudioClip(soundName), GetVolume(soundName));
	}
	
	public void PlayLoopSound(SoundName soundName)
	{
		// Refuses a second loop with the same name. While sounds are off it allows only MainTheme.
		// IsMusicOn is not checked here, so Initialize decides whether the theme starts.
		if (!IsSoundExists(soundName) || (_loopSounds != null && _loopSounds.Exists(sound => sound.Name == soundName)) || (!IsSoundsOn && soundName != SoundName.MainTheme))
			return;
		if (_loopSounds == null)
		{
			_loopSounds = new List<LoopSound>();
		}
		// A separate AudioSource per loop lets several loops play and be stopped independently.
		AudioSource audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.clip = GetAudioClip(soundName);
		audioSource.volume = GetVolume(soundName);
		audioSource.loop = true;
		audioSource.Play();
		_loopSounds.Add(new LoopSound(audioSource, soundName));
	}
	
	public void StopLoopSound(SoundName soundName)
	{
		if (!IsSoundExists(soundName) || _loopSounds == null)
			return;
		if (_loopSounds.Exists(sound => sound.Name == soundName))
		{
			LoopSound loopSound = _loopSounds.Find(sound => sound.Name == soundName);
			loopSound.AudioSource.Stop();
			Destroy(loopSound.AudioSource);
			_loopSounds.Remove(loopSound);
		}
	}
	
	public void StopAllLoopSounds(bool includingMainTheme = false)
	{
		if (_loopSounds == null || _loopSounds.Count == 0) 
			return;
		// Walks backwards because StopLoopSound removes entries from _loopSounds. The main theme
		// is kept unless includingMainTheme is true.
		for (int i = _loopSounds.Count - 1; i >= 0; i--)
		{
			if(_loopSounds[i].Name != SoundName.MainTheme || includingMainTheme)
				StopLoopSound(_loopSounds[i].Name);
		}
	}

	/// <summary>
	/// Assumes the name exists, since the public methods check IsSoundExists first. The first entry
	/// matching the name supplies both the clip and the volume.
	/// </summary>
	private AudioClip GetAudioClip(SoundName soundName)
	{
		return _sounds.Find(sound => sound.Name == soundName).Clip;
	}
	
	private float GetVolume(SoundName soundName)
	{
		return _sounds.Find(sound => sound.Name == soundName).Volume;
	}
	
	private bool IsSoundExists(SoundName soundName)
	{
		if (!_sounds.Exists(x => x.Name == soundName))
		{
			Debug.LogError( $"Sound {soundName} was not added to Audio Controller.");
			return false;
		}
		return true;
	}

	#region IController implementation

	public Type ControllerType => typeof(AudioController);
	public void Initialize()
	{
		_mainAudioSource = GetComponent<AudioSource>();
		// Missing keys default to 1, so sound and music start on.
		IsSoundsOn = PlayerPrefs.GetInt("Sounds Settings", 1) == 1;
		IsMusicOn = PlayerPrefs.GetInt("Music Settings", 1) == 1;
		if (IsMusicOn)
			PlayLoopSound(SoundName.MainTheme);
	}
	public void OnLevelLoad()
	{
		// Nothing to do.
	}
	public void EnableController()
	{
		// Nothing to do.
	}
	public void DisableController()
	{
		// Nothing to do.
	}

	#endregion
}
