/*
 * Code-behind for the expensive requests view, which only loads its XAML layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
    public partial class ExpensiveRequestsView : UserControl
    {
        public ExpensiveRequestsView()
        {
            InitializeComponent();
        }
    }
}
