using System;
using System.Collections.Generic;

namespace GalriVo
{
	/// <summary>
	/// Random helpers on top of UnityEngine.Random, so Random.InitState makes them repeatable.
	/// </summary>
	public static class RandomUtils
	{
		public static T GetRandomEnum<T> ()
		{
			Array values = Enum.GetValues (typeof (T));
			return (T)values.GetValue (UnityEngine.Random.Range (0, values.Length));
		}

		/// <summary>
		/// Fisher-Yates: each position from the end swaps with a random one at or before it.
		/// </summary>
		public static void Shuffle<T> (this IList<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--) {
				int j = UnityEngine.Random.Range (0, i + 1);
				T temp = list [i];
				list [i] = list [j];
				list [j] = temp;
			}
		}
	}
}
