/*
 * Holds one named sound and a fixed pool of voices that play it. prepareSound decodes the bytes
 * into float samples with AudioEngine.ConvertMonoWav and builds the pool. Play then hands out
 * voices in turn, and each voice asks the engine to play it.
 */
using Millipede.Core;

using Android.Media;

namespace Millipede.Droid
{
	public class AudioSound : IAudioSound
	{
		public AudioSound(AudioEngine audioEngine, string name, int offset, int length, double duration)
		{
			this.AudioEngine = audioEngine;

			this.Name = name;
			this.Offset = offset;
			this.Length = length;
			this.Duration = duration;
		}

		public AudioEngine AudioEngine
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			private set;
		}

		public int Offset
		{
			get;
			private set;
		}

		public int Length
		{
			get;
			private set;
		}

		double Duration;

		public double GetDuration()
		{
			return Duration;
		}

		public bool Ready
		{
			get;
			private set;
		}

		public int SoundId
		{
			get;
			private set;
		}

		public byte[] Bytes
		{
			get;
			private set;
		}

		public float[] Samples
		{
			get;
			private set;
		}

		public string Group
		{
			get;
			private set;
		}

		public AudioPlayMode Mode
		{
			get;
			private set;
		}

		AudioVoice[]  voices;
		int nextVoice = 0;

		/// <summary>
		/// Must run before Play or Clear, because both index the voices array created here. Ready
		/// becomes true only once the pool exists, and voiceCount sets how many plays can be
		/// tracked at once.
		/// </summary>
		public void prepareSound(int soundId, byte[] bytes, string group, AudioPlayMode mode, int voiceCount)
		{
			this.SoundId = soundId;
			this.Bytes = bytes;
			this.Samples = Millipede.Droid.AudioEngine.ConvertMonoWav (bytes);
			this.Group = group;
			this.Mode = mode;

			voices = new AudioVoice[voiceCount];
			for (var j = 0; j < voiceCount; j++) {
				voices[j] = new AudioVoice(this);
			}

			this.Ready = true;
		}

		public AudioVoice Play(float volume = 1.0f, float pan = 0.0f)
		{
			// Voices are reused round-robin: with 3 voices, successive calls get voices 0, 1, 2
			// and then 0 again, whose StreamId is replaced by the new play.
			AudioVoice voice = voices [nextVoice];
			nextVoice = (nextVoice + 1) % voices.Length;

			voice.Play (volume, pan);

			return voice;
		}

		public void Clear()
		{
			for (var j = 0; j < voices.Length; j++) {
				voices [j].Clear ();
			}
		}

		/// <summary>
		/// Clears each voice's stream and drops the pool; voices is null-checked, so this can run
		/// even if prepareSound never did.
		/// </summary>
		public void CleanUp()
		{
			Name = null;
			Group = null;

			if (voices != null) {
				foreach (var voice in voices) {
					voice.CleanUp ();
				}
				voices = null;
			}
		}
	}
}
