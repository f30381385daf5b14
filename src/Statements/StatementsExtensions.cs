/*
 * Merges several statements into one value for a multi-statement selection. Strings are joined
 * with numbered headers, durations are summed with nulls treated as zero, and row-count arrays are
 * added position by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HibernatingRhinos.Profiler.BackEnd;

namespace HibernatingRhinos.Profiler.Client.Statements
{
  public static class StatementsExtensions
  {
    public static string Aggregate(this IEnumerable<IStatementModel> self, Func<IStatementModel, string> func)
    {
      // Two items give "-- statement #1", the first text, a blank line, then "-- statement #2",
      // the second text and a blank line; an empty sequence gives an empty string.
      var sb = new StringBuilder();

      int count = 1;
      foreach (var item in self)
      {
        sb.AppendLine("-- statement #" + count)
          .AppendLine(func(item))
          .AppendLine();

        count++;
      }

      return sb.ToString();
    }

    public static QueryDuration Aggregate(this IEnumerable<IStatementModel> self,
                                   Func<IStatementModel, QueryDuration> func)
    {
      // Nulls count as zero in the sums. A part becomes null only when every statement's own
      // Duration has it null, so InDatabase values null and 5 give 5, while null and null give
      // null. Empty input makes both parts null.
      var duration = new QueryDuration {InDatabase = 0, InNHibernate = 0};

      foreach (var item in self)
      {
        duration.InDatabase += func(item).InDatabase ?? 0;
        duration.InNHibernate += func(item).InNHibernate ?? 0;
      }

      var dbNulls = self.Where(x => x.Duration.InDatabase == null).Count();
      if (dbNulls == self.Count()) 
        duration.InDatabase = null;

      var nhNulls = self.Where(x => x.Duration.InNHibernate == null).Count();
      if (nhNulls == self.Count()) 
        duration.InNHibernate = null; 

      return duration;
    }

    public static int[] Aggregate(this IEnumerable<IStatementModel> self,
                                   Func<IStatementModel, int[]> func)
    {
      // The result is as long as the longest CountOfRows array, and shorter arrays add only to
      // their own positions: [2,3] and [4] give [6,3].
      int max = self.Aggregate(0, (current, model) => model.CountOfRows.Length > current ? model.CountOfRows.Length : current);
      var result = new int[max];

      foreach (var item in self)
      {
        for (int i = 0; i < max && i < func(item).Count(); i++)
        {
          result[i] += func(item)[i];
        }
      }

      return result;
    }
  }
}
