/*
 * Builds the compact statements grid from its markup, then removes the Rows and Duration columns
 * when the current profile lacks the matching row-count or timing feature, so no empty column is
 * shown.
 */
using System.Linq;
using System.Windows.Controls;
using HibernatingRhinos.Profiler.BackEnd.Profiles;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    public partial class CompactSessionStatementsView
    {
        public CompactSessionStatementsView()
        {
            InitializeComponent();

            if (!Profile.Current.Supports(SupportedFeatures.EntityFrameworkCoreRows))
            {
                // Columns are found by their header text, so renaming a header in the XAML makes
                // this lookup miss; the null check then leaves the column in place.
                var rowsColumn = StatementsGrid.Columns.FirstOrDefault(x => x.Header.Equals("Rows"));
                if (rowsColumn != null)
                    StatementsGrid.Columns.Remove(rowsColumn);
            }


            if (!Profile.Current.Supports(SupportedFeatures.EntityFrameworkCoreTimings))
            {
                var durationColumn = StatementsGrid.Columns.FirstOrDefault(x => x.Header.Equals("Duration"));
                if (durationColumn != null)
                    StatementsGrid.Columns.Remove(durationColumn);
            }
        }
    }
}
