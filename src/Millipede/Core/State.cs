using System;

namespace Millipede.Core
{
    /// <summary>
    /// A state in a state machine; its owner is passed to each hook. Whether it is a component of a
    /// state-machine or an imperitive state (as a property within the state-machine class, we
    /// require the state class to specify the base object type)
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

    /// <summary>
    /// State built from optional delegates; a null delegate makes that hook do nothing, and owner
    /// is not passed on.
    /// </summary>
    public class AnonState<T> : State<T> {
        public AnonState(string name = null, Action onEnter = null, Action onUpdate = null, Action onExit = null)
        {
            Name = name;
            OnEnter = onEnter;
            OnUpdate = onUpdate;
            OnExit = onExit;
        }

        public string Name { get; set; }
        public Action OnEnter { get; set; }
        public Action OnUpdate { get; set; }
        public Action OnExit { get; set; }

        public void Enter(T owner) { if (OnEnter != null) OnEnter(); }
        public void Update(T owner) { if (OnUpdate != null) OnUpdate(); }
        public void Exit(T owner) { if (OnExit != null) OnExit(); }
    }
}
