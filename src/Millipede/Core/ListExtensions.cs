/*
 * Shuffles a list in place by swapping each slot, from the end down, with a random slot at or
 * before it.
 */
using System;
using System.Collections.Generic;

namespace Millipede.Core
{
	public static class ListExtensions
	{
		public static void Shuffle<T> (this IList<T> list)
		{
			int n = list.Count;  
			Random rnd = new Random();

			while (n > 1)
			{
				int k = (rnd.Next(0, n) % n);
				n--;
				T value = list[k];  
				list[k] = list[n];  
				list[n] = value;  
			}
		}
	}
}
