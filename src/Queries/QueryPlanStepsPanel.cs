/*
 * Lays out query plan steps as a tree that grows left to right, placing each child to the right of
 * its parent and below the subtrees of its earlier siblings. MeasureOverride measures every child,
 * keeps those whose ContentPresenter holds a step model, computes each rectangle and returns a
 * square size that covers them all. ArrangeOverride then places each element at the rectangle
 * stored while measuring. The LayoutData list is rebuilt on every measure pass, which also
 * discards the cached subtree heights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace HibernatingRhinos.Profiler.Client.Queries
{
    public class QueryPlanStepsPanel : Panel
    {
        /// <summary>
        /// Horizontal gap between a step and its children, 48 by default.
        /// </summary>
        public static readonly DependencyProperty StepPaddingProperty = DependencyProperty.Register(
            "StepPadding", typeof(double), typeof(QueryPlanStepsPanel),
            new PropertyMetadata(48.0d));

        public double StepPadding
        {
            get { return Convert.ToDouble(GetValue(StepPaddingProperty)); }
            set { SetValue(StepPaddingProperty, value); }
        }

        private readonly List<LayoutData> layoutdata = new List<LayoutData>();

        protected override Size MeasureOverride(Size constraint)
        {
            layoutdata.Clear();
            // Children are measured without limits so each reports its natural size.
            var maxSize = new Size(double.PositiveInfinity, double.PositiveInfinity);

            foreach (UIElement child in Children)
            {
                child.Measure(maxSize);

                var presenter = child as ContentPresenter;
                if (presenter == null) continue;
                var content = presenter.Content as QueryPlanStepModel;
                if (content == null) continue;

                layoutdata.Add(new LayoutData(child, content));
            }
            var maxCoords = new Size(0, 0);
            foreach (var item in layoutdata)
            {
                // A parent's X and Y are read here, so a parent must come before its children in
                // Children; a step without a parent sits at (0, 0). With a parent 200 wide at X 0
                // and the default padding, the child starts at X 248.
                LayoutData parent = layoutdata.FromQueryPlanStepModel(item.Step.Parent);
                double itemX = parent == null ? 0 : parent.X + parent.DesiredSize.Width + StepPadding;
                double itemY = parent == null ? 0 : DetermineYWithRespectToSiblings(parent, item);
                var destination = item.InitializeDestination(itemX, itemY);
                if (destination.X + destination.Width > maxCoords.Width)
                    maxCoords.Width = destination.X + destination.Width;
                if (destination.Y + destination.Height > maxCoords.Height)
                    maxCoords.Height = destination.Y + destination.Height;
            }

            // The larger extent is returned for both dimensions, so content 300 wide and 120 high
            // asks for 300 by 300.
            var max = Math.Max(maxCoords.Width, maxCoords.Height);
            return new Size(max, max);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (LayoutData item in layoutdata)
            {
                item.Element.Arrange(item.Destination);
            }
            return finalSize;
        }

        /// <summary>
        /// Y is the parent's Y plus the subtree heights of the siblings that come before this step:
        /// if the first child's subtree is 40 high, the second child starts 40 below the parent's
        /// top.
        /// </summary>
        private double DetermineYWithRespectToSiblings(LayoutData parent, LayoutData item)
        {
            return parent.Step.Children.TakeWhile(x => x != item.Step)
                .Select(model => layoutdata.FromQueryPlanStepModel(model))
                .Select(layout => layout.DesiredHeightIncludingChildren(layoutdata))
                .Sum() + parent.Y;
        }

        public class LayoutData
        {
            private readonly UIElement element;
            private readonly QueryPlanStepModel step;

            private Rect? destination;
            private double? desiredHeightIncludingChildren;

            public LayoutData(UIElement element, QueryPlanStepModel step)
            {
                this.element = element;
                this.step = step;
            }

            public Size DesiredSize
            {
                get { return Element.DesiredSize; }
            }

            public UIElement Element
            {
                get { return element; }
            }

            public QueryPlanStepModel Step
            {
                get { return step; }
            }

            public double X { get; set; }

            public double Y { get; set; }

            public Rect Destination
            {
                // Throws until InitializeDestination has run, which MeasureOverride does for every
                // stored item before ArrangeOverride reads it.
                get
                {
                    if (destination != null)
                        return destination.Value;
                    throw new Exception("The destination rectangle has not been initialized. Call InitializeDestination(x,y) first.");
                }
            }

            public Rect InitializeDestination(double x, double y)
            {
                X = x;
                Y = y;
                destination = new Rect(x, y, DesiredSize.Width, DesiredSize.Height);
                return destination.Value;
            }

            /// <summary>
            /// A subtree's height is the larger of its own desired height and the sum of its
            /// children's subtree heights, computed recursively and cached for the life of this
            /// LayoutData.
            /// </summary>
            public double DesiredHeightIncludingChildren(IList<LayoutData> layouts)
            {
                if (desiredHeightIncludingChildren != null)
                    return desiredHeightIncludingChildren.Value;
                var childrenHeight = step.Children
                    .Select(child => layouts.FromQueryPlanStepModel(child))
                    .Select(layout => layout.DesiredHeightIncludingChildren(layouts))
                    .Sum();
                desiredHeightIncludingChildren = Math.Max(childrenHeight, DesiredSize.Height);
                return desiredHeightIncludingChildren.Value;
            }         
        }
    }

    public static class LayoutDataExtensions
    {
        /// <summary>
        /// Linear search by reference that returns null when no entry holds the step, which is the
        /// case for a null parent because entries are created only for non-null step models.
        /// </summary>
        public static QueryPlanStepsPanel.LayoutData FromQueryPlanStepModel(this IList<QueryPlanStepsPanel.LayoutData> layouts, QueryPlanStepModel step)
        {
            return layouts.FirstOrDefault(x => x.Step == step);
        }
    }
}
