/*
 * Session statement list for a Cosmos session. It hands its settings to the base list, sets the
 * caption to "OPERATIONS" and keeps the session so it can show the session's duration.
 */
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.ModelBuilding.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Statements;
using HibernatingRhinos.Profiler.Client.Tracking;
using System;

namespace HibernatingRhinos.Profiler.Client.Cosmos
{
    public class SessionRequestsModel : SessionStatementsModel
    {
        private readonly CosmosSession _session;

        public SessionRequestsModel(CosmosSession session, FilterServiceModel filter, ITrackingService trackingService, int? maxStatements, bool canJumpToSession,
            SessionItemBase sessionModel, BackendBridge backendBridge) : base(filter, trackingService, maxStatements, canJumpToSession, sessionModel, backendBridge)
        {
            _session = session;
            DisplayName = "OPERATIONS";
        }

        /// <summary>
        /// Read from the stored session on each access rather than captured at construction, so it
        /// follows later changes to the session.
        /// </summary>
        public TimeSpan? Duration => _session.Duration;
    }
}
