/*
 * Builds a QueryPlanStep tree from Oracle's PLAN_TABLE. Inside one transaction it empties the
 * table, runs EXPLAIN PLAN FOR the statement, and reads the rows ordered by id. Each row becomes a
 * step, placed under the step of its parent_id. The transaction is then rolled back, which undoes
 * both the delete and the new plan rows.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan
{
    public class OracleShowPlanService : IShowPlanService
    {
        private readonly string statement;
        private readonly IDbConnection connection;

        public OracleShowPlanService(string statement, IDbConnection connection)
        {
            this.statement = statement;
            this.connection = connection;
        }

        public QueryPlanStep GetPlan(bool showRawSQL = false)
        {
            var start = new QueryPlanStep();

            using (var transaction = connection.BeginTransaction())
            using (var oracleCommand = connection.CreateCommand())
            {
                oracleCommand.Transaction = transaction;
                // Emptying the table first leaves only this statement's rows to read back.
                oracleCommand.CommandText = "DELETE PLAN_TABLE";
                oracleCommand.ExecuteNonQuery();
                oracleCommand.CommandText = "EXPLAIN PLAN FOR " + statement;
                oracleCommand.ExecuteNonQuery();

                var planSteps = new Dictionary<int, QueryPlanStep>();

                // GetExecuteReader swaps in the ordered SELECT and runs it on the same command and
                // transaction.
                using (var oracleDataReader = GetExecuteReader(oracleCommand))
                {
                    while (oracleDataReader.Read())
                    {
                        // Joins options, operation, owner and object, e.g. "FULL", "TABLE ACCESS",
                        // "APP", "ORDERS" give "FULL TABLE ACCESS APP.ORDERS"; a null column gives
                        // an empty piece.
                        var step = new QueryPlanStep
                        {
                            Name = string.Format("{0} {1} {2}.{3}", TryGetValue(oracleDataReader, "options"), TryGetValue(oracleDataReader, "operation"), TryGetValue(oracleDataReader, "object_owner"), TryGetValue(oracleDataReader, "object_name"))
                        };
                        step.VisibleProperties.Add("Cost", TryGetValue(oracleDataReader, "cost"));
                        step.AllProperties.Add("Time", TryGetValue(oracleDataReader, "time"));
                        step.AllProperties.Add("IO Cost", TryGetValue(oracleDataReader, "io_cost"));
                        step.AllProperties.Add("CPU Cost", TryGetValue(oracleDataReader, "cpu_cost"));

                        var accessPredicates = TryGetValue(oracleDataReader, "access_predicates");
                        // Shown only when the column exists and is not null, since TryGetValue
                        // reports both cases as an empty string.
                        if (accessPredicates != "")
                            step.VisibleProperties["Access predicates"] = accessPredicates;

                        var filterPredicates = TryGetValue(oracleDataReader, "filter_predicates");
                        if (filterPredicates != "")
                            step.VisibleProperties["Filter predicates"] = filterPredicates;

                        // The unboxing cast needs the provider to return id and parent_id as
                        // decimal; any other boxed type throws InvalidCastException.
                        planSteps[Convert.ToInt32((decimal)oracleDataReader["id"])] = step;

                        if (oracleDataReader["parent_id"] != DBNull.Value)
                        {
                            var parentId = Convert.ToInt32((decimal)oracleDataReader["parent_id"]);
                            var parentStep = default(QueryPlanStep);
                            // Rows come in id order, and a child is attached only if its parent
                            // was read earlier; a row whose parent is not yet known stays out of
                            // the tree.
                            if (planSteps.TryGetValue(parentId, out parentStep))
                            {
                                parentStep.Add(step);
                            }
                        }
                        else
                        {
                            start.Add(step);
                        }
                    }
                }
                transaction.Rollback();
            }
            return start;
        }

        /// <summary>
        /// Reads a column as text. A missing column, reported by the reader's indexer as
        /// IndexOutOfRangeException, and a DBNull value both give an empty string.
        /// </summary>
        private string TryGetValue(IDataReader reader, string name)
        {
            try
            {
                return reader[name].ToString();
            }
            catch(IndexOutOfRangeException)
            {
                return "";
            }
        }


        private IDataReader GetExecuteReader(IDbCommand oracleCommand)
        {
            oracleCommand.CommandText = "SELECT  * FROM   plan_table ORDER BY id";
            return oracleCommand.ExecuteReader();
        }
    }
}
