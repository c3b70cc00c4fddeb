using UnityEngine;

namespace Alnolix.Utils
{
	public static class MathUtils
	{
		/// <summary>
		/// Picks an index with probability chances[i] / sum of chances. For 50, 0, 5 index 0 comes
		/// 50 times in 55 and index 1 never.
		/// </summary>
		public static int ChanceOfRandom(int[] chances)
		{
			int sum = 0;
			for (int i = 0; i < chances.Length; i++)
			{
				sum += chances[i];
			}

			int rnd = Random.Range(0, sum);
			for (int i = 0; i < chances.Length; i++)
			{
				rnd -= chances[i];
				if (rnd < 0)
					return i;
			}

			return chances.Length - 1;
		}
	}
}
