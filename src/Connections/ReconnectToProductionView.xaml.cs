/*
 * Code-behind for the reconnect view, whose markup shows an exception message control, the
 * question and the Reconnect button.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Connections
{
    public partial class ReconnectToProductionView : UserControl
    {
        public ReconnectToProductionView()
        {
            InitializeComponent();
        }
    }
}
