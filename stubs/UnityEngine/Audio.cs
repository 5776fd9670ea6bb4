// Stand-in for the Unity engine (UnityEngine.AudioSource, AudioClip): play state and settings only; no sound is made.
namespace UnityEngine
{
	public sealed class AudioClip : Object { }

	public sealed class AudioSource : Behaviour
	{
		bool playing, paused;
		float vol = 1f;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
		// a started source counts as playing until stopped or paused (no audio clock runs here)
		public bool isPlaying => playing && !paused;

		public void Play() { playing = true; paused = false; }
		public void Play(ulong delay) => Play();
		public void Stop() { playing = false; paused = false; }
		public void Pause() { if (playing) paused = true; }
	}
}
