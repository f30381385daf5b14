/*
 * Code-behind for the trial registration view; its constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Licensing
{
    /// <summary>
    /// Interaction logic for LicenseTrialRegistrationView.xaml
    /// </summary>
    public partial class LicenseTrialRegistrationView : UserControl
    {
        public LicenseTrialRegistrationView()
        {
            InitializeComponent();
        }
    }
}
