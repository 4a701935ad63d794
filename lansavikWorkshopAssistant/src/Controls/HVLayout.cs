using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    /// <summary>
    /// Provides the functionality for a responsive 2 column layout
    /// </summary>
    public class HVLayout : Layout<View>
    {
        /// <summary>
        /// Key used to specify the controls spacing
        /// </summary>
        public static BindableProperty SpacingProperty =
            BindableProperty.Create("Spacing",
                                    typeof(double),
                                    typeof(HVLayout), 7.0,
                                    propertyChanged: OnSpacingChanged);

        /// <summary>
        /// Key used to specify the controls min width
        /// </summary>
        public static BindableProperty MinWidthProperty =
            BindableProperty.Create("MinWidth",
                                    typeof(double),
                                    typeof(HVLayout), 800.0,
                                    propertyChanged: OnMinWidthChanged);

        /// <summary>
        /// Key used to specify the controls top view
        /// </summary>
        public static BindableProperty LeftViewProperty =
            BindableProperty.Create("LeftView",
                                    typeof(View),
                                    typeof(HVLayout), null,
                                    propertyChanged: OnLeftViewChanged);

        /// <summary>
        /// Key used to specify the controls bottom view
        /// </summary>
        public static BindableProperty RightViewProperty =
            BindableProperty.Create("RightView",
                                    typeof(View),
                                    typeof(HVLayout), null,
                                    propertyChanged: OnRightViewChanged);


        /// <summary>
        /// The separator stays among Children from construction, so the left and right views are
        /// positioned around it by index.
        /// </summary>
        private BoxView m_bvSeparator;

        /// <summary>
        /// Initialises a new instance of the control
        /// </summary>
        public HVLayout()
        {
            // Fills its parent so the width passed to layout reflects the available space that is
            // compared against MinWidth.
            VerticalOptions = HorizontalOptions = LayoutOptions.FillAndExpand;

            m_bvSeparator = new BoxView
            {
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.Fill,
            };

            // The separator is added first, so Children starts with a count of one, and the later
            // view setters rely on this.
            Children.Add(m_bvSeparator);
        }


        /// <summary>
        /// Gets/Sets the spacing to use
        /// </summary>
        [System.ComponentModel.DefaultValue(7.0)]
        public double Spacing
        {
            get { return (double)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value); }
        }

        /// <summary>
        /// Gets/Sets the minimum width before switching to stacked layout
        /// </summary>
        [System.ComponentModel.DefaultValue(800.0)]
        public double MinWidth
        {
            get { return (double)GetValue(MinWidthProperty); }
            set { SetValue(MinWidthProperty, value); }
        }

        /// <summary>
        /// Gets/Sets the control to be used in the left position
        /// </summary>
        public View LeftView
        {
            get { return (View)GetValue(LeftViewProperty); }
            set { SetValue(LeftViewProperty, value); }
        }

        /// <summary>
        /// Gets/Sets the control to be used in the right position
        /// </summary>
        public View RightView
        {
            get { return (View)GetValue(RightViewProperty); }
            set { SetValue(RightViewProperty, value); }
        }

        private void SetSpacing(double dblSpacing)
        {
            InvalidateMeasure();
        }

        private void SetMinWidth(double dblMinWidth)
        {
            InvalidateMeasure();
        }

        /// <summary>
        /// Keeps the order left, separator, right: a new left view is inserted before the
        /// separator, or replaces slot 0 once one exists.
        /// </summary>
        private void SetLeftView(View vView)
        {
            if (Children.Count == 1 && Children[0] == m_bvSeparator)
                Children.Insert(0, vView);
            else if (Children.Count == 2 && Children[0] == m_bvSeparator)
                Children.Insert(0, vView);
            else if (Children.Count == 2 && Children[1] == m_bvSeparator)
                Children[0] = vView;
            else if (Children.Count == 3 && Children[1] == m_bvSeparator)
                Children[0] = vView;
        }

        /// <summary>
        /// A new right view is appended after the separator when absent, or replaces the last slot
        /// when it is already present.
        /// </summary>
        private void SetRightView(View vView)
        {
            if (Children.Count == 1 && Children[0] == m_bvSeparator)
                Children.Add(vView);
            else if (Children.Count == 2 && Children[0] == m_bvSeparator)
                Children[1] = vView;
            else if (Children.Count == 2 && Children[1] == m_bvSeparator)
                Children.Add(vView);
            else if (Children.Count == 3 && Children[1] == m_bvSeparator)
                Children[2] = vView;
        }

        /// <summary>
        /// An override allowing us to recalculate the layout whenever a childs size has changed
        /// </summary>
        protected override void OnChildMeasureInvalidated()
        {
            // Only calls the base class, which invalidates this layout when a child's measure
            // changes.
            base.OnChildMeasureInvalidated();
        }

        /// <summary>
        /// An override called during measuring allowing us to determine the size required of the control and its children
        /// </summary>
        /// <param name="widthConstraint">The width we have to work with</param>
        /// <param name="heightConstraint">The height we have to work with</param>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Measuring runs the same layout pass used for arranging, with a zero offset, so the
            // measured size and the final positions agree.
            var props = DoLayout(0, 0, widthConstraint, heightConstraint);


            return new SizeRequest(props.RequestSize, props.MinSize);
        }

        /// <summary>
        /// An override called after measure and allowing us to move the contents to their calculated positions
        /// </summary>
        /// <param name="x">The apps x point originating from the top left of the control</param>
        /// <param name="y">The apps y point originating from the top left of the control</param>
        /// <param name="width">The width available for use</param>
        /// <param name="height">The height available for use</param>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            var props = DoLayout(x, y, width, height);

            // Rectangles are already in parent coordinates because DoLayout added the x and y
            // offsets.
            foreach (var layoutView in props.Views)
                LayoutChildIntoBoundingRegion(layoutView.View, layoutView.Rect);
        }

        /// <summary>
        /// Takes the larger of requested and minimum size, then clamps it to the available space,
        /// so a child never reports more than it was given.
        /// </summary>
        private LayoutPropsView GetChildSize(View vView, double dblAvailableWidth, double dblAvailableHeight)
        {
            var minSize = vView.Measure(dblAvailableWidth, dblAvailableHeight);

            var width = System.Math.Max(minSize.Request.Width, minSize.Minimum.Width);
            width = System.Math.Min(width, dblAvailableWidth);
            var height = System.Math.Max(minSize.Request.Height, minSize.Minimum.Height);
            height = System.Math.Min(height, dblAvailableHeight);

            return new LayoutPropsView(vView, new Size(width, height), minSize.Minimum);
        }

        LayoutPropsView GetSeparatorSize(double dblAvailableWidth, double dblAvailableHeight)
        {
            // Only an unbounded measure pass asks the separator itself; otherwise it simply takes
            // the whole given strip with a 1 by 1 minimum.
            if (double.IsInfinity(dblAvailableWidth) || double.IsInfinity(dblAvailableHeight))
            {
                var minSize = m_bvSeparator.Measure(dblAvailableWidth, dblAvailableHeight);

                var width = System.Math.Max(minSize.Request.Width, minSize.Minimum.Width);
                width = System.Math.Min(width, dblAvailableWidth);
                var height = System.Math.Max(minSize.Request.Height, minSize.Minimum.Height);
                height = System.Math.Min(height, dblAvailableHeight);

                return new LayoutPropsView(m_bvSeparator, new Size(width, height), minSize.Minimum);
            }

            return new LayoutPropsView(m_bvSeparator, new Size(dblAvailableWidth, dblAvailableHeight), new Size(1, 1));
        }

        private LayoutProps DoLayout(double dblXOff, double dblYOff, double width, double height)
        {
            var props = new LayoutProps();

            // Below MinWidth the views stack vertically; at or above MinWidth they sit side by
            // side.
            if (width < MinWidth)
            {
                // Until both views are set there are fewer than three children, and the returned
                // props stay empty with zero sizes.
                if (Children.Count == 3) // Otherwise first run
                {
                    // Split top
                    var separator = 1.0;

                    // Height left after the 1-unit separator and two gaps, e.g. 501 - 1 - 14 = 486
                    // with the default spacing of 7.
                    var availHeight = height - separator - (Spacing * 2);

                    var halfY = dblYOff;
                    // Flooring gives the top half the smaller share on odd heights, e.g. 487
                    // becomes a top of 243 and a bottom of 244.
                    var halfHeightTop = Math.Floor(availHeight / 2);

                    // The separator sits directly under the top view, with no gap before it; only
                    // one Spacing is added below it.
                    var halfYSep = dblYOff + halfHeightTop;

                    // Infinity minus Floor(infinity) would be NaN, so an unbounded height stays
                    // infinite for the bottom view.
                    var halfHeightBottom = double.IsInfinity(availHeight) ? double.PositiveInfinity : availHeight - halfHeightTop;
                    var halfYBottom = halfYSep + separator + Spacing;

                    // When stacked, widths combine by maximum and heights by sum.
                    var lpTotalMinSizeTop = 0.0; // Use max
                    var lpTotalMinSizeBottom = 0.0; // Use total
                    var lpTotalSizeTop = 0.0; // Use max
                    var lpTotalSizeBottom = 0.0; // Use total

                    {
                        var lpView = GetChildSize(LeftView, width, halfHeightTop);
                        // The top view's rectangle height is always the half height, whatever the
                        // child asked for.
                        lpView.Rect = new Rectangle(new Point(dblXOff, halfY), new Size(lpView.Size.Width, halfHeightTop));
                        props.Views.Add(lpView);
                    }

                    {
                        var lpView = GetSeparatorSize(width, separator);
                        lpView.Rect = new Rectangle(new Point(dblXOff, halfYSep), new Size(lpView.Size.Width, separator));
                        props.Views.Add(lpView);
                    }

                    {
                        var lpView = GetChildSize(RightView, width, halfHeightBottom);
                        lpView.Rect = new Rectangle(new Point(dblXOff, halfYBottom), new Size(lpView.Size.Width, halfHeightBottom));
                        props.Views.Add(lpView);
                    }

                    // The separator's own size is included in these totals, but the Spacing gaps
                    // are not.
                    foreach (var lpView in props.Views)
                    {
                        lpTotalMinSizeTop = Math.Max(lpTotalMinSizeTop, lpView.MinSize.Width);
                        lpTotalMinSizeBottom += lpView.MinSize.Height;
                        lpTotalSizeTop = Math.Max(lpTotalSizeTop, lpView.Size.Width);
                        lpTotalSizeBottom += lpView.Size.Height;
                    }

                    props.MinSize = new Size(lpTotalMinSizeTop, lpTotalMinSizeBottom);
                    props.RequestSize = new Size(lpTotalSizeTop, lpTotalSizeBottom);
                }
            }
            else
            {
                if (Children.Count == 3) // Otherwise first run
                {
                    // Split left/right
                    var separator = 1.0;

                    // Width left after the separator and two gaps, e.g. 1001 - 1 - 14 = 986, which
                    // gives 493 on each side.
                    var availWidth = width - separator - (Spacing * 2);

                    var halfX = dblXOff;
                    var halfWidthLeft = Math.Floor(availWidth / 2);

                    var halfXSep = dblXOff + halfWidthLeft;

                    // Infinity minus Floor(infinity) would be NaN, so an unbounded width stays
                    // infinite for the right view.
                    var halfWidthRight = double.IsInfinity(availWidth) ? double.PositiveInfinity : availWidth - halfWidthLeft;
                    var halfXRight = halfXSep + separator + Spacing;

                    // When side by side, widths combine by sum and heights by maximum.
                    var lpTotalMinSizeLeft = 0.0; // Use total
                    var lpTotalMinSizeRight = 0.0; // Use max
                    var lpTotalSizeLeft = 0.0; // Use total
                    var lpTotalSizeRight = 0.0; // Use max

                    {
                        var lpView = GetChildSize(LeftView, halfWidthLeft, height);
                        // The left rectangle takes the full half width, but only the height the
                        // child measured.
                        lpView.Rect = new Rectangle(new Point(halfX, dblYOff), new Size(halfWidthLeft, lpView.Size.Height));
                        props.Views.Add(lpView);
                    }

                    {
                        var lpView = GetSeparatorSize(separator, height);
                        lpView.Rect = new Rectangle(new Point(halfXSep, dblYOff), new Size(separator, lpView.Size.Height));
                        props.Views.Add(lpView);
                    }

                    {
                        var lpView = GetChildSize(RightView, halfWidthRight, height);
                        lpView.Rect = new Rectangle(new Point(halfXRight, dblYOff), new Size(halfWidthRight, lpView.Size.Height));
                        props.Views.Add(lpView);
                    }

                    foreach (var lpView in props.Views)
                    {
                        lpTotalMinSizeLeft += lpView.MinSize.Width;
                        lpTotalMinSizeRight = Math.Max(lpTotalMinSizeRight, lpView.MinSize.Height);
                        lpTotalSizeLeft += lpView.Size.Width;
                        lpTotalSizeRight = Math.Max(lpTotalSizeRight, lpView.Size.Height);
                    }

                    props.MinSize = new Size(lpTotalMinSizeLeft, lpTotalMinSizeRight);
                    props.RequestSize = new Size(lpTotalSizeLeft, lpTotalSizeRight);
                }
            }

            return props;
        }

        /// <summary>
        /// Called when the spacing property has been changed externally
        /// </summary>
        /// <param name="bindable">The instance who's property has changed</param>
        /// <param name="oldValue">The old spacing value</param>
        /// <param name="newValue">The new spacing value</param>
        static void OnSpacingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var grid = bindable as HVLayout;
            if (grid != null)
            {
                // The type check guards the cast; any double change just triggers a new measure.
                if (newValue is double)
                {
                    var dblSpacing = (double)newValue;
                    grid.SetSpacing(dblSpacing);
                }
            }
        }

        /// <summary>
        /// Called when the min width property has been changed externally
        /// </summary>
        /// <param name="bindable">The instance who's property has changed</param>
        /// <param name="oldValue">The old min width value</param>
        /// <param name="newValue">The new min width value</param>
        static void OnMinWidthChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = bindable as HVLayout;
            if (layout != null)
            {
                if (newValue is double)
                {
                    var dblMinWidth = (double)newValue;
                    layout.SetMinWidth(dblMinWidth);
                }
            }
        }

        /// <summary>
        /// Called when the left view property has been changed externally
        /// </summary>
        /// <param name="bindable">The instance who's property has changed</param>
        /// <param name="oldValue">The old value</param>
        /// <param name="newValue">The new value</param>
        static void OnLeftViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = bindable as HVLayout;
            if (layout != null)
            {
                var vView = newValue as View;

                // A null view is ignored, so clearing the property leaves the previous child in
                // place.
                if (vView != null)
                {
                    layout.SetLeftView(vView);
                }
            }
        }

        /// <summary>
        /// Called when the right view property has been changed externally
        /// </summary>
        /// <param name="bindable">The instance who's property has changed</param>
        /// <param name="oldValue">The old value</param>
        /// <param name="newValue">The new value</param>
        static void OnRightViewChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var layout = bindable as HVLayout;
            if (layout != null)
            {
                var vView = newValue as View;

                if (vView != null)
                {
                    layout.SetRightView(vView);
                }
            }
        }

        /// <summary>
        /// Holds one layout pass: the overall requested and minimum sizes, plus each child with its
        /// rectangle, in order.
        /// </summary>
        private class LayoutProps
        {
            public Size RequestSize { get; set; }
            public Size MinSize { get; set; }
            public List<LayoutPropsView> Views { get; set; } = new List<LayoutPropsView>();

            public override string ToString()
            {
                return $"(LayoutProps){{RequestSize={RequestSize.ToString()} MinSize={MinSize.ToString()}}}";
            }
        }

        private class LayoutPropsView
        {
            public View View { get; set; }
            public Rectangle Rect { get; set; }
            public Size Size { get; set; }
            public Size MinSize { get; set; }

            public LayoutPropsView(View vView, Size sSize, Size sMinSize)
            {
                View = vView;
                Size = sSize;
                MinSize = sMinSize;
            }

            public override string ToString()
            {
                return $"(LayoutPropsView){{View={View.ToString()} Rect={Rect.ToString()} Size={Size.ToString()} MinSize={MinSize.ToString()}}}";
            }
        }
    }
}
