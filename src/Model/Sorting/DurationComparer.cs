/*
 * Compares two query durations, preferring the NHibernate time over the database time, and gives a
 * duration with neither time a substitute value chosen by the sort direction.
 */
using System.Collections;
using System.ComponentModel;
using HibernatingRhinos.Profiler.BackEnd;

namespace HibernatingRhinos.Profiler.Client.Model.Sorting
{
   public class DurationComparer : IComparer
   {
      private ListSortDirection direction;

      public DurationComparer(ListSortDirection direction)
      {
         this.direction = direction;
      }

      public int Compare(object x, object y)
      {
         QueryDuration firstDuration = x as QueryDuration;
         QueryDuration secondDuration = y as QueryDuration;

         int duration1 = 0;
         int duration2 = 0;

         if (firstDuration == null || secondDuration == null)
         {
            // Both arguments must be QueryDuration instances; otherwise the comparison throws.
            throw new System.InvalidOperationException("Object type must be QueryDuration");
         }

         if (firstDuration.InDatabase == null && firstDuration.InNHibernate == null)
         {
            // With no times at all, the value is int.MaxValue when ascending and -1 when
            // descending, which places it after every timed query in both orders.
            duration1 = (direction == ListSortDirection.Ascending) ? int.MaxValue : -1;            
         }
         else
         {
            // The NHibernate time wins when present, and the database time is used only when it is
            // missing.
            if (firstDuration.InNHibernate != null)
            {
               duration1 = (int)firstDuration.InNHibernate;
            }
            else
            {
               duration1 = (int)firstDuration.InDatabase;
            }
         }

         if (secondDuration.InDatabase == null && secondDuration.InNHibernate == null)
         {
            duration2 = (direction == ListSortDirection.Ascending) ? int.MaxValue : -1;
         }
         else
         {
            if (secondDuration.InNHibernate != null)
            {
               duration2 = (int)secondDuration.InNHibernate;
            }
            else
            {
               duration2 = (int)secondDuration.InDatabase;
            }
         }

         // A first duration with NHibernate 12 and database 8 yields 12, and a second with only
         // database 20 yields 20, so the result is 12 - 20 = -8.
         return duration1 - duration2;
      }
   }
}
