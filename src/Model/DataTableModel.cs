/*
 * Wraps a DataTable as a selectable model and raises a change notification for InnerTable whenever
 * the table is replaced, including in the constructor.
 */
using System.Data;
using HibernatingRhinos.Profiler.Client.Infrastructure;

namespace HibernatingRhinos.Profiler.Client.Model
{
	public class DataTableModel : SelectionBase
	{
		private DataTable _innerTable;

		public DataTableModel(DataTable table)
		{
			InnerTable = table;
		}

		public DataTable InnerTable
		{
			get { return _innerTable; }

			set
			{
				_innerTable = value;
				NotifyOfPropertyChange("InnerTable");
			}
		}
	}
}
