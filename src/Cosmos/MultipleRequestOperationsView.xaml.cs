using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Cosmos
{
    public class MultipleRequestOperationsView : UserControl, System.Windows.Markup.IComponentConnector
    {
        internal Grid Footer;
        internal DataGrid StatementsGrid;
        private bool _contentLoaded;

        public MultipleRequestOperationsView()
        {
            this.InitializeComponent();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "8.0.3.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            var resourceLocater = new System.Uri("/HibernatingRhinos.Profiler.Client;component/cosmos/multiplerequestoperationsview.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "8.0.3.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.Footer = (Grid)target;
                    break;
                case 2:
                    this.StatementsGrid = (DataGrid)target;
                    break;
                default:
                    this._contentLoaded = true;
                    break;
            }
        }
    }
}
