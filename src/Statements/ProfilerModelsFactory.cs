/*
 * Makes the statement screens and statement models that fit the current profile: Cosmos DB
 * operations get their own kinds.
 */
using HibernatingRhinos.Profiler.BackEnd;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.BackEnd.Bridge.Cosmos;
using HibernatingRhinos.Profiler.BackEnd.Profiles;
using HibernatingRhinos.Profiler.Client.Cosmos;
using HibernatingRhinos.Profiler.Client.Filtering;
using HibernatingRhinos.Profiler.Client.Sessions;
using HibernatingRhinos.Profiler.Client.Tracking;

namespace HibernatingRhinos.Profiler.Client.Statements
{
	/// <summary>
	/// Each method returns a base-typed model whose concrete class depends on the running profile
	/// or on the snapshot's type.
	/// </summary>
	public static class ProfilerModelsFactory
	{
		public static SessionStatementsModel CreateSessionStatementsModel(FilterServiceModel filter, ITrackingService trackingService,
			int? maxStatements, bool canJumpToSession, SessionItemBase sessionModel, BackendBridge backendBridge)
		{
			// Profile.Current is read on every call, so the choice follows whichever profile is
			// current at that moment; under any other profile the plain SessionStatementsModel is
			// made.
			if (Profile.Current is CosmosDBProfile)
				return new MultipleRequestOperationsModel(filter, trackingService, maxStatements, canJumpToSession, sessionModel, backendBridge);
			return new SessionStatementsModel(filter, trackingService, maxStatements, canJumpToSession, sessionModel, backendBridge);
		}

		public static StatementModel CreateStatementModel(StatementSnapshot snapshot)
		{
			// The as-cast yields null for any snapshot that is not a
			// CosmosRequestOperationSnapshot, a null snapshot included, and that case goes on to
			// the plain StatementModel.
			var cosmosSnapshot = snapshot as CosmosRequestOperationSnapshot;
			if (cosmosSnapshot != null)
				return new CosmosOperationModel(cosmosSnapshot);
			return new StatementModel(snapshot);
		}
	}
}
