/*
 * Compares two row-count arrays by their sums and gives an empty array a substitute value that
 * depends on the sort direction.
 */
using System.Collections;
using System.ComponentModel;

namespace HibernatingRhinos.Profiler.Client.Model.Sorting
{
   public class CountOfRowsComparer : IComparer
   {
      private ListSortDirection direction;

      public CountOfRowsComparer(ListSortDirection direction)
      {
         this.direction = direction;
      }

      public int Compare(object x, object y)
      {
         int[] firstRowCounts = x as int[];
         int[] secondRowCounts = y as int[];
         if (firstRowCounts == null || secondRowCounts == null)
         {
            // Both arguments must be int arrays; a null or any other type on either side throws.
            throw new System.InvalidOperationException("Object type must be int[]");
         }
         int rowCount1 = 0;
         if (firstRowCounts.Length == 0)
         {
            // An empty array becomes int.MaxValue when ascending and -1 when descending, so it
            // ranks beyond every real sum in either order.
            rowCount1 = (direction == ListSortDirection.Ascending) ? int.MaxValue : -1;
         }
         else
         {
            foreach (int count in firstRowCounts)
            {
               rowCount1 += count;
            }
         }

         int rowCount2 = 0;
         if (secondRowCounts.Length == 0)
         {
            rowCount2 = (direction == ListSortDirection.Ascending) ? int.MaxValue : -1;
         }
         else
         {
            foreach (int count in secondRowCounts)
            {
               rowCount2 += count;
            }
         }
         // The arrays [3, 4] and [10] give 7 - 10 = -3.
         return rowCount1 - rowCount2;
      }
   }
}
