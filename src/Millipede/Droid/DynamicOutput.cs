/*
 * Software mixer that plays any number of float sample arrays through one mono 16-bit AudioTrack.
 * Callers add arrays with MixInOutput and get back a stream id for SetVolume, IsPlaying and Clear.
 * A background thread repeatedly calls NextBufferPlease, which sums every active item into a
 * 4096-sample buffer, and writes the result to the track. mixItems is shared between callers and
 * that thread, so each access to it locks the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using Android.Media;

using Millipede.Core;

namespace Millipede.Droid
{
	public class DynamicOutput : IDisposable
	{
		class MixItem
		{
			float[] samples;
			float volume;
			int index;

			public MixItem(int streamId, float[] samples, float volume, AudioPlayMode mode = AudioPlayMode.Replace)
			{
				this.streamId = streamId;
				this.samples = samples;
				this.volume = volume;
				this.index = 0;
				this.mode = mode;
			}

			/// <summary>
			/// Adds this item's next buffer.Length samples, scaled by volume, onto the buffer. At
			/// the end of the samples a Repeat item wraps to 0; any other item returns false at
			/// once and leaves the rest of the buffer untouched.
			/// </summary>
			public bool MixWith(ref float[] buffer)
			{
				for (int j = 0; j < buffer.Length; j++) {
					buffer [j] += samples [index] * volume;
					index++;

					if (index >= samples.Length) {
						if (mode == AudioPlayMode.Repeat) {
							index = 0;
						} else {
							return false;
						}
					}
				}

				return true;
			}

			public void SetVolume(float volume)
			{
				this.volume = volume;
			}

			public int streamId
			{
				get;
				private set;
			}

			public AudioPlayMode mode
			{
				get;
				private set;
			}
		}

		/// <summary>
		/// Static, so stream ids are unique across instances; the first is 1, which keeps ids apart
		/// from the -1 that voices use before they have played.
		/// </summary>
		static int StreamIdCount = 0;

		public System.Action<bool> RecordingStateChanged;

		int SampleRate;
		int Channels;

		int BufferSize = 4096;

		List<MixItem> mixItems;
		bool playing;
		int mixGeneration;
		Java.Lang.Thread mixThread;
		short[] workingBuffer;
		float[] workingBufferSamples = null;
		DateTime StartTime;

		public DynamicOutput(int sampleRate)
		{
			SampleRate = sampleRate;
			workingBuffer = new short[BufferSize];
			workingBuffer.Initialize ();
			workingBufferSamples = new float[BufferSize];

			mixItems = new List<MixItem> ();

			Resume ();
		}

		/// <summary>
		/// Runs on its own thread. The track is created, played and released here. The loop ends
		/// when playing is cleared, a newer thread is started or a write throws.
		/// </summary>
		private void MixThread(int generation)
		{
			var audioTrack = new AudioTrack (
				Android.Media.Stream.Music,
				SampleRate,
				ChannelOut.Mono,
				Android.Media.Encoding.Pcm16bit,
				BufferSize,
				AudioTrackMode.Stream
			);

			if (audioTrack == null) {
				Console.Write ("WARNING: AudioTrack could not be initialised! (DynamicOutput)");
				return;
			}

			audioTrack.Play ();

			// generation is captured when the thread starts; a later Resume increments
			// mixGeneration, so this loop exits even if playing is true again.
			while (playing && generation == mixGeneration) {
				try {
					NextBufferPlease ();
					audioTrack.Write (workingBuffer, 0, workingBuffer.Length);
				} catch (Exception ex) {
					Console.Out.WriteLine(ex.Message);
					break;
				}
			}
				
			audioTrack.Stop ();
			audioTrack.Release ();
			audioTrack = null;
		}

		public void Pause()
		{
			// Clearing mixThread lets the next Resume start a fresh thread; the old thread stops
			// after its current write.
			playing = false;
			mixThread = null;
		}

		public void Resume()
		{
			if (mixThread == null) {
				// Set here, so a Pause that comes before the thread runs still stops it.
				playing = true;
				var generation = ++mixGeneration;
				mixThread = new Java.Lang.Thread (new ActionRunnable (() => MixThread (generation)));
				mixThread.Daemon = true;
				mixThread.Start ();
			}
		}

		public bool HasOutput()
		{
			lock (mixItems) {
				return mixItems.Count > 0;
			}
		}

		public int MixInOutput(float[] samples, float volume, AudioPlayMode mode = AudioPlayMode.Replace)
		{
			StreamIdCount++;

			lock (mixItems) {
				mixItems.Add (new MixItem (StreamIdCount, samples, volume, mode));
			}

			return StreamIdCount;
		}

		public bool IsPlaying(int streamId)
		{
			lock (mixItems) {
				foreach (var mixItem in mixItems) {
					if (mixItem.streamId == streamId) {
						return true;
					}
				}
			}

			return false;
		}

		public void SetVolume(int streamId, float volume)
		{
			lock (mixItems) {
				foreach (var mixItem in mixItems) {
					if (mixItem.streamId == streamId) {
						mixItem.SetVolume (volume);
						break;
					}
				}
			}
		}

		public void Clear(int streamId)
		{
			lock (mixItems) {
				// Iterates a copy so the list can be changed; stream ids are unique, so at most
				// one item is removed.
				var array = mixItems.ToArray ();

				foreach (var mixItem in array) {
					if (mixItem.streamId == streamId) {
						mixItems.Remove (mixItem);
						break;
					}
				}
			}
		}


		public void NextBufferPlease()
		{
			StartTime = DateTime.UtcNow;

			// Zeroed first because mix items add into the buffer rather than overwrite it.
			for (int j = 0; j < workingBufferSamples.Length; j++) {
				workingBufferSamples [j] = 0;
			}

			lock (mixItems) {
				var array = mixItems.ToArray ();

				foreach (var mixItem in array) {
					// Items that run out are removed in the same pass as the buffer in which they
					// end.
					var stillActive = mixItem.MixWith (ref workingBufferSamples);

					if (!stillActive) {
						mixItems.Remove (mixItem);
					}
				}
			}

			for (int j = 0; j < workingBufferSamples.Length; j++) {
				var sample = workingBufferSamples [j];

				// Clamped to -1..1 because overlapping items can sum past full scale, then scaled
				// by 0.99 of short.MaxValue: 0.5 becomes 16219, and a sum of 1.4 clamps to 32439.
				if (sample > 1) {
					sample = 1;
				}
				else if (sample < -1) {
					sample = -1;
				}

				workingBuffer [j] = (short)((float)(sample * 0.99f) * short.MaxValue);
			}
		}

		#region IDisposable Implementation

		public void Dispose ()
		{
			// Only ends the mix loop; the thread itself stops and releases the track.
			playing = false;
		}

		#endregion
	}
}
