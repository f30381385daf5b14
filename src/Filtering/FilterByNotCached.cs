using System;
using HibernatingRhinos.Profiler.BackEnd.Bridge;

namespace HibernatingRhinos.Profiler.Client.Filtering
{
	[Serializable]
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
