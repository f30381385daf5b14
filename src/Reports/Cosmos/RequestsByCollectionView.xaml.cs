/*
 * Code-behind for the WPF control that the View attribute links to RequestsByCollectionModel.
 */
using System.Windows;
using System.Windows.Controls;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using HibernatingRhinos.Profiler.Client.Reports.Abstract;

namespace HibernatingRhinos.Profiler.Client.Reports.Cosmos
{
    /// <summary>
    /// Interaction logic for RequestsByCollectionView.xaml
    /// </summary>
    [View(typeof(RequestsByCollectionModel))]
    public partial class RequestsByCollectionView : UserControl
    {
        public RequestsByCollectionView()
        {
            // Loads the control's XAML markup; it must run before any named element in it is used.
            InitializeComponent();
        }
    }
}
