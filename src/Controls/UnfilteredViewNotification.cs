/*
 * A plain ContentControl subtype with no members; its look comes from styling.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Controls
{
    public class UnfilteredViewNotification : ContentControl
    {
    }
} 
