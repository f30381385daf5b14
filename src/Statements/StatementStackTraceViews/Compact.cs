using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Statements.StatementStackTraceViews
{
    public class Compact : UserControl
    {
    }
}
