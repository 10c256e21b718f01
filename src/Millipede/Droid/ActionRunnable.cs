/*
 * Wraps a .NET Action as a Java IRunnable, so Android APIs that take a Runnable can run managed
 * code.
 */
using System;

using Java.Lang;

namespace Millipede.Droid
{
    public class ActionRunnable : Java.Lang.Object, IRunnable
    {
        private Action action;

        public ActionRunnable(Action action)
        {
            this.action = action;
        }

        public void Run()
        {
            action();
        }
    }
}
