/*
 * Returns a new list ordered by the comparer; OrderBy is stable, so equal items keep their input
 * order.
 */
using System.Collections.Generic;
using System.Linq;

namespace HibernatingRhinos.Profiler.Client.Model.Sorting
{
   public static class SortExtensions
   {
      public static List<T> Sort<T>(this IList<T> collection, StatementsComparer<T> comparer)
      {
         return collection.OrderBy(x => x, comparer).ToList();
      }
   }
}
