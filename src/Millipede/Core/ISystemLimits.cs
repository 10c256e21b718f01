using System;

namespace Millipede.Core
{
	/// <summary>
	/// System Physical Memory.
	/// </summary>
	public interface ISystemLimits
	{
		/// <summary>
			/// Query physical memory size in bytes
			/// </summary>
			ulong DevicePhysicalMemory();
	}
}
