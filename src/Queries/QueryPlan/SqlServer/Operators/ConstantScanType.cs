/*
 * Constant Scan Type step; all child elements generated and attached.
 */
namespace HibernatingRhinos.Profiler.Client.Queries.QueryPlan.SqlServer.Operators
{
    public class ConstantScanType : IgnoredElementOperation
    {
        
    }
}
