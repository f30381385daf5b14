/*
 * Code-behind for the by-URL report view, which only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;
using HibernatingRhinos.Profiler.BackEnd.Profiles;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
	public partial class RequestsByUrlView : UserControl
	{
		public RequestsByUrlView()
		{
			InitializeComponent();
		}
	}
}
