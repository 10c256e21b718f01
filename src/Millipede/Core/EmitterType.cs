/*
 * Lists the two emitter kinds, gravity and radial, with fixed integer values.
 */
namespace Millipede.Core
{
	public enum EmitterType
	{
		Gravity = 0,
		Radial = 1
	}
}
