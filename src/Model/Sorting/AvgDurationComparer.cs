/*
 * Compares two nullable average durations and gives a null a substitute value chosen by the sort
 * direction.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace HibernatingRhinos.Profiler.Client.Model.Sorting
{
   public class AvgDurationComparer : IComparer
   {
      private ListSortDirection direction;

      public AvgDurationComparer(ListSortDirection direction)
      {
         this.direction = direction;
      }

      public int Compare(object x, object y)
      {
         double? firstDuration = 0;
         double? secondDuration = 0;

         if (x == null && y == null)
            return 0;
         if (x == null)
         {
            // A null becomes int.MaxValue when ascending, above any real duration, and -1 when
            // descending, below any non-negative one.
            firstDuration = (direction == ListSortDirection.Ascending) ? int.MaxValue : -1;
            secondDuration = y as double?; 
         }
         else if (y == null)
         {
            secondDuration = (direction == ListSortDirection.Ascending) ? int.MaxValue : -1;
            firstDuration = x as double?;
         }
         else
         {
            firstDuration = x as double?;
            secondDuration = y as double?; 
         }
         
         // Only the sign of the difference is returned, so 0.3 against 0.5 gives -1, where casting
         // the -0.2 difference to int would have given 0.
         return Math.Sign((firstDuration - secondDuration).Value);
      }
   }
}
