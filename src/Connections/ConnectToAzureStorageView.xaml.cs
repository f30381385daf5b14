/*
 * Code-behind for a view whose markup is only an empty grid; it adds no behaviour.
 */
namespace HibernatingRhinos.Profiler.Client.Connections
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ConnectToAzureStorageView.xaml
    /// </summary>
    public partial class ConnectToAzureStorageView : UserControl
    {
        public ConnectToAzureStorageView()
        {
        }
    }
}
