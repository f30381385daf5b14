/*
 * Removes the statements grid's Row Count, Duration and Request Charge columns when the current
 * profile lacks the matching feature. Each column is found by its exact header text, and a column
 * that is not there is skipped.
 */
using System.Linq;
using System.Windows.Controls;
using HibernatingRhinos.Profiler.BackEnd.Profiles;

namespace HibernatingRhinos.Profiler.Client.Statements
{
	
	public partial class SessionStatementsView : UserControl
	{
        public SessionStatementsView()
        {
            InitializeComponent();

            if (!Profile.Current.Supports(SupportedFeatures.QueryRowCount))
            {
                // Headers are compared with Equals against the literal text, so a column whose
                // header is not exactly "Row Count" stays in the grid.
                var rowCountColumn = StatementsGrid.Columns.FirstOrDefault(x => x.Header != null && x.Header.Equals("Row Count"));
                if (rowCountColumn != null)
                    StatementsGrid.Columns.Remove(rowCountColumn);
            }

            if (!Profile.Current.Supports(SupportedFeatures.LogDurations))
            {
                var durationColumn = StatementsGrid.Columns.FirstOrDefault(x => x.Header != null && x.Header.Equals("Duration"));
                if (durationColumn != null)
                    StatementsGrid.Columns.Remove(durationColumn);
            }

            if (!Profile.Current.Supports(SupportedFeatures.CosmosDBRequestCharge))
            {
                var requestChargeColumn = StatementsGrid.Columns.FirstOrDefault(x => x.Header != null && x.Header.Equals("Request Charge"));
                if (requestChargeColumn != null)
                    StatementsGrid.Columns.Remove(requestChargeColumn);
            }
        }
    }
}
