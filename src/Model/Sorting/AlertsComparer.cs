/*
 * Orders two alert collections by the total of their alerts' severity values, for sorting that
 * goes through a non-generic IComparer.
 */
using System.Collections;
using System.Collections.ObjectModel;
using HibernatingRhinos.Profiler.Client.Model.Statements;

namespace HibernatingRhinos.Profiler.Client.Model.Sorting
{
   public class AlertsComparer : IComparer
   {
      public int Compare(object x, object y)
      {
         var firstAlerts = x as ObservableCollection<StatementAlert>;
         var secondAlerts = y as ObservableCollection<StatementAlert>;

         if (firstAlerts == null && secondAlerts == null)
         {
            throw new System.InvalidOperationException("Object type must by ObservableCollection<StatementAlert>");
         }

         int count1 = 0;
         // Each alert adds its Severity as an int, so more alerts or graver alerts raise the
         // total.
         foreach (StatementAlert alert in firstAlerts)
         {
            count1 += (int)alert.Severity;
         }

         int count2 = 0;
         foreach (StatementAlert alert in secondAlerts)
         {
            count2 += (int)alert.Severity;
         }

         // Totals of 5 and 3 give 2, which is positive because the first collection's total is
         // larger.
         return count1 - count2;
      }
   }
}
