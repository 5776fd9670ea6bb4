// Stand-in for the Unity engine (UnityEngine.AudioSource, AudioClip): play state and settings only; no sound is made.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
		public int samples { get; internal set; }
		public int channels { get; internal set; }
		public int frequency { get; internal set; }
	}

	public sealed class AudioSource : Behaviour
	{
		bool playing, paused;
		float vol_drop, pitch_off;    // zero values give Unity's defaults (volume 1, pitch 1)
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; }
		public float pitch { get => 1f + pitch_off; set => pitch_off = value - 1f; }
		public float volume { get => 1f - vol_drop; set => vol_drop = 1f - Mathf.Clamp01(value); }
		// a started source counts as playing until stopped or paused (no audio clock runs here)
		public bool isPlaying => playing && !paused;

		public void Play() { playing = true; paused = false; }
		public void Play(ulong delay) => Play();
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { playing = false; paused = false; }
		public void Pause() { if (playing) paused = true; }
		public void UnPause() { paused = false; }
	}

	public sealed class AudioListener : Behaviour
	{
		static float vol = 1f;
		public static float volume { get => vol; set => vol = value; }
		public static bool pause { get; set; }
	}
}
