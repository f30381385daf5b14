/*
 * Loads the text filter markup first, so the search box exists before it is set up for
 * auto-filtering and clearing.
 */
using HibernatingRhinos.Profiler.Client.Controls;

namespace HibernatingRhinos.Profiler.Client.Filtering.Controls
{
	public partial class TextFilterControlView
	{
		public TextFilterControlView()
		{
			InitializeComponent();
			ControlHelpers.SetUpAutoFilterAndAutoClearPossibilitiesForTextBox(SearchBoxControl);
		}
	}
}
