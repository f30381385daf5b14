/*
 * The displays attached to this machine, as Windows Forms reports them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace HibernatingRhinos.Profiler.Client.Infrastructure.Monitors
{
    /// <summary>
    /// Wraps Windows Forms' Screen.AllScreens as plain DisplayInfo records.
    /// </summary>
    public static class DisplayManager
    {
        public static IEnumerable<DisplayInfo> Displays
        {
            get
            {
                // Each read queries the screens again and builds a new list, so a caller's list
                // does not change when displays are later added or removed.
                return Screen.AllScreens.Select(screen => new DisplayInfo
                {
                    IsPrimary = screen.Primary,
                    Width = screen.Bounds.Width,
                    Height = screen.Bounds.Height,
                    WorkArea = screen.WorkingArea
                }).ToList();
            }
        }
    }

    /// <summary>
    /// Width and Height are the screen's full bounds. WorkArea is its working area, which leaves
    /// out the taskbar and docked toolbars.
    /// </summary>
    public class DisplayInfo
    {
        public bool IsPrimary { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Rectangle WorkArea { get; set; }
    }
}
