using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using HibernatingRhinos.Profiler.Client.Queries.QueryPlan;

namespace HibernatingRhinos.Profiler.Client.Queries
{
	public partial class QueryPlanView
	{
		private QueryPlanModel Model => DataContext as QueryPlanModel;

		public QueryPlanView()
		{
			InitializeComponent();

			DataContextChanged += (s, e) =>
			{
				if (e.OldValue is QueryPlanModel old) old.StepsChanged -= SetupStepsView;
				if (Model != null) Model.StepsChanged += SetupStepsView;
			};
			gridContainer.SizeChanged += (a, c) => { SetupStepsView(); };
			rootContainer.ScrollChanged += ScrollViewerChanged;
		}

		private void SetupStepsView()
		{
			if (gridContainer.ActualWidth <= 0 || gridContainer.ActualHeight <= 0)
				return;
			rootContainer.UpdateLayout();
			DrawConnectingLines(connectionCanvas);

			var bitmap = new RenderTargetBitmap((int) gridContainer.ActualWidth, (int) gridContainer.ActualHeight, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(gridContainer);
			MiniMapBackground.ImageSource = bitmap;
		}

		private void DisplayMiniMap()
		{
			if (!Model.UserHasHiddenZoomPanel)
			{
				Model.DisplayZoomPanel = true;
			}
		}

		private void HandleMouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
				return;

			var zoomFactor = e.Delta > 0 ? ZoomFactor : -ZoomFactor;
			rootScale.ScaleX += zoomFactor;
			rootScale.ScaleY += zoomFactor;

			// Ensures the zoom is between the range defined in the slider
			if (rootScale.ScaleX < zoomSlider.Minimum)
				rootScale.ScaleX = rootScale.ScaleY = zoomSlider.Minimum;
			if (rootScale.ScaleX > zoomSlider.Maximum)
				rootScale.ScaleX = rootScale.ScaleY = zoomSlider.Maximum;
			if (rootScale.ScaleX != 1)
			{
				DisplayMiniMap();
			}

			UpdateMiniMap();

			e.Handled = true;
		}

		private void UpdateMiniMap()
		{
			if (root == null) return;

			/*
			 *  Update the Visible Area to match the current scroll and zoom of the content
			 */

			// Visible Area's dimensions should match aspect ratio of the content within the scaled container
			var scaledWidth = gridContainer.ActualWidth * rootScale.ScaleX;
			var scaledHeight = gridContainer.ActualHeight * rootScale.ScaleY;

			// Portions of the content visible to the window = (current window size / content dimensions) as a proportion of mini map's dimension
			var scaledLengthProportionWidth = rootContainer.ViewportWidth / scaledWidth;
			var scaledLengthProportionHeight = rootContainer.ViewportHeight / scaledHeight;

			// Visible Area's dimensions shouldn't exceed the minimap's background; when user zooms out
			VisibleArea.Width = Math.Min(MiniMapContainer.Width * scaledLengthProportionWidth, MiniMapContainer.Width);
			VisibleArea.Height = Math.Min(MiniMapContainer.Height * scaledLengthProportionHeight, MiniMapContainer.Height);

			// The position of the Visible Area = current content scroll as a proportion of mini map's dimension
			var posLeft = MiniMapContainer.Width * (rootContainer.HorizontalOffset / rootContainer.ExtentWidth);
			var posTop = MiniMapContainer.Height * (rootContainer.VerticalOffset / rootContainer.ExtentHeight);

			Canvas.SetLeft(VisibleArea, posLeft);
			Canvas.SetTop(VisibleArea, posTop);
		}

		private void SliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			UpdateMiniMap();
		}

		private Point start;
		private Point origin;

		private void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			start = e.GetPosition(rootContainer);
			origin = new Point(rootContainer.HorizontalOffset, rootContainer.VerticalOffset);
			root.CaptureMouse();
			rootMouseCaptured = true;
		}

		private void HandleMouseMove(object sender, MouseEventArgs e)
		{
			if (!rootMouseCaptured)
				return;

			var diff = start.Subtract(e.GetPosition(rootContainer));
			rootContainer.ScrollToHorizontalOffset(origin.X + diff.X);
			rootContainer.ScrollToVerticalOffset(origin.Y + diff.Y);
			UpdateMiniMap();
		}

		private void HandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			root.ReleaseMouseCapture();
			rootMouseCaptured = false;
			UpdateMiniMap();
		}

		private void HandleMiniMapClick(object sender, MouseButtonEventArgs e)
		{
			if (visibleAreaMouseCaptured)
				return;

			var clickPosition = e.GetPosition(MiniMap);

			// Center the content where the user clicked
			Canvas.SetLeft(VisibleArea, clickPosition.X);
			Canvas.SetTop(VisibleArea, clickPosition.Y);

			// Center of visible area was set to mouse position; subtract visible area's dimensions (diameters/2) to get top/left
			var halfVisibleAreaWidth = VisibleArea.ActualWidth / 2;
			var halfVisibleAreaHeight = VisibleArea.ActualHeight / 2;

			// Must be relative to mini-map border
			var leftWithinMiniMap = clickPosition.X - halfVisibleAreaWidth;
			var topWithinMiniMap = clickPosition.Y - halfVisibleAreaHeight;

			// The position within the mini map, as a proportion of its dimensions, maps onto the same proportion of the content
			var horizontalOffsetToTarget = rootContainer.ExtentWidth * (leftWithinMiniMap / MiniMap.ActualWidth);
			var verticalOffsetToTarget = rootContainer.ExtentHeight * (topWithinMiniMap / MiniMap.ActualHeight);

			rootContainer.ScrollToHorizontalOffset(horizontalOffsetToTarget);
			rootContainer.ScrollToVerticalOffset(verticalOffsetToTarget);

			e.Handled = true;
		}

		/* Dragging over Visible Area on the mini-map */
		private bool draggingMiniMap;
		private bool rootMouseCaptured;
		private bool visibleAreaMouseCaptured;

		private void VisibleAreaMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			draggingMiniMap = true;
			vaClickPoint = e.GetPosition(MiniMap);
			var left = Canvas.GetLeft(VisibleArea);
			var top = Canvas.GetTop(VisibleArea);
			vaPosition = new Point(left, top);
			VisibleArea.CaptureMouse();
			visibleAreaMouseCaptured = true;
			e.Handled = true;
		}

		private Point vaClickPoint;
		private Point vaPosition;


		private void VisibleAreaMouseMove(object sender, MouseEventArgs e)
		{
			if (!visibleAreaMouseCaptured)
				return;

			/* Consider increments, not absolute changes; ignore dimensions */
			var offset = vaClickPoint.Subtract(e.GetPosition(MiniMap));
			var itemCenter = vaPosition.Subtract(offset);

			// Do not let center of visible area cross left
			if (itemCenter.X >= 0 && (VisibleArea.Width + itemCenter.X) <= MiniMapContainer.Width)
			{
				Canvas.SetLeft(VisibleArea, itemCenter.X);

				// Calculate the target scroll position
				var halfVisibleAreaWidth = VisibleArea.ActualWidth / 2;

				// Must be relative to mini-map border
				var leftWithinMiniMap = itemCenter.X - halfVisibleAreaWidth;
				var horizontalOffsetToTarget = rootContainer.ExtentWidth * (leftWithinMiniMap / MiniMap.ActualWidth);
				rootContainer.ScrollToHorizontalOffset(horizontalOffsetToTarget);
			}

			// Do not let center of visible area cross top
			if (itemCenter.Y >= 0 && (VisibleArea.Height + itemCenter.Y) <= MiniMapContainer.Height)
			{
				Canvas.SetTop(VisibleArea, itemCenter.Y);

				var halfVisibleAreaHeight = VisibleArea.ActualHeight / 2;
				var topWithinMiniMap = (itemCenter.Y - halfVisibleAreaHeight);
				var verticalOffsetToTarget = rootContainer.ExtentHeight * (topWithinMiniMap / MiniMap.ActualHeight);
				rootContainer.ScrollToVerticalOffset(verticalOffsetToTarget);
			}
		}

		private void VisibleAreaMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			draggingMiniMap = false;
			VisibleArea.ReleaseMouseCapture();
			visibleAreaMouseCaptured = false;
		}

		private void ScrollViewerChanged(object sender, ScrollChangedEventArgs e)
		{
			if (!draggingMiniMap)
				UpdateMiniMap();
		}
		private const float VerticalPadding = 4; // arbitrary minimum space between vertically adjacent steps, used to calculate total y-offset
		private const double ZoomFactor = 0.05;

		private void HandleResetClick(object sender, RoutedEventArgs e)
		{
			rootScale.ScaleX = rootScale.ScaleY = 1;
			rootContainer.ScrollToHorizontalOffset(0);
			rootContainer.ScrollToVerticalOffset(0);
			UpdateMiniMap();
		}

		public void DrawConnectingLines(Canvas canvas)
		{
			foreach (var line in FindChildrenByType<Line>(canvas).ToList())
			{
				canvas.Children.Remove(line);
			}
			var steps = FindChildrenByType<QueryPlanStepView>(root).ToList();

			foreach (var stepView in steps)
			{
				// Horizontal segment of line drawn from middle edge of parent (adjusted up to leave room for the connectors of all children)
				var parentOrigin = OriginForParent(stepView);
				var horizontalSegmentLength = LengthForHorizontalSegment(stepView) + ChildSegmentLength; // The full distance of horizontal segment to cross children of intermediate stepView

				var gap = 0;
				foreach (var childModel in stepView.Model.Children)
				{
					var childView = steps.First(x => x.Model == childModel);
					var horizontalStart = parentOrigin.Add(0, gap * VerticalPadding);
					var terminus = TerminusForChild(childView); // Terminus is left edge of child, centered vertically
					var vertices = new List<Point>
					{
						horizontalStart,
						new Point(horizontalStart.X + horizontalSegmentLength, horizontalStart.Y),
						terminus.Add(-ChildSegmentLength, 0),
						terminus,
					};

					var stroke = new SolidColorBrush(new Color{A=102, R=0, G=0, B=0});
					for (int i = 1; i < vertices.Count; i++)
					{
						canvas.DrawLine(vertices[i-1], vertices[i], stroke, 1);
					}
					gap++;
				}
			}
		}

		// Exit point of the horizontal segment from parent step (right edge centered vertically along parent)
		private Point OriginForParent(QueryPlanStepView step)
		{
			var button = step.Step;

			var topLeft = button.TransformToVisual(root).Transform(new Point(0, 0));
			var x = topLeft.X + button.ActualWidth;
			// Let segments pass the adjacent child connectors at a y-offset proportional to N. of children passed
			var y = topLeft.Y + button.ActualHeight / 2 - OffsetToAllowForChildren(step);

			return new Point(x, y);
		}

		// The length of the final segment leading into a child, also added past the end of the horizontal segment
		private const double ChildSegmentLength = 10;

		// The width of the step beyond its button, which the horizontal segment has to cross
		private static double LengthForHorizontalSegment(QueryPlanStepView step)
		{
			return step.ActualWidth - step.Step.ActualWidth;
		}

		// The overall height the top child must "cross" vertically, forcing all children below to shift downward (up from bottom child's y-origin)
		private static double OffsetToAllowForChildren(QueryPlanStepView step)
		{
			return step.Model.Children.Count * VerticalPadding / 2;
		}

		// Entry point of horizontal segment for a child step / y-end of child segment (left edge, centered vertically)
		private Point TerminusForChild(QueryPlanStepView step)
		{
			var button = step.Step;
			return button.TransformToVisual(root).Transform(new Point(0, 0)).Add(0, button.ActualHeight / 2);
		}

		private static IEnumerable<T> FindChildrenByType<T>(DependencyObject parent) where T : DependencyObject
		{
			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				var childParent = VisualTreeHelper.GetChild(parent, i);
				if (childParent is T)
				{
					yield return childParent as T;
				}
				else
				{
					foreach (var grandChild in FindChildrenByType<T>(childParent))
					{
						yield return grandChild;
					}
				}
			}
		}
	}

	public static class PointExtensions
	{
		public static Point Add(this Point origin, double x, double y)
		{
			return new Point(origin.X + x, origin.Y + y);
		}

		public static Point Subtract(this Point origin, Point second)
		{
			return new Point(origin.X - second.X, origin.Y - second.Y);
		}
	}


	public static class DrawingExtensions
	{
		public static Canvas DrawLine(this Canvas canvas, Point start, Point end, Brush stroke, double strokeThickness)
		{
			var line = new Line
			{
				X1 = start.X,
				Y1 = start.Y,
				X2 = end.X,
				Y2 = end.Y,
				Stroke = stroke,
				StrokeThickness = strokeThickness,
			};

			canvas.Children.Add(line);
			return canvas;
		}
	}
}
