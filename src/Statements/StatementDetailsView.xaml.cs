/*
 * Code-behind of the statement details view; its constructor only calls InitializeComponent.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    /// <summary>
    /// StatementDetailsView
    /// </summary>
    public partial class StatementDetailsView : UserControl
    {
        public StatementDetailsView()
        {
            this.InitializeComponent();
        }
    }
}
