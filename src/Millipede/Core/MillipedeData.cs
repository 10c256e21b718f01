/*
 * Payload structs for microphone and orientation events, each pairing string constants that name
 * its events with the data fields those events carry.
 */
using OpenTK;

namespace Millipede.Core
{
	public struct MicrophoneData
	{
		public const string MicrophoneVoiceDetect = "MICROPHONE_VOICE_DETECT";
		public const string MicrophoneVoiceCancel = "MICROPHONE_VOICE_CANCEL";
		public const string MicrophoneVoiceComplete = "MICROPHONE_VOICE_COMPLETE";
		public float[] samples;
	}

	public struct OrientationData
	{
		public const string OrientationChanged = "ORIENTATION_CHANGED";
		public InterfaceOrient.Orientations orientation;
	}
}
