/*
 * Shuffles an array in place with a Fisher–Yates pass, swapping each slot with a randomly chosen
 * slot at or after it.
 */
using System;

namespace Millipede.Core
{
	public static class ArrayExtensions
	{
		public static void Shuffle<T>(this T[] items)
		{
			Random random = new Random();
			for (int i = 0; i < items.Length - 1; i++)
			{
				int j = random.Next(i, items.Length);
				T swap = items[i];
				items[i] = items[j];
				items[j] = swap;
			}
		}
	}
}
