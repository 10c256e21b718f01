/*
 * Keeps one process-wide container. It hands back registered instances under the exact type they
 * were registered with, and otherwise builds concrete classes by reflection.
 */
namespace TinyIoC
{
    using System;
    using System.Linq;

    public class TinyIoCResolutionException : Exception
    {
        private const string ERROR_TEXT = "Unable to resolve type: {0}";

        public TinyIoCResolutionException(Type type)
            : base(String.Format(ERROR_TEXT, type.FullName))
        {
        }
    }

    /// <summary>
    /// The shared container: a registered instance is handed back as it is; an unregistered
    /// concrete class is built anew through its largest public constructor, whose parameters are
    /// resolved the same way.
    /// </summary>
    public sealed class TinyIoCContainer
    {
        private static readonly TinyIoCContainer _Current = new TinyIoCContainer();

        public static TinyIoCContainer Current
        {
            get { return _Current; }
        }

        private readonly SafeDictionary<Type, object> _RegisteredInstances = new SafeDictionary<Type, object>();

        public void Register<RegisterType>(RegisterType instance)
            where RegisterType : class
        {
            // The key is the generic type argument, not the instance's runtime type, and a second
            // registration for the same type replaces the first.
            _RegisteredInstances[typeof(RegisterType)] = instance;
        }

        public ResolveType Resolve<ResolveType>()
            where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        private object Resolve(Type type)
        {
            object instance;
            if (_RegisteredInstances.TryGetValue(type, out instance))
                return instance;

            // Interfaces and abstract classes can only come from a registration, so asking for an
            // unregistered one throws.
            if (!type.IsClass || type.IsAbstract)
                throw new TinyIoCResolutionException(type);

            // OrderByDescending keeps ties in GetConstructors order, which reflection does not
            // define, so two public constructors with equal parameter counts leave the choice
            // open.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
                throw new TinyIoCResolutionException(type);

            var parameters = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            // Built instances are not stored, so each Resolve of an unregistered class creates a
            // new one, and so does each resolution of its parameters.
            return constructor.Invoke(parameters);
        }
    }
}
