/*
 * Session statement list used for Cosmos operations. It adds nothing to the base list except the
 * caption "OPERATIONS" and passes every constructor argument straight through.
 */
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Cosmos
{
    public class MultipleRequestOperationsModel : SessionStatementsModel
    {
        public MultipleRequestOperationsModel(FilterServiceModel filter, ITrackingService trackingService, int? maxStatements, bool canJumpToSession,
            SessionItemBase sessionModel, BackendBridge backendBridge) : base(filter, trackingService, maxStatements, canJumpToSession, sessionModel, backendBridge)
        {
            DisplayName = "OPERATIONS";
        }
    }
}
