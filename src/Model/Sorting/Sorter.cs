/*
 * Sorts statements with a StatementsComparer built from the specification's current resolver and
 * direction, and returns a new list.
 */
using System.Collections.Generic;

namespace HibernatingRhinos.Profiler.Client.Model.Sorting
{
   public class Sorter<T>
   {

      public List<T> Sort(IList<T> statements, SortSpecification<T> specification)
      {
         return statements.Sort(new StatementsComparer<T>(specification.SortColumnResolver, specification.Direction));
      }
   }
}
