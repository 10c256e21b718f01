namespace Millipede.Core
{
	/// <summary>
	/// Whether it is a component of a state-machine or an imperitive state (as a property within the state-machine
	/// class, we require the state class to specify the base object type)
	/// </summary>
	public interface State<T>
	{
		/// <summary>
		/// Enter, Update and Exit each receive the owning object.
		/// </summary>
		void Enter(T owner);
		void Update(T owner);
		void Exit(T owner);
	}
}
