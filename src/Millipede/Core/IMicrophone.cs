namespace Millipede.Core
{
	/// <summary>
	/// Exposes mic events. If any mic events occur while silent, exception will be thrown.
	/// </summary>
	public interface IMicrophone
	{
		/// <summary>
		/// This function plays back microphone samples any additional sounds which are playing. This allows us to perform real-time 
		/// modifications to a microphone input stream before puting it to the speakers. It also allows playback of microphone input
		/// to the speakers. This function takes care of synchronisation on the audio threads.
		/// </summary>
		/// <param name="samples"></param>
		void Playback(float[] samples, float volume);

		/// <summary>
		/// Use this function to alter how the microphone works. You can specify the maximum processing time, the minimum processing time and specify
		/// how much longer the microphone will stay in "duck" before going into "ignore" mode. If minSeconds is greater than maxSeconds then the parameters
		/// are flipped.
		/// </summary>
		/// <param name="minSeconds"></param>
		/// <param name="maxSeconds"></param>
		/// <param name="quietSecondsMultiplier"></param>
		void Configure(double minSeconds, double maxSeconds, double quietSecondsMultiplier = 0.5);

		/// <summary>
		/// This method will notify any listeners that the microphone has been in "ducking" mode
		/// for a particular period of time, or if enough time as elapsed while this mode was in place
		/// even though the dynamic microphone thresholds were not matched.
		/// </summary>
		/// <param name="forSeconds"></param>
		void Duck(double forSeconds);

		/// <summary>
		/// Use this method in order to enable or disable ducking globally
		/// </summary>
		/// <param name="value"></param>
		void SetDuckEnabled(bool value);

		/// <summary>
		/// Ignore some part of each sample that the microphone hears - a sample could be be 25ms long and you can ignore up to 800ms
		/// of audio per sample callback.
		/// </summary>
		/// <param name="value"></param>
		void SetIgnoreEnabled(bool value);
	}
}
