/*
 * WPF user control whose constructor only builds the visual tree declared in its paired XAML file.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements.StatementStackTraceViews
{
    public partial class Compact : UserControl
    {
        public Compact()
        {
            InitializeComponent();
        }
    }
}
