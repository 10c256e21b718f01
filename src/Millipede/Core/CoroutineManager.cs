/*
 * Keeps the list of running coroutines and steps each one per Update call, removing those that
 * report completion or cancellation. AddCoroutine starts the routine at once and tracks it only if
 * it stopped at a yield; a routine that ends without yielding is returned already completed.
 * Update and RemoveAllCoroutines loop over a copy of the list, so removing entries during the loop
 * is allowed.
 */
using System;
using System.Collections.Generic;

namespace Millipede.Core
{
    public class CoroutineManager : IDisposable
    {
        private List<Coroutine> coroutines;

        public CoroutineManager()
        {
            coroutines = new List<Coroutine>();
        }

        public Coroutine[] Coroutines => coroutines.ToArray();

        public Coroutine AddCoroutine(IEnumerator<IYield> enumerator)
        {
            Coroutine coroutine = new Coroutine(enumerator);
            if (coroutine.Start())
            {
                coroutines.Add(coroutine);
            }
            return coroutine;
        }

        /// <summary>
        /// When the routine is waiting on a nested coroutine, that coroutine is removed first,
        /// recursing down the whole chain. List.Remove does nothing for an entry that is not in the
        /// list.
        /// </summary>
        public void RemoveCoroutine(Coroutine coroutine, bool removeSubCoroutines = true)
        {
            if (coroutines != null && coroutine != null)
            {
                if (removeSubCoroutines && coroutine.Current != null && coroutine.Current is Coroutine)
                {
                    RemoveCoroutine(coroutine.Current as Coroutine, removeSubCoroutines);
                }

                coroutines.Remove(coroutine);
            }
        }

        public void RemoveAllCoroutines()
        {
            if (coroutines != null)
            {
                foreach (var coroutine in coroutines.ToArray())
                {
                    RemoveCoroutine(coroutine);
                }
            }
        }

        public void Update()
        {
            if (coroutines != null)
            {
                // Each tracked coroutine gets exactly one step per Update, in the order it was
                // added.
                foreach (var coroutine in coroutines.ToArray())
                {
                    if (coroutine != null && coroutine.StepAndCheckCompletion())
                    {
                        RemoveCoroutine(coroutine);
                    }
                }
            }
        }

        public void Dispose()
        {
            this.RemoveAllCoroutines();
            this.coroutines = null;
        }
    }
}
