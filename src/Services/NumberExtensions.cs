/*
 * Converts byte counts to megabytes by dividing by 1,048,576, and fractions to whole percentages,
 * e.g. 0.256.Percent() gives 26.
 */
using System;

namespace HibernatingRhinos.Profiler.Client.Services
{
	public static class NumberExtensions
	{
		const double BytesInMegabyte = 1048576.0;

		public static double Megabytes(this int integer)
		{
			return integer / BytesInMegabyte;
		}

		public static double Megabytes(this double @double)
		{
			return @double / BytesInMegabyte;
		}

	    public static double Percent(this double @double)
        {
            return Math.Round(@double * 100);
        }
	}
}
