/*
 * Starts the RhinoCharging storyboard from the control's resources once the view has loaded, so
 * the wait box animates while it is shown.
 */
using System.Windows;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
	public partial class CancellableWaitBoxView
	{
		public CancellableWaitBoxView()
		{
			InitializeComponent();

			Loaded += (sender, args) =>
			          {
				          (Resources["RhinoCharging"] as System.Windows.Media.Animation.Storyboard).Begin();
			          };
		}
	}
}
