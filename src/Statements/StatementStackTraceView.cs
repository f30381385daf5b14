using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements
{
    public class StatementStackTraceView : UserControl
    {
    }
}
