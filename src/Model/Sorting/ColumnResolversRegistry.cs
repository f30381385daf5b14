/*
 * Maps column names to functions that pull a named sort value out of a T.
 */
using System;
using System.Collections.Generic;

namespace HibernatingRhinos.Profiler.Client.Model.Sorting
{
   public class ColumnResolversRegistry<T>
   {
      private readonly IDictionary<string, Func<T, KeyValuePair<string, object>>> columnResolvers;

      public ColumnResolversRegistry()
      {
         columnResolvers = new Dictionary<string, Func<T, KeyValuePair<string, object>>>();
      }

      public void Register(string name, Func<T, KeyValuePair<string, object>> columnResolver)
      {
         // Dictionary.Add throws on a name that is already registered, so each column can be
         // registered only once.
         columnResolvers.Add(name, columnResolver);
      }

      public Func<T, KeyValuePair<string, object>> Resolve(string name)
      {
         // An unknown column fails here with InvalidOperationException rather than later at sort
         // time.
         if (columnResolvers.ContainsKey(name) == false)
            throw new InvalidOperationException(string.Format("Column {0} has not assigned resolver", name));
         return columnResolvers[name];
      }
   }
}
