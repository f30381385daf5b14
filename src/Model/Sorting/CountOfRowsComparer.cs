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
         int[] firstDurations = x as int[];
         int[] secondDurations = y as int[];
         if (firstDurations == null || secondDurations == null)
         {
            throw new System.InvalidOperationException("Object type must be int[]");
         }
         int duration1 = 0;
         if (firstDurations.Length == 0)
         {
            duration1 = (direction == ListSortDirection.Ascending) ? int.MaxValue : -1;
         }
         else
         {
            foreach (int count in firstDurations)
            {
               duration1 += count;
            }
         }

         int duration2 = 0;
         if (secondDurations.Length == 0)
         {
            duration2 = (direction == ListSortDirection.Ascending) ? int.MaxValue : -1;
         }
         else
         {
            foreach (int count in secondDurations)
            {
               duration2 += count;
            }
         }
         return duration1 - duration2;
      }
   }
}
