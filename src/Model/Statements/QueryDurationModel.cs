/*
 * Formats a query duration as a one-line label and as a multi-line description, each listing only
 * the times that are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HibernatingRhinos.Profiler.BackEnd;

namespace HibernatingRhinos.Profiler.Client.Model.Statements
{
   public class QueryDurationModel
   {
      public QueryDurationModel(QueryDuration duration)
      {
         Duration = duration;
      }

      public QueryDuration Duration { get; set; }

      public bool HasValue { get { return Duration.Value != null; } }

      public String ShortDescription
      {
         get
         {
            var displayValue = new StringBuilder();
            if (Duration.InDatabase != null)
            {
               // With database 5 and NHibernate 12 the label reads "5 ms / 12 ms"; with neither
               // time it is empty.
               displayValue.Append(Duration.InDatabase).Append(" ms");
            }
            if (Duration.InNHibernate != null)
            {
               if (Duration.InDatabase != null)
                  displayValue.Append(" / ");
               displayValue.Append(Duration.InNHibernate).Append(" ms");
            }
            return displayValue.ToString();
         }
      }

      public String LongDescription
      {
         get
         {
            var sb = new StringBuilder().AppendLine("Query duration:");
            if (Duration.InDatabase != null)
            {
               sb.Append("  - Database only: ").Append(Duration.InDatabase).Append(" ms").AppendLine();
            }
            if (Duration.InNHibernate != null)
            {
               sb.Append("  - Total: ").Append(Duration.InNHibernate).Append(" ms").AppendLine();
            }
            // Removes the last two characters, which are the CRLF that AppendLine adds on Windows;
            // with no times present, this trims the header's line break instead.
            return sb.Remove(sb.Length - 2, 2).ToString();
         }
      }
   }
}
