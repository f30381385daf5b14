/*
 * Constant Scan step; every child element is generated and attached.
 */
namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class ConstantScan : IgnoredElementOperation
    {
    }
}
