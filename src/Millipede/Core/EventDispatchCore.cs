namespace Millipede.Core
{
	/// <summary>
	/// Names of the events that the platform layer defers on the shared EventDispatch.
	/// </summary>
	public static class EventDispatchCore
	{
		public const string EventNameListenersChanged = ListenerEventData.ListenersChanged;

		public const string EventNameMicrophoneVoiceDetect = MicrophoneData.MicrophoneVoiceDetect;
		public const string EventNameMicrophoneVoiceCancel = MicrophoneData.MicrophoneVoiceCancel;
		public const string EventNameMicrophoneVoiceComplete = MicrophoneData.MicrophoneVoiceComplete;

		public const string EventNameTouchDown = "TOUCH_DOWN";
		public const string EventNameTouchMove = "TOUCH_MOVE";
		public const string EventNameTouchUp = "TOUCH_UP";
		public const string EventNameTouchCancel = "TOUCH_CANCEL";
	}
}
