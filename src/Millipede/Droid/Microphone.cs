using System;


using Millipede.Core;

using Android.Media;

namespace Millipede.Droid
{
#if __ANDROID__
	public class Microphone : IMicrophone
	{
		// MICROPHONE SAMPLE RATE

		private const int SampleRate = 44100;
		private const int StreamBufferSize = 1024;
		private const int LeadIn = 17640;
		private const int LeadOut = 8820;

		private const int StateInactive = 0;
		private const int StateDetectWait = 1;
		private const int StateDetect = 2;
		private const int StateRecording = 3;
		private const int StateIgnore = 4;

		private DateTime time;
		private bool timeSet;

		public int counter = 0;

		// THE MICROPHONE IS ALWAYS ON - WE ALWAYS RECORD - BUT WE GET A NOISE FLOOR LEVEL, AND WE DETECT WHEN OUT SAMPLE SPEAKS LOUDER THAN NOISE. SAMPLES REMAIN ACTIVE FOR X SECONDS AFTER THEY STOP SPEAKING

		AudioEngine audioEngine;

		protected MediaRecorder recorder;

		Millipede.Core.EventHandler eventHandler;

		DynamicInput dynamicInput;

		float[] ringBuffer;
		int ringBufferIndex;
		float lowRumble;

		int duckSamples;
		int underSamples;

		int detectStartWait;

		LevelBuffer restingLevelBuffer;
		LevelBuffer recentLevelBuffer;

		int state;

		double quietSeconds = 0.5;
		bool duckEnabled = true;

		// RECORDINGS LENGTH

		int minSamples;
		int maxSamples;
		int recordingLength;
		int recordBufferStart;

		public Microphone () : base ()
		{
			audioEngine = TinyIoC.TinyIoCContainer.Current.Resolve<IAudioEngine> () as AudioEngine;

			Configure (0.3, 4, 0.5);

			restingLevelBuffer = new LevelBuffer (SampleRate * 3, 0.01f);
			recentLevelBuffer = new LevelBuffer (SampleRate / 4, 0);

			state = StateInactive;

			eventHandler = new Core.EventHandler();
			eventHandler.Listen<ListenerEventData> (EventDispatchCore.EventNameListenersChanged, OnListenersChanged);
		}

		void OnListenersChanged(ListenerEventData listenerEventData)
		{
			var ed = EventDispatch.SharedInstance ();

			if (ed.HasListener (EventDispatchCore.EventNameMicrophoneVoiceDetect) || ed.HasListener (EventDispatchCore.EventNameMicrophoneVoiceCancel) || ed.HasListener (EventDispatchCore.EventNameMicrophoneVoiceComplete)) {
				if (dynamicInput == null) {
					BeginAudioInput ();
				}
			} else {
				if (dynamicInput != null) {
					EndAudioInput ();
				}
			}
		}

		public void Playback(float[] samples, float volume)
		{
			audioEngine.DynamicOutput.MixInOutput (samples, volume);

			Duck ((double)samples.Length / SampleRate);
		}

		// setting the seconds too high, will cause a hard limit to it, but it can be reset larger later

		public void Configure(double minSeconds, double maxSeconds, double quietSecondsMultiplier = 0.5)
		{
			lock (this) {
				quietSeconds = quietSecondsMultiplier;

				minSamples = (int)(minSeconds * SampleRate);
				maxSamples = (int)(maxSeconds * SampleRate);

				if (dynamicInput != null) {
					// incase we have more or less length changes
					RestartRingBuffer (maxSamples + StreamBufferSize + LeadIn + LeadOut);
				}
			}
		}

		private void BeginAudioInput()
		{
			lock (this) {
				if (dynamicInput == null) {
					RestartRingBuffer (maxSamples + StreamBufferSize + LeadIn + LeadOut);
					dynamicInput = new DynamicInput (SampleRate, StreamBufferSize);
					dynamicInput.onBroadcast += AudioOnBroadcast;
					dynamicInput.Start ();
				}

				SetState (StateDetectWait);
			}
		}

		private void EndAudioInput()
		{
			lock (this) {
				if (dynamicInput != null) {
					dynamicInput.onBroadcast -= AudioOnBroadcast;
					dynamicInput.Stop ();
					dynamicInput = null;
				}

				SetState (StateInactive);
			}
		}

		// gets called a lot

		public void Duck(double forSeconds)
		{		
			lock (this) {
				if (duckEnabled == false) {
					return;
				}

				int duration = (int)((forSeconds + 1.2) * SampleRate);

				if (duration > duckSamples) {
					duckSamples = duration;
				}

				if (state == StateRecording) {
					CancelRecording ();
				}
			}
		}

		public void SetDuckEnabled(bool value)
		{
			duckEnabled = value;
		}

		public void SetIgnoreEnabled(bool value)
		{
			if (value) {
				if (state == StateRecording) {
					CancelRecording ();
				}
				SetState (StateIgnore);
			} else {
				if (state == StateIgnore) {
					SetState (StateDetect);
				}
			}
		}
			
		void RestartRingBuffer(int ringBufferLength)
		{
			lock (this) {
				ringBuffer = new float[ringBufferLength];
				ringBuffer.Initialize ();
				ringBufferIndex = 0;
				lowRumble = 0;
				SetState (StateDetectWait);
			}
		}

		void StartRecording()
		{
			lock (this) {
				SetState (StateRecording);
				recordingLength = LeadIn;

				recordBufferStart = ringBufferIndex - LeadIn;

				if (recordBufferStart < 0) {
					recordBufferStart += ringBuffer.Length;
				}
			}

			EventDispatch.SharedInstance ().Defer (EventDispatchCore.EventNameMicrophoneVoiceDetect, null);
		}

		void CancelRecording()
		{
			lock (this) {
				SetState (StateDetectWait);
			}

			EventDispatch.SharedInstance ().Defer (EventDispatchCore.EventNameMicrophoneVoiceCancel, null);
		}

		void CompleteRecording (bool hitMax = false)
		{
			float[] samples = new float[recordingLength];

			lock (this) {
				SetState (StateDetectWait);
				samples = new float[recordingLength];

				var readPos = recordBufferStart;

				for (var j = 0; j < recordingLength; j++) {
					samples [j] = ringBuffer [readPos];

					readPos++;

					if (readPos >= ringBuffer.Length) {
						readPos = 0;
					}
				}

				AudioEffects.FadeIn (ref samples, LeadOut);
				AudioEffects.FadeOut (ref samples, LeadOut);
			}

			EventDispatch.SharedInstance ().Defer (EventDispatchCore.EventNameMicrophoneVoiceComplete, new MicrophoneData () {
				samples = samples
			});
		}

		void SetState(int newState)
		{
			lock (this) {
				state = newState;
				if (state == StateDetectWait) {
					detectStartWait = (int)(SampleRate * 0.125f);
				}
			}
		}

		void AudioOnBroadcast(DynamicInput.DynamicInputData e)
		{
			lock (this) {
				if (timeSet) {
					var since = (DateTime.UtcNow - time).TotalSeconds;

					if (since >= 1.0) {
						counter = 0;
						timeSet = false;
					}
				}

				if (timeSet == false) {
					timeSet = true;
					time = DateTime.UtcNow;
				}

				counter++;

				var samples = e.samples;
				var sampleCount = samples.Length;

				for (var j = 0; j < sampleCount; j++) {
					float inSample = samples [j];
					float sample = inSample - lowRumble;
					lowRumble = (lowRumble * 0.98f) + (inSample * 0.02f);

					if (duckSamples > 0) {
						duckSamples--;
					}

					ringBufferIndex++;

					if (ringBufferIndex >= ringBuffer.Length) {
						ringBufferIndex = 0;
					}

					ringBuffer [ringBufferIndex] = sample;

					restingLevelBuffer.Push (recentLevelBuffer.Push (sample * sample));

					if (state == StateDetectWait) {
						detectStartWait--;

						if (detectStartWait <= 0) {
							SetState (StateDetect);
						}
					} else if (state == StateDetect) {
						// not in record - see if we should start based on relative rms

						if (duckSamples > 0) {
							// testing to ignore voice recog whilst something duckable is playing
						} else if (recentLevelBuffer.RootAverage > restingLevelBuffer.RootAverage * 1.15f) {
							StartRecording ();
						}
					} else if (state == StateRecording) {
						// see if we should stop, smoothly or not because of full length 
						recordingLength++;

						if (recordingLength - LeadIn - LeadOut >= maxSamples) {
							CompleteRecording (true);
						} else {
							var progress = (float)recordingLength / maxSamples;
							var minimumAudioTarget =  0.75f + (progress * 0.5f);

							if (recentLevelBuffer.RootAverage < restingLevelBuffer.RootAverage * minimumAudioTarget) {
								underSamples++;

								if (underSamples > SampleRate * quietSeconds) {
									// did it wnat at least the minimum length - if not, try again
									if (recordingLength - LeadIn < minSamples) {
										CancelRecording ();
									} else {
										CompleteRecording ();
									}
								}
							} else {
								underSamples = 0;
							}
						}
					}
				}
			}
		}

		#region Dispose implementation

        public virtual void Dispose()
        {
            if (eventHandler != null)
            {
                eventHandler.Dispose();
                eventHandler = null;
            }
            EndAudioInput ();
        }

        #endregion
    }
#endif
}
