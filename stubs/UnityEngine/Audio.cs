// Stand-in for the Unity engine API: audio sources and clips that keep their settings and play nothing; a source
// that does not loop is playing until its clip's length has passed in real time (a blank clip: to the frame's end);
// UnPause resumes only a source that Pause stopped while it played.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		bool m_playing;
		bool m_paused;
		double m_end;
		public bool isPlaying => m_playing && (loop || Time.unscaled <= m_end);
		public bool loop { get; set; }
		public bool mute { get; set; }
		public float volume { get; set; } = 1;
		public void Play() { m_playing = true; m_paused = false; m_end = Time.unscaled + (clip != null ? clip.length : 0); }
		public void Pause() { m_paused = isPlaying; m_playing = false; }
		public void UnPause() { m_playing |= m_paused; m_paused = false; }
		public void Stop() { m_playing = false; m_paused = false; }
	}
}
