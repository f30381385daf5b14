/*
 * Adds nothing to OracleShowPlanService; the statement and connection go straight to its plan
 * logic.
 */
using System.Data;

namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan
{
    public class ManagedOracleShowPlanService : OracleShowPlanService
    {
        public ManagedOracleShowPlanService(string statement, IDbConnection connection) : base(statement, connection)
        {
        }
    }
}
