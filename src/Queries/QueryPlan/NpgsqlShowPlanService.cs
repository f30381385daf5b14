/*
 * Builds a QueryPlanStep tree from the text an "explain" command returns. GetPlanInternal runs it
 * inside a transaction that it rolls back, and joins the first column of each row into lines.
 * GetPlan reads those lines in order, uses the column of each "->" to place a new node, and treats
 * other lines as properties of the latest node.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan
{
    public class NpgsqlShowPlanService : IShowPlanService
    {
        private readonly string statement;
        private readonly IDbConnection connection;

        public NpgsqlShowPlanService(string statement, IDbConnection connection)
        {
            this.statement = statement;
            this.connection = connection;
        }

        public QueryPlanStep GetPlan(bool showRawSQL = false)
        {
            var start = new QueryPlanStep();
            var existing = start;
            var sr = new StringReader(GetPlanInternal());
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                string[] parts;
                // A line with ": (" is a property, e.g. "Filter: (id = 5)" gives key "Filter" and
                // value "id = 5". The separator eats the opening parenthesis and the check below
                // drops the closing one.
                if (line.Contains(": ("))
                {
                    parts = line.Trim().Split(new[] {": ("}, 2, StringSplitOptions.RemoveEmptyEntries);
                    var value = parts[1].Trim();
                    if (value.EndsWith(")"))
                        value = value.Substring(0, value.Length - 1);
                    existing.VisibleProperties[parts[0]] = value;
                    continue;
                }
                if (line.Contains("->"))
                {
                    // The arrow's column is the depth. FindMatchingLevel climbs while the
                    // ancestor's Level is at least that column, so an arrow at 6 after a node at
                    // 12 climbs 12 to 6 to 0 and becomes a sibling of the level-6 node.
                    var nestingLevel = line.IndexOf("->");
                    var parent = existing.FindMatchingLevel(nestingLevel);
                    existing = new QueryPlanStep
                    {
                        Level = nestingLevel
                    };
                    parent.Add(existing);
                    // The cut starts at the arrow, so the node's Name keeps its "->" prefix.
                    line = line.Substring(nestingLevel);
                }
                else if (existing.Name != null)
                {
                    // Once a node has a name, other lines are "Key: value" pairs; a line without
                    // ": " becomes a key with an empty value.
                    parts = line.Trim().Split(new[] {": "}, 2, StringSplitOptions.None);
                    existing.VisibleProperties[parts[0]] = parts.Length > 1 ? parts[1] : "";
                    continue;
                }
                // Header line: text before the first "(" is the name and the rest is key=value
                // pairs, e.g. "rows=2550 width=4)" gives rows 2550 and width 4.
                parts = line.Split(new[] {'('}, 2, StringSplitOptions.RemoveEmptyEntries);
                existing.Name = parts[0].Trim();
                if (parts.Length > 1)
                {
                    foreach (var kvp in parts[1].Split(new[] {' '}))
                    {
                        var subParts = kvp.Split('=');
                        var propValue = subParts[1].Trim();
                        if (propValue.EndsWith(")"))
                            propValue = propValue.Substring(0, propValue.Length - 1);
                        existing.VisibleProperties[subParts[0]] = propValue;

                    }
                }
            }
            // The top node is wrapped in a nameless root, so callers get it as that root's single
            // child.
            var orig = new QueryPlanStep();
            orig.Add(start);
            return orig;
        }

        public string GetPlanInternal()
        {
            using (var command = connection.CreateCommand())
            {
                var stringBuilder = new StringBuilder();
                using (var t = connection.BeginTransaction())
                {
                    command.Transaction = t;
                    command.CommandText = "explain " + statement;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            stringBuilder.AppendLine(reader.GetString(0));
                        }
                    }
                    t.Rollback();
                    return stringBuilder.ToString();
                }
            }
        }
    }
}
