/*
 * Runs the statement prefixed with EXPLAIN on the caller's connection and builds a QueryPlanStep
 * tree from the returned rows. The work happens inside a transaction that is rolled back. Rows
 * that share an id are folded into nested JOIN steps. The remaining top-level nodes are placed
 * under the returned root, either directly or beneath a ROOT JOIN node. The connection is neither
 * opened nor disposed here.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan
{
    public class MySqlShowPlanService : IShowPlanService
    {
        private readonly string statement;
        private readonly IDbConnection connection;

        public MySqlShowPlanService(string statement, IDbConnection connection)
        {
            this.statement = statement;
            this.connection = connection;
        }

        public QueryPlanStep GetPlan(bool showRawSQL = false)
        {
            var rootStep = new QueryPlanStep();
            // Maps each id to the node currently standing for it: the row's own step, or the
            // latest JOIN that wraps it.
            Dictionary<string, QueryPlanStep> idToStep = new Dictionary<string, QueryPlanStep>();
            // Holds one node per distinct id; a JOIN replaces its left child and moves to the end,
            // so rows with ids 1, 2, 1 leave [step 2, JOIN for id 1].
            var topLevelSteps = new List<QueryPlanStep>();
                        
            using (var transaction = connection.BeginTransaction())
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // Only the returned rows are used, and the transaction is rolled back afterwards,
                // so nothing done under it is kept.
                command.CommandText = "EXPLAIN " + statement;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A DBNull column value is stored as null; id is converted with ToString
                        // because it is not necessarily a string.
                        var step = new QueryPlanStep
                        {
                            AllProperties =
                            {
                                {"Id", reader["id"].ToString()},
                                {"SelectType", (string) reader["select_type"]},
                                {"Table", reader["table"] == DBNull.Value ? null : (string) reader["table"]},
                                {"Type", reader["Type"] == DBNull.Value ? null : (string) reader["Type"]},
                                {"PossibleKeys", reader["possible_keys"] == DBNull.Value ? null : (string)reader["possible_keys"]},
                                {"Key", reader["key"] == DBNull.Value ? null : (string)reader["key"]},
                                {"Ref", reader["ref"] == DBNull.Value ? null : (string) reader["ref"]},
                                {"Extra", reader["extra"] == DBNull.Value ? null : (string) reader["extra"]},
                            },
                        };
                        // For example "SIMPLE users"; when Table is null, concatenation yields
                        // "SIMPLE ".
                        step.Name = step.AllProperties["SelectType"] + " " + step.AllProperties["Table"];

                        // Falls back to PossibleKeys when no key was chosen, e.g. "users.PRIMARY";
                        // with both null the value is "users.".
                        step.VisibleProperties["Key"] = step.AllProperties["Table"] + "." + (step.AllProperties["Key"] ?? step.AllProperties["PossibleKeys"]);

                        QueryPlanStep parentStep;
                        var id = step.AllProperties["Id"];
                        // A repeated id wraps the previous node, so three rows with id 1 give
                        // JOIN(JOIN(a, b), c).
                        if (idToStep.TryGetValue(id, out parentStep))
                        {
                            var joinStep = new QueryPlanStep()
                            {
                                Name = "JOIN",
                                VisibleProperties =
                                {
                                    {"Ref", GetValue(step, parentStep)},
                                },
                            };
                            joinStep.Add(parentStep);
                            joinStep.Add(step);
                            idToStep[id] = joinStep;
                            topLevelSteps.Remove(parentStep);
                            topLevelSteps.Add(joinStep);
                        }
                        else
                        {
                            idToStep[id] = step;
                            topLevelSteps.Add(step);
                        }
                    }
                }
                // Runs after the reader's using block has closed the reader.
                transaction.Rollback();
            }

            // Zero rows return an empty root; one node is attached directly, and several are
            // grouped under "ROOT JOIN".
            if (topLevelSteps.Count == 1)
            {
                rootStep.Add(topLevelSteps[0]);
            }
            else if (topLevelSteps.Count > 1)
            {
                var mergeStep = new QueryPlanStep()
                {
                    Name = "ROOT JOIN",
                };
                topLevelSteps.ForEach(mergeStep.Add);
                rootStep.Add(mergeStep);
            }
            return rootStep;
        }

        /// <summary>
        /// Returns prev's Ref when present and non-null, else cur's Ref, which may itself be null;
        /// for a JOIN prev, only its AllProperties is consulted.
        /// </summary>
        private string GetValue(QueryPlanStep cur, QueryPlanStep prev)
        {
            string value;
            if (prev.AllProperties.TryGetValue("Ref", out value) && value != null) return value;
            if (cur.AllProperties.TryGetValue("Ref", out value)) return value;
            return null;
        }
    }
}
