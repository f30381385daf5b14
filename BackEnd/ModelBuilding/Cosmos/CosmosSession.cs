/*
 * A session of Cosmos DB operations: a session that also carries the request units its
 * operations were charged.
 */
using System;

namespace HibernatingRhinos.Profiler.BackEnd.ModelBuilding.Cosmos
{
	public interface IHasRequestCharge
	{
		double? RequestCharge { get; }
	}

	[Serializable]
	public class CosmosSession : Session, IHasRequestCharge
	{
		public double? RequestCharge { get; set; }
	}
}
