/*
 * The filter of the report screens. The filters judge statements; a row that is none (a Cosmos
 * operation, or a group of rows) has nothing they look at, so it is shown.
 */
using HibernatingRhinos.Profiler.BackEnd.Bridge;
using HibernatingRhinos.Profiler.Client.Filtering;

namespace HibernatingRhinos.Profiler.Client.Reports.Abstract
{
	public static class ReportFilter
	{
		public static bool FilterReportItem(this FilterServiceModel filterService, object item)
		{
			var statement = item as IFilterableStatementSnapshot;
			return statement == null || filterService.FilterStatement(statement);
		}
	}
}
