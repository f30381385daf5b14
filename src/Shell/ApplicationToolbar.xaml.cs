using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Shell
{
	/// <summary>
	/// The shell's toolbar: its buttons call the shell's actions.
	/// </summary>
	public partial class ApplicationToolbar : UserControl
	{
		public ApplicationToolbar()
		{
			InitializeComponent();
		}
	}
}
