/*
 * A do-nothing IAudioEngine that lets the rest of the code run without sound: loading and playing
 * hand back fresh placeholder sound and voice objects, every name reports as loaded, and
 * unloading, clearing and synchronising have no effect. Enabled is only stored.
 */
using System;
using System.Collections.Generic;

namespace Millipede.Core
{
	public class NoAudioEngine : IAudioEngine
	{
		#region IAudioEngine implementation

		public bool Enabled { get; set; }

		public IAudioSound Load(string name, string group, bool stream = false, AudioPlayMode mode = AudioPlayMode.Replace, int voiceCount = 1)
		{
			return new NoAudioSound();
		}

		public IAudioVoice Play(string name, float volume = 1, float pan = 0, bool synchroniseStartTime = false)
		{
			return new NoAudioVoice();
		}

		public Dictionary<string, IAudioVoice> PlaySounds(string[] soundNames, float volume = 1, float pan = 0, bool synchroniseStartTime = false)
		{
			// The dictionary is empty even for a non-empty name list, so callers looping over the
			// result see no voices.
			return new Dictionary<string, IAudioVoice>();
		}

		public double GetDuration(string name)
		{
			// Engine-level durations are 0, while a placeholder voice reports 1.
			return 0;
		}

		public bool IsLoaded(string name)
		{
			// True for any name, so a load-state check always passes without loading.
			return true;
		}

		public void Unload(string name)
		{
		}

		public void Clear()
		{
		}

		public void ClearSound(string name)
		{
		}

		public void ClearGroup(string group)
		{
		}

		public void Synchronise()
		{
		}

		#endregion

		private class NoAudioSound : IAudioSound
		{
		}

		private class NoAudioVoice : IAudioVoice
		{
			#region IAudioVoice implementation

			public double GetDuration()
			{
				return 1;
			}

			public void SetVolume(float volume)
			{
			}

			public void SetPan(float pan)
			{
			}

			public void Clear()
			{
			}

			public void CleanUp()
			{
			}

			#endregion
		}
	}
}
