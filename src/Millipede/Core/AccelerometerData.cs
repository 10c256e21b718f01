using OpenTK;

namespace Millipede.Core
{
	/// <summary>
	/// High-level sensor readings for a 3-axis accelerometer at a particular time. Intended for static consumption on the OpenTKAppDelegate,
	/// or any other device that needs to broadcast shared accel sensor data to external consumers using a distributed events system.
	/// </summary>
	public struct AccelerometerData
	{
		/// <summary>
		/// Event name under which readings of this struct are broadcast.
		/// </summary>
		public const string AccelerometerChanged = "ACCELEROMETER_CHANGED";
		/// <summary>
		/// Three vectors for one reading: gravity, user and total.
		/// </summary>
		public Vector3 gravity;
		public Vector3 user;
		public Vector3 total;
	}
}
