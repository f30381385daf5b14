/*
 * Code-behind of the statement alerts view; its constructor only calls InitializeComponent.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    /// <summary>
    /// StatementAlertsView
    /// </summary>
    public partial class StatementAlertsView : UserControl
    {
        public StatementAlertsView()
        {
            this.InitializeComponent();
        }
    }
}
