/*
 * Code-behind for the compact session list layout. Its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Sessions.SessionListViews
{
    /// <summary>
    /// Interaction logic for Compact.xaml
    /// </summary>
    public partial class Compact : UserControl
    {
        public Compact()
        {
            InitializeComponent();
        }
    }
}
