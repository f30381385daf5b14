/*
 * Keeps named IComparer instances and looks them up by name, throwing when a name is unknown.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace HibernatingRhinos.Profiler.Client.Model.Sorting
{
   public class ComparatorsRegistry
   {
      public ComparatorsRegistry()
      {
         Comparators = new Dictionary<string, IComparer>();
      }
      
      public IDictionary<string, IComparer> Comparators { get; private set; }

      public IComparer Resolve(string name)
      {
         // Scans the entries for an exact key match before indexing, so lookup cost grows with the
         // number of comparers.
         foreach (var comparator in Comparators)
         {
            if (name == comparator.Key)
            {
               return Comparators[name];
            }
         }
         throw new InvalidOperationException(String.Format("Comparator for {0} does not exist", name));
      }

      public void Register (string name, IComparer comparator)
      {
         // A second registration under an existing name is ignored, and the first comparer stays.
         if (!Comparators.ContainsKey(name))
            Comparators.Add(name, comparator);
      }
   }
}
