/*
 * A plain ItemsControl subtype with no members; its look and layout come from styles.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Controls
{
	public class FormButtonPanel : ItemsControl
	{
	}
}
