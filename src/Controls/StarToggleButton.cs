/*
 * Toggle button for star markers. It carries a Color brush and exposes the shared list of star
 * colour names and a default colour string. StarColors is filled once, in a fixed order, by the
 * static constructor. DefaultStarColor is read from the SecondaryBackground application resource
 * when an Application exists, and falls back to a fixed hex string when none does.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace HibernatingRhinos.Profiler.Client.Controls
{
    public class StarToggleButton : ToggleButton
    {
        static StarToggleButton()
        {
            StarColors = new List<string> { "Yellow", "Orange", "Red", "Green", "Blue", "Gray" };
        }

        public static List<String> StarColors { get; private set; }

        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.RegisterAttached("Color", typeof(Brush), typeof(StarToggleButton), null);

        /// <summary>
        /// Color.ToString yields the #AARRGGBB form, so this string has eight hex digits when read
        /// from the resource and six in the fallback.
        /// </summary>
        public static readonly string DefaultStarColor =
            Application.Current != null ?
            ((SolidColorBrush)Application.Current.Resources["SecondaryBackground"]).Color.ToString() :
            "#FFEAC0";

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }
}
