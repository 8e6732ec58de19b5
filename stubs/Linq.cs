// Stand-in for the game's TorviNex.Linq helpers on arrays.
using System;

namespace TorviNex.Linq
{
	public static class ArrayExtensions
	{
		public static T Find<T>(this T[] array, Predicate<T> match) { return Array.Find(array, match); }
		public static bool Exists<T>(this T[] array, Predicate<T> match) { return Array.Exists(array, match); }
	}
}
