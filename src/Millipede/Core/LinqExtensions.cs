/*
 * Adds None, the negation of Any, as an extension on sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Millipede.Core
{
	public static class LinqExtensions
	{
		public static bool None<TSource>(this IEnumerable<TSource> source)
		{
			// A null source counts as empty, so None returns true instead of throwing.
			return source == null || !Enumerable.Any(source);
		}

		public static bool None<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
		{
			return source == null || !Enumerable.Any(source, predicate);
		}
	}
}
