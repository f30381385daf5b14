/*
 * Statement filter with no settings: it is always valid and passes only statements whose snapshot
 * is not marked as a transaction.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Filtering.Filters;
using HibernatingRhinos.Profiler.Client.Model.Statements;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	[Serializable]
	[View(typeof(FilterByNotTransactionView))]
	public class FilterByNotTransaction : AbstractFilter
	{
		public override bool IsValid
		{
			get { return true; }
		}

		public override string ToolTip
		{
			get { return "The statement is not a transaction."; }
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			return snapshot.IsTransaction == false;
		}
	}
}
