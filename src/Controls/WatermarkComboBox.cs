/*
 * Combo box with a three-state watermark driven by visual states: Watermarked when empty and
 * unfocused, SemiUnwatermarked when empty and focused, and Unwatermarked once an item is selected.
 * Every state change comes from a handler wired in the constructor. Loaded sets Watermarked (or
 * Unwatermarked when an item is selected), the focus events pick a state only while SelectedItem
 * is null, and a selection switches to Unwatermarked. The template supplies the three states and
 * a ContentControl part named Watermark.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Controls
{
    [TemplatePart(Name = WatermarkContentName, Type = typeof(ContentControl))]
    [TemplateVisualState(GroupName = "WatermarkStates", Name = "Watermarked")]
    [TemplateVisualState(GroupName = "WatermarkStates", Name = "SemiUnwatermarked")]
    [TemplateVisualState(GroupName = "WatermarkStates", Name = "Unwatermarked")]
    public class WatermarkComboBox : System.Windows.Controls.ComboBox
    {
        private const string WatermarkContentName = "Watermark";
        /// <summary>
        /// Refreshed on each template application; it is null when the template has no Watermark
        /// part.
        /// </summary>
        internal ContentControl watermarkContent;

        public WatermarkComboBox()
        {
            Loaded += InitializeDefaults;
            GotFocus += OnGotFocus;
            LostFocus += OnLostFocus;
            SelectionChanged += OnSelectionChanged;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // If the selection is cleared back to null, the state stays as it is until focus next
            // changes.
            if (SelectedItem != null)
            {
                VisualStateHelper.GoToState(this, true, "Unwatermarked");
            }
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            // GotFocus and LostFocus are bubbling routed events, so they also fire when focus
            // moves to or from elements inside the combo box.
            if (SelectedItem == null)
            {
                VisualStateHelper.GoToState(this, true, "Watermarked");
            }
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (SelectedItem == null)
            {
                VisualStateHelper.GoToState(this, true, "SemiUnwatermarked");
            }
        }

        static WatermarkComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkComboBox), new FrameworkPropertyMetadata(typeof(WatermarkComboBox)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            watermarkContent = (ContentControl)GetTemplateChild(WatermarkContentName);
        }

        /// <summary>
        /// Loaded comes after the template has been applied, so the states exist when this first
        /// runs.
        /// </summary>
        private void InitializeDefaults(object sender, RoutedEventArgs e)
        {
            VisualStateHelper.GoToState(this, true, SelectedItem == null ? "Watermarked" : "Unwatermarked");
        }

        public object WatermarkText
        {
            get { return GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        /// <summary>
        /// The type is object, so the watermark can be any content, not only text.
        /// </summary>
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register(
                "WatermarkText",
                typeof(object),
                typeof(WatermarkComboBox),
                new PropertyMetadata(OnWatermarkPropertyChanged));

        private static void OnWatermarkPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
        }
    }
}
