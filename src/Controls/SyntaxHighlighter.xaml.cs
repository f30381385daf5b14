/*
 * SQL viewer and editor built on an AvalonEdit TextEditor, with a Text dependency property kept in
 * step with the editor and a Copy menu item. The static constructor loads the highlighting
 * definition once from an embedded SQL.xshd resource, and every instance shares it. Text flows
 * into the editor through TextChanged; while IsReadOnly is false, edits flow back by
 * copying the editor's text into Text. Copy puts the selection, or the whole text when nothing is
 * selected, on the clipboard through SafeClipboard.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using HibernatingRhinos.Profiler.Client.Infrastructure;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace HibernatingRhinos.Profiler.Client.Controls
{
    public partial class SyntaxHighlighter : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(SyntaxHighlighter), new PropertyMetadata(TextChanged));

        /// <summary>
        /// The default of true does not fire IsReadOnlyChanged; in read-only mode the editor is
        /// locked when TextChanged pushes text in.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SyntaxHighlighter), new PropertyMetadata(true, IsReadOnlyChanged));

        private static readonly IHighlightingDefinition SqlSyntaxHighlighting;

        private static void IsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SyntaxHighlighter)d;
            if ((bool)e.NewValue)
            {
                control._textBox.IsReadOnly = true;
                control._textBox.TextChanged -= control.WriteTextBack;
                return;
            }
            control._textBox.IsReadOnly = false;
            // Every edit writes the editor's text back to Text. TextChanged then finds the editor
            // already holding that string and returns, which ends the round trip.
            control._textBox.TextChanged += control.WriteTextBack;
        }

        private void WriteTextBack(object sender, System.EventArgs args)
        {
            var editor = sender as TextEditor;
            if (editor != null)
            {
                Text = editor.Text;
            }
        }

        static SyntaxHighlighter()
        {
            // The name must match the embedded resource's manifest name exactly. Any failure in
            // this static constructor surfaces as a TypeInitializationException the first time the
            // type is used.
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("HibernatingRhinos.Profiler.Client.Resources.SQL.xshd"))
            using (var reader = new XmlTextReader(s))
            {
                // HighlightingManager.Instance is passed so the loader can resolve references to
                // other registered definitions.
                SqlSyntaxHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
            }
        }

        public SyntaxHighlighter()
        {
            InitializeComponent();
            // This runs after InitializeComponent because _textBox exists only once the XAML is
            // loaded.
            _textBox.SyntaxHighlighting = SqlSyntaxHighlighting;
        }

        public string Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        private static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
                return;
            var control = (SyntaxHighlighter)d;
            // In read-only mode the editor is unlocked around the assignment and locked again
            // afterwards.
            if (control.IsReadOnly)
            {
                control._textBox.IsReadOnly = false;
            }
            else
            {
                // Skipping identical text stops the write-back handler's change from being
                // assigned to the editor a second time.
                if (control._textBox.Text == e.NewValue as string)
                    return;
            }
            // A null Text clears the editor to an empty string.
            control._textBox.Text = e.NewValue == null ? string.Empty : e.NewValue.ToString();
            if (control.IsReadOnly)
            {
                control._textBox.IsReadOnly = true;
            }
        }

        private void CopyClick(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the whole text is copied; an empty editor copies nothing.
            // Selecting "1" in "SELECT 1" copies just "1".
            if (_textBox.SelectedText.Length == 0)
            {
                if (string.IsNullOrEmpty(_textBox.Text) == false)
                    SafeClipboard.SetText(_textBox.Text);
            }
            else
            {
                SafeClipboard.SetText(_textBox.SelectedText);
            }
        }
    }
}
