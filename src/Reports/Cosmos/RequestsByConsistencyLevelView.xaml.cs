/*
 * Code-behind for the WPF control that the View attribute links to
 * RequestsByConsistencyLevelModel.
 */
using System.Windows;
using System.Windows.Controls;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
    /// <summary>
    /// Interaction logic for RequestsByConsistencyLevelView.xaml
    /// </summary>
    [View(typeof(RequestsByConsistencyLevelModel))]
    public partial class RequestsByConsistencyLevelView : UserControl
    {
        public RequestsByConsistencyLevelView()
        {
            // Loads the control's XAML markup; it must run before any named element in it is used.
            InitializeComponent();
        }
    }
}
