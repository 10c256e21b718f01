using System;
using System.Collections.Generic;

namespace Millipede.Core
{
	/// <summary>
	/// Describe how to play a file which is loaded multiple times concurrently
	/// </summary>
	public enum AudioPlayMode
	{
		/// <summary>
		/// New sounds will interrupt any currently playing sounds
		/// </summary>
		Replace = 0,

		/// <summary>
		/// Only play a new sound if there is not already one playing
		/// </summary>
		DoNotReplace = 1,

		/// <summary>
		/// If a new sound is played while an older sound is playing, then the older sound will fade to zero volume
		/// over its duration and the new sound with play with zero volume and fade in to its desired volume.
		/// </summary>
		ReplaceWithHigherVolume = 2,

		/// <summary>
		/// Sounds with this play mode will loop continously when played
		/// </summary>
		Repeat = 3
	}

	/// <summary>
	/// Describes how (or if at all) a sound should loop when it is played. If a sound is looped it should be stopped
	/// after a desired amount of time by calling Clear on it's IAudioVoice instance.
	/// </summary>
	public enum RepeatMode
	{
		/// <summary>
		/// The sound will play once and then be released
		/// </summary>
		None = 0,

		/// <summary>
		/// The sound will play over and over again and continue indefinitely until a call is made to Clear() on it's IAudioVoice instance.
		/// </summary>
		Loop = 1,

		/// <summary>
		/// The sound will play forwards to the end and then backwards to the start and then destroyed when signaleed to be Clear()
		/// </summary>
		PingPong = 2
	}

	/// <summary>
	/// Use this class to load, release and play audio. Loaded sounds are grouped together so that they can be
	/// unloaded by group. A loaded sound is IDisposable and calling Dispose on it will unload it from the engine.
	/// Note that each sound must have a unique name (a unique file name). Attempts to load the same sound twice will result in subsequent loads
	/// returning the instance with the same name that was loaded first.
	/// </summary>
	public interface IAudioEngine
	{
		#region public api	

		/// <summary>
		/// Turns audio on or off for the whole engine.
		/// </summary>
		bool Enabled { get; set; }

		/// <summary>
		/// Loads a sound into the audio system from the specified embedded file name and optionally associate the sound with the specified group
		/// so that it can be cleared out with other sounds of the same group. If the voice count is not one or less the engine will attempt to
		/// load the specified resource that many times and return a sound object that can play that many unique instances. Supplying two or more
		/// will also set the play mode to ReplaceWithHigherVolume. This allows you to set seperate IAudioVoices for a single IAudioSound. The caller is responsible
		/// for the intelligent disposal of audio voices such that they can be dynamically cleaned up, otherwise the "ReplaceWithHigherVolume" play mode will not function
		/// and different sounds with a new instance will be loaded.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="group"></param>
		/// <param name="stream">If the file should be not be loaded into memory after opening</param>
		/// <param name="mode">the behaviour when loading a sound with the same name as an existing one</param>
		/// <param name="voiceCount">the number of concurrent sounds to play of the same instance</param>
		/// <returns>A reference to the audio we loaded similar to a texture. </returns>
		IAudioSound Load(string name, string group, bool stream = false, AudioPlayMode mode = AudioPlayMode.Replace, int voiceCount = 1);


		/// <summary>
		/// Plays the specified sound and retursn a handle to the Voice object which can be queried or cleared.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="volume"></param>
		/// <param name="pan"></param>
		/// <returns></returns>
		IAudioVoice Play(string name, float volume = 1.0f, float pan = 0.0f, bool synchroniseStartTime = false);

		/// <summary>
		/// Plays each sound associated with the specified sound names. This function allows a user to synchronise multiple sounds so that
		/// they begin playback at exactly the same time. Note however, that complex sounds may have to trigger unsynchronised streams in the background
		/// and therefore break the factor for synchronised sound playback. For best results only use this function for sounds which are not using a stream
		/// mode for playing (which are usually large files and require more complex processing while playing).
		/// </summary>
		/// <param name="soundNames"></param>
		/// <param name="volume"></param>
		/// <param name="pan"></param>
		/// <param name="synchroniseStartTime">If this is set to true, then the start time will be uniform for all sounds, but positional sound will be ignored (will place all sounds relative to center)</param>
		/// <returns></returns>
		Dictionary<string, IAudioVoice> PlaySounds(string[] soundNames, float volume = 1.0f, float pan = 0.0f, bool synchroniseStartTime = false);

		/// <summary>
		/// Returns the duration of the audio in seconds
		/// </summary>
		/// <param name="name">The name of the sound to get the duration for</param>
		/// <returns>The duration in seconds of the sound specified or 0 if the sound isnt loaded</returns>
		double GetDuration(string name);

		/// <summary>
		/// Returns true if the sound is loaded in the engine
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		bool IsLoaded(string name);

		/// <summary>
		/// Unloads the audio with the specifed name from the sound engine (the underlying resource connected to that instance will be released
		/// and attempts to use the object for playback will fail.
		/// </summary>
		/// <param name="name"></param>
		void Unload(string name);

		/// <summary>
		/// Clears all the voices and playbacks and fully unloads all the sounds from the audio engine.
		/// </summary>
		void Clear();

		/// <summary>
		/// Clears the sound with the specified name from the engine and all resources associated with it.
		/// </summary>
		void ClearSound(string name);

		/// <summary>
		/// Clears all sounds from the engine and all resources associated with those sounds which have been added to the specified group.
		/// </summary>
		void ClearGroup(string group);

		/// <summary>
		/// Synchronise adjusts the buffer size to increase the start accuracy of the 
		/// sounds. Between each play function call, the playback will calculate a synchronisation
		/// time in which to start, provided Synchronise has been called after loading any sounds
		/// and before Playing.
		/// </summary>
		void Synchronise();

		#endregion
	}
}
