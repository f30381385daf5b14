/*
 * Code-behind for the WPF control that the View attribute links to RequestsByAlertsModel.
 */
using System.Windows;
using System.Windows.Controls;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
    /// <summary>
    /// Interaction logic for RequestsByAlertsView.xaml
    /// </summary>
    [View(typeof(RequestsByAlertsModel))]
    public partial class RequestsByAlertsView : UserControl
    {
        public RequestsByAlertsView()
        {
            // Loads the control's XAML markup; it must run before any named element in it is used.
            InitializeComponent();
        }
    }
}
