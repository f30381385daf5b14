/*
 * Statement filter with no settings: it is always valid and keeps only statements whose snapshot
 * reports that they were not cached.
 */
using System;
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Filtering.Filters;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	[Serializable]
	[View(typeof(FilterByNotCachedView))]
	public class FilterByNotCached : AbstractFilter
	{
		public override bool IsValid
		{
			get { return true; }
		}

		public override string ToolTip
		{
			get { return "The statement is not cached."; }
		}

		public override bool IsValidStatement(IFilterableStatementSnapshot snapshot)
		{
			return snapshot.IsCached == false;
		}
	}
}
