/*
 * Thin static wrappers around TinyIoC's global current container, registering one shared instance
 * per type and resolving it back.
 */
using TinyIoC;

namespace Millipede.Core
{
    public static class IoC
    {
        public static void RegisterSingleton<T>(T singleton) where T : class
        {
            TinyIoCContainer.Current.Register<T>(singleton);
        }

        public static T Resolve<T>() where T : class
        {
            return TinyIoCContainer.Current.Resolve<T>();
        }
    }
}
