/*
 * Draws random positive nonzero int keys, optionally rejecting ones already in a collection, and
 * throws ApplicationException after ten failed draws.
 */
using System;
using System.Collections.Generic;

namespace Gravity.DOB
{
	public static class NetworkObjectUtility
	{
		private const int UniqueKeyMaxIterationCount = 10;

		public static int GenerateKey(ICollection<int> keys)
		{
			int key;
			int i = 0;

			do
			{
				if (i >= UniqueKeyMaxIterationCount)
				{
					throw new ApplicationException("Key generation failed");
				}

				// Masking clears the sign bit: a draw of -5 (0xFFFFFFFB) becomes 2147483643; zero
				// is redrawn.
				key = Utility.GenerateRandomInt32() & int.MaxValue;
				i++;
			}
			while (keys.Contains(key) || key == 0);

			return key;
		}

		public static int GenerateKey()
		{
			int key;
			int i = 0;

			do
			{
				if (i >= UniqueKeyMaxIterationCount)
				{
					throw new ApplicationException("Key generation failed");
				}

				key = Utility.GenerateRandomInt32() & int.MaxValue;
				i++;
			}
			while (key == 0);

			return key;
		}
	}
}
