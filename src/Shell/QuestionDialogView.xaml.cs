using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Shell
{
	public partial class QuestionDialogView : UserControl
	{
	}
}
