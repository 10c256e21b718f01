namespace Millipede.Core
{
	/// <summary>
	/// Represents a playing sound object in the engine
	/// </summary>
	public interface IAudioVoice
	{
		/// <summary>
		/// Returns the duration of the sound in seconds.
		/// </summary>
		/// <returns></returns>
		double GetDuration();
				
		/// <summary>
		/// Alters the volume or loudness of the sound playing.
		/// </summary>
		/// <param name="volume"></param>
		void SetVolume(float volume);

		/// <summary>
		/// Alters the pan of the sound from -1.0 to +1.0 (left to right)
		/// </summary>
		/// <param name="pan"></param>
		void SetPan(float pan);

		/// <summary>
		/// Stops the playback of the sound and reclaims the voice for other sounds.
		/// </summary>
		void Clear();

		/// <summary>
		/// Runs faster than clear and is used for cleaning up things like streaming associated with playback once the sound
		/// has played completely. This should be done each update cycle.
		/// </summary>
		void CleanUp();
	}
}
