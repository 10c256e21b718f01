namespace RALTAVIO
{
	/// <summary>
	/// Defines all camera sources available
	/// </summary>
	public enum CameraTextureSource
	{
		/// <summary>
		/// Default leaves the camera choice to the implementation.
		/// </summary>
		Default = 0,
		FrontCamera = 1,
		RearCamera = 2
	}
}
