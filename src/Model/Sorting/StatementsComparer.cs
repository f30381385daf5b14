/*
 * Sorts items by a column chosen through a resolver that maps each item to a column key and value.
 * Values that implement IComparable are compared directly, with the result negated for descending
 * order. Any other value falls to a comparer registered under the column key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace HibernatingRhinos.Profiler.Client.Model.Sorting
{
	/// <typeparam name="T">The type of object we would sort</typeparam>
	public class StatementsComparer<T> : IComparer<T>
	{
		public StatementsComparer(Func<T, KeyValuePair<string, object>> resolver, ListSortDirection direction)
		{
			SortColumnResolver = resolver;
			Direction = direction;

			Comparators = new ComparatorsRegistry();

			// Comparers for column values that are not IComparable, keyed by column name.
			Comparators.Register("RowCount", new CountOfRowsComparer(direction));
			Comparators.Register("Duration", new DurationComparer(direction));
			Comparators.Register("Alerts", new AlertsComparer());
			Comparators.Register("AvgDuration", new AvgDurationComparer(direction));
		}

		public Func<T, KeyValuePair<string, object>> SortColumnResolver { get; set; }

		public ListSortDirection Direction { get; set; }

		public ComparatorsRegistry Comparators { get; set; }

		public int Compare(T x, T y)
		{
			var value1 = SortColumnResolver(x).Value;

			var value2 = SortColumnResolver(y).Value;

			var comparable1 = value1 as IComparable;
			var comparable2 = value2 as IComparable;

			if (comparable1 != null && comparable2 != null)
			{
				if (Direction == ListSortDirection.Descending)
				{
					return -comparable1.CompareTo(comparable2);
				}

				return comparable1.CompareTo(comparable2);
			}

			// The key is taken from x only, so both values are assumed to come from the same
			// column.
			var comparer = Comparators.Resolve(SortColumnResolver(x).Key);

			if (Direction == ListSortDirection.Descending)
			{
				return -comparer.Compare(value1, value2);
			}

			return comparer.Compare(value1, value2);
		}
	}
}
