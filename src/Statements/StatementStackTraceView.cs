/*
 * WPF user control with no code-behind logic; its layout comes entirely from the paired XAML
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    public partial class StatementStackTraceView : UserControl
    {
        public StatementStackTraceView()
        {
            // Loads the XAML-defined content, so elements declared there exist only after this
            // call.
            InitializeComponent();
        }
    }
}
