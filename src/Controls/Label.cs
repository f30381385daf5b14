/*
 * ContentControl subtype with no members; inside this namespace the name takes precedence over
 * System.Windows.Controls.Label.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Controls
{
    public class Label : ContentControl
    {
    }
}
