using System.Windows;

namespace HibernatingRhinos.Profiler.Client.Infrastructure
{
	/// <summary>
	/// Carries a data context into places outside the visual tree (resources, column headers) that
	/// bind to it through {StaticResource}.
	/// </summary>
	public class BindingProxy : Freezable
	{
		public static readonly DependencyProperty DataProperty =
			DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));

		public object Data
		{
			get { return GetValue(DataProperty); }
			set { SetValue(DataProperty, value); }
		}

		protected override Freezable CreateInstanceCore()
		{
			return new BindingProxy();
		}
	}
}
