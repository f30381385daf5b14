/*
 * After loading its markup, removes the grid column headed "AVG. DURATION" when the current
 * profile does not support durations, and does nothing if no such column exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HibernatingRhinos.Profiler.BackEnd.Profiles;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
	public partial class RequestsByMethodView : UserControl
	{
		public RequestsByMethodView()
		{
			InitializeComponent();

			if (Profile.Current.Supports(SupportedFeatures.Duration))
				return;
			var column = queriesGrid.Columns
				.FirstOrDefault(x => x.Header.Equals("AVG. DURATION"));
            if (column != null)
            {
                queriesGrid.Columns.Remove(column);
			}
		}
	}
}
