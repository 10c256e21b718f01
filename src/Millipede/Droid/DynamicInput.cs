/*
 * Captures microphone audio and delivers it as float samples. Start picks a working AudioRecord
 * through findAudioRecord and raises RecordingStateChanged. It then reads buffers in a loop,
 * converts each with AudioEngine.ConvertBytes and passes the result to onBroadcast. Stop only sets
 * a flag that the loop checks between reads; once the loop exits, the recorder is stopped and
 * released and the state change is raised again.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

using Android.Media;

using Millipede.Core;
using System.Linq;

namespace Millipede.Droid
{
	public class DynamicInput
	{
		#region Events

		public delegate void OnBroadcast(DynamicInputData data);

		public OnBroadcast onBroadcast;
		public Action<bool> RecordingStateChanged;

		#endregion

		private readonly int bufferSize;
		private int attemptSampleRate;

		byte[] audioBuffer;

		private bool endRecording = false;
		private bool isRecording = false;

		AudioRecord audioRecord;

		public DynamicInput(int attemptSampleRate, int bufferSize)
		{
			this.attemptSampleRate = attemptSampleRate;
			this.bufferSize = bufferSize;
		}

		public bool IsRecording
		{
			get { return isRecording; }
		}

		public async void Start()
		{
			endRecording = false;
			// Sized to hold bufferSize 16-bit samples; the same byte length is passed on as the
			// AudioRecord buffer size.
			audioBuffer = new byte[bufferSize * sizeof(short)];

			// Moves the requested rate to the front, so 16000 gives 16000, 44100, 22050, 11025,
			// 8000; a rate not in SampleRates is just prepended.
			var sampleRates = new List<int> (SampleRates);
			sampleRates.Remove (attemptSampleRate);
			sampleRates.Insert (0, attemptSampleRate);

			audioRecord = findAudioRecord (sampleRates.ToArray(), AudioSource.Mic, audioBuffer.Length);

			if (audioRecord != null) {
				isRecording = true;
				RaiseRecordingStateChangedEvent ();

				audioRecord.StartRecording ();

				// The loop ends when Stop is called or a read throws; either way the recorder is
				// stopped and released below.
				while (!endRecording) {
					try {
						var length = await audioRecord.ReadAsync (audioBuffer, 0, audioBuffer.Length);

						if (length > 0 && onBroadcast != null) {
							var data = new DynamicInputData ();
							data.samples = AudioEngine.ConvertBytes (audioBuffer, length, audioRecord.AudioFormat, audioRecord.SampleRate);
							onBroadcast(data);
						}
					} catch (Exception ex) {
						System.Console.Out.WriteLine (ex.Message);
						break;
					}
				}

				audioRecord.Stop ();
				audioRecord.Release ();

				isRecording = false;
				RaiseRecordingStateChangedEvent ();
			} else {
				System.Console.WriteLine ("WARNING: could not initalise an audio record object, try restarting the device - it may clear an unreleased audio record object.");
			}
		}

		public struct DynamicInputData
		{
			public DynamicInput dynamicInput;
			public float[] samples;
		}

		public void Stop()
		{
			endRecording = true;
		}

		private void RaiseRecordingStateChangedEvent ()
		{
			if (RecordingStateChanged != null) {
				RecordingStateChanged (isRecording);
			}
		}

		public AudioRecord findAudioRecord(int[] attemptSampleRates, AudioSource source = AudioSource.Default, int bufferSize = 0)
		{
			// Tries every rate in order, 16-bit before 8-bit, mono only, and returns the first
			// recorder that initialises, or null when none does.
			foreach (int rate in attemptSampleRates) 
			{
				Encoding[] allowedEncodings = new Encoding[] { Encoding.Pcm16bit, Encoding.Pcm8bit };

				foreach (var encoding in allowedEncodings) 
				{
					ChannelIn[] allowedChannels = new ChannelIn[] { ChannelIn.Mono };

					foreach (var channel in allowedChannels) 
					{
						try 
						{
							System.Console.WriteLine("Attempting rate {0}Hz, bits: {1}, channel: {2}", rate, encoding, channel);

							// 0 asks for the device minimum for this rate, channel and encoding.
							if (bufferSize == 0) 
							{
								bufferSize = AudioRecord.GetMinBufferSize (rate, channel, encoding);
							}

							if (bufferSize != (int)TrackStatus.ErrorBadValue)
							{
								var recorder = new AudioRecord(source, rate, channel, encoding, bufferSize);

								// A recorder that fails to initialise is released at once and the
								// next combination is tried; exceptions are logged and likewise
								// move on.
								if (recorder.State == State.Initialized) {
									System.Console.WriteLine("Initialised - using rate {0}Hz, bits: {1}, channel: {2}", rate, encoding, channel); 
									return recorder;
								}
								recorder.Release ();
							}
						} catch (Exception ex) {
							System.Console.WriteLine ("Exception, keep trying: {0}", ex);
						}
					}
				}
			}

			return null;
		}

		public static int[] SampleRates = { 44100, 22050, 16000, 11025, 8000 };
	}
}
