/*
 * Tracks one playback of an AudioSound. Play stores the volume and pan and keeps the stream id
 * that the engine returns. Later volume changes, status checks and Clear reach the engine's
 * DynamicOutput through that id.
 */
using System;

using Millipede.Core;

namespace Millipede.Droid
{
	public class AudioVoice : IAudioVoice
	{
		static int keyCounter = 0;

		public AudioVoice(AudioSound audioSound)
		{
			this.AudioSound = audioSound;
			// keyCounter is static, so keys are unique across all voices of all sounds, starting
			// at 1.
			this.Key = ++keyCounter;
			// -1 means never played; updateVolume and Clear skip the output while it holds.
			this.StreamId = -1;
		}

		public AudioSound AudioSound
		{
			get;
			private set;
		}

		public int Key
		{
			get;
			private set;
		}

		public int StreamId
		{
			get;
			private set;
		}

		public float Volume
		{
			get;
			private set;
		}

		public float Pan
		{
			get;
			private set;
		}

		public double GetDuration()
		{
			return AudioSound.GetDuration ();
		}

		public void Play (float volume, float pan)
		{
			this.Volume = volume;
			this.Pan = pan;
			this.StreamId = AudioSound.AudioEngine.ProcessPlay (this);
		}

		/// <summary>
		/// True while the output still holds a mix item with this stream id; false once a
		/// non-repeating sound has played through or been cleared.
		/// </summary>
		public bool Playing => AudioSound.AudioEngine.DynamicOutput.IsPlaying (StreamId);

		public void SetVolume(float volume)
		{
			this.Volume = volume;
			updateVolume ();
		}

		public void SetPan(float pan)
		{
			this.Pan = pan;
			updateVolume ();
		}

		private void updateVolume()
		{
			if (StreamId != -1) 
			{
				AudioSound.AudioEngine.DynamicOutput.SetVolume (StreamId, Volume);
			}
		}

		private float left
		{
			get
			{
				var lv = Volume;
				if (Pan > 0)
				{
					lv *= 1 - Pan;
				}
				return lv;
			}
		}

		private float right
		{
			get
			{
				var rv = Volume;
				if (Pan < 0) 
				{
					rv *= 1 - Math.Abs(Pan);
				}
				return rv;
			}
		}

		public void Clear()
		{
			if (StreamId != -1) 
			{
				AudioSound.AudioEngine.DynamicOutput.Clear (StreamId);
			}
		}

		public void CleanUp()
		{
			Clear ();
		}
	}
}
