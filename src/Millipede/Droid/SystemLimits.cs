/*
 * Reports the device's total physical memory in bytes by asking Android's ActivityManager to fill
 * a MemoryInfo and returning its TotalMem value as unsigned.
 */
using System;
using Android.App;
using Millipede.Core;

namespace Millipede.Droid
{
	/// <summary>
	/// Device Physical Memory.
	/// </summary>
	public class SystemLimits : ISystemLimits
	{
		public ulong DevicePhysicalMemory()
		{
			ActivityManager activityManager = ((ActivityManager)Android.App.Application.Context.GetSystemService (Android.Content.Context.ActivityService));
			ActivityManager.MemoryInfo memInfo = new ActivityManager.MemoryInfo ();
			activityManager.GetMemoryInfo (memInfo);
			return (ulong)memInfo.TotalMem;
		}
	}
}
