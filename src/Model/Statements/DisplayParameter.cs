/*
 * Holds one parameter's name, value and type as display strings.
 */
using System;

namespace HibernatingRhinos.Profiler.Client.Model.Statements
{
   public class DisplayParameter
   {
      public String Name { get; set; }
      public String Value { get; set; }
      public String Type { get; set; }
   }
}
