/*
 * Grid that shows multi-line text as one TextBlock per row and can draw a one-pixel line through
 * each row. Setting Text splits it on newline characters, drops empty pieces, and for each piece
 * adds a row and a TextBlock, plus a Line when HasStrikethrough is already true. Toggling
 * HasStrikethrough later adds or removes those lines, and changing Foreground repaints every child
 * TextBlock and Line. Each line's end point is bound to its own TextBlock's ActualWidth, so the
 * stroke spans the text rather than the whole row.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace HibernatingRhinos.Profiler.Client.Controls
{
    public class StrikethroughTextBlock : Grid
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(StrikethroughTextBlock),
                                        new PropertyMetadata(TextChanged));

        public static readonly DependencyProperty ForegroundProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(StrikethroughTextBlock),
                                        new PropertyMetadata(ForegroundChanged));

        public static readonly DependencyProperty HasStrikethroughProperty =
            DependencyProperty.Register("HasStrikethrough", typeof(bool), typeof(StrikethroughTextBlock),
                                        new PropertyMetadata(HasStrikethroughChanged));

        public string Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }

        public Brush Foreground
        {
            get { return GetValue(ForegroundProperty) as Brush; }
            set { SetValue(ForegroundProperty, value); }
        }

        public bool HasStrikethrough
        {
            get { return (bool)GetValue(HasStrikethroughProperty); }
            set { SetValue(HasStrikethroughProperty, value); }
        }

        static void TextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
                return;
            var block = ((StrikethroughTextBlock)d);
            // Row definitions are dropped before the new text is laid out; for null text none are
            // added back.
            block.RowDefinitions.Clear();
            block.Children.Clear();
            if (e.NewValue == null)
                return;

            // Example: "SELECT *\nFROM t\n" gives the pieces "SELECT *" and "FROM t" in rows 0 and
            // 1; the empty piece after the trailing newline is dropped, and "\r" from a "\r\n"
            // ending stays on each piece.
            var texts = e.NewValue.ToString().Split(new[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            for (var i = 0; i < texts.Length; i++)
            {
                block.RowDefinitions.Add(new RowDefinition());
                var actualBlock = new TextBlock { Text = texts[i], Foreground = block.Foreground };
                SetRow(actualBlock, i);
                block.Children.Add(actualBlock);
                // When the flag is false no line is made here; HasStrikethroughChanged adds lines
                // once the flag turns true.
                if (block.HasStrikethrough)
                {
                    AddLine(block, actualBlock, i);
                }
            }
        }

        static void ForegroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
                return;
            var block = ((StrikethroughTextBlock)d);
            // A cleared Foreground gives null here, and every child then gets a null brush.
            var brush = e.NewValue as Brush;
            foreach (var child in block.Children)
            {
                // Text takes the brush as Foreground and lines take it as Stroke, so text and
                // strike always share one colour; any other child is left alone.
                var text = child as TextBlock;
                if (text != null)
                {
                    text.Foreground = brush;
                    continue;
                }
                var line = child as Line;
                if (line != null)
                {
                    line.Stroke = brush;
                }
            }
        }

        static void HasStrikethroughChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
                return;
            var block = ((StrikethroughTextBlock)d);
            if ((bool)e.NewValue == false)
            {
                // The lines are copied to an array first so that removing them does not change the
                // collection being enumerated.
                foreach (var line in block.Children.OfType<Line>().ToArray())
                {
                    block.Children.Remove(line);
                }
                return;
            }

            // Index i matches each TextBlock's row only because TextBlocks were added in row order
            // and lines are appended after them: the third TextBlock gets a line in row 2. Lines
            // exist only while the flag is true, since turning it off removes them all, so turning
            // it on again does not double them.
            var textBlocks = block.Children.OfType<TextBlock>().ToArray();
            for (var i = 0; i < textBlocks.Length; i++)
            {
                AddLine(block, textBlocks[i], i);
            }
        }

        static void AddLine(StrikethroughTextBlock block, TextBlock actualBlock, int row)
        {
            // Y1 and Y2 keep their default of 0, so the line is horizontal; it starts at the left
            // edge and is centred vertically in its row.
            var line = new Line
            {
                Stroke = block.Foreground,
                StrokeThickness = 1,
                VerticalAlignment = VerticalAlignment.Center,
                X1 = 0,
            };
            // X2 follows the TextBlock's ActualWidth in one direction, so text measured at 120
            // pixels gives a line from 0 to 120, and the line resizes with the text.
            BindingOperations.SetBinding(line, Line.X2Property, new Binding
            {
                Source = actualBlock,
                Path = new PropertyPath("ActualWidth"),
                Mode = BindingMode.Default
            });
            SetRow(line, row);
            block.Children.Add(line);
        }
    }
}
