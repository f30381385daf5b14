/*
 * A Button subtype with no added members; its appearance comes from styling.
 */
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Controls
{
	public class IconButton : Button
	{
	}
}
