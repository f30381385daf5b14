/*
 * Code-behind that applies the exception message control's template when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Queries
{
	public partial class QueryResultsView : UserControl
	{
		public QueryResultsView()
		{
			InitializeComponent();
			CtrlExceptionMessage.ApplyTemplate();
		}
	}
}
