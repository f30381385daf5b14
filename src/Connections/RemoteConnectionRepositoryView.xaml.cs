using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Connections
{
	/// <summary>
	/// The remote (production) connections: add one, connect and disconnect.
	/// </summary>
	public partial class RemoteConnectionRepositoryView : UserControl
	{
		public RemoteConnectionRepositoryView()
		{
			InitializeComponent();
		}
	}
}
