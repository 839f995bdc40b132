// Stand-in for Wintellect PowerCollections' Algorithms: RandomShuffleInPlace and FindLastIndexWhere.
using System;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
	public static class Algorithms
	{
		static Random random = new Random();

		public static void RandomShuffleInPlace<T>(IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--) {
				int j = random.Next(i + 1);
				T temp = list[i];
				list[i] = list[j];
				list[j] = temp;
			}
		}

		public static int FindLastIndexWhere<T>(IList<T> list, Predicate<T> predicate)
		{
			for (int i = list.Count - 1; i >= 0; i--) {
				if (predicate(list[i])) {
					return i;
				}
			}
			return -1;
		}
	}
}
