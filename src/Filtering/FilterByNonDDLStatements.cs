/*
 * Statement filter with no settings: it is always valid and keeps only statements whose snapshot
 * is not flagged as DDL.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Filtering.Filters;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	[Serializable]
	[View(typeof(FilterByNonDDLStatementView))]
	public class FilterByNonDDLStatements : AbstractFilter
	{
		public override bool IsValid
		{
			get { return true; }
		}

		public override string ToolTip
		{
			get { return "Statements which are not DDL."; }
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			return snapshot.IsDDL == false;
		}
	}
}
