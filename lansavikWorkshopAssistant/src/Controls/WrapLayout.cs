using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

namespace lansavik.WorkshopAssistant.Controls
{
    /// <summary>
    /// A layout which wraps its children onto lines.
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        private readonly Dictionary<View, SizeRequest> layoutCache;
        private double m_dblSpacing;

        /// <summary>
        /// The spacing between containted elements.
        /// </summary>
        public double Spacing
        {
            get
            {
                return m_dblSpacing;
            }
            set
            {
                m_dblSpacing = value;
                // Any cached measurement may depend on the old spacing, so changing it forces
                // every child to be re-measured on the next layout pass.
                layoutCache.Clear();
            }
        }

        /// <summary>
        /// Constructor for the WrapLayout class.
        /// </summary>
        public WrapLayout()
        {
            // Layout
            layoutCache = new Dictionary<View, SizeRequest>();
            // Default gap of 6 units, used both between items on a line and between lines.
            m_dblSpacing = 6;
            this.VerticalOptions = this.HorizontalOptions = LayoutOptions.FillAndExpand;
        }

        /// <summary>
        /// Clear out cache when child is invalidated.
        /// </summary>
        protected override void OnChildMeasureInvalidated()
        {
            base.OnChildMeasureInvalidated();
            // A child's desired size may have changed, so drop all cached sizes;
            // RefreshLayoutCache then re-measures every child on the next pass.
            layoutCache.Clear();
        }

        /// <summary>
        /// On changes a child measure, cache changes or re-measure entire layout.
        /// </summary>
        /// <param name="widthConstraint">The width the layout is to be constrained.</param>
        /// <param name="heightConstraint">The height the layout is to be constrained.</param>
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            double dblHeight;
            // The measured height is the bottom of the last line, without trailing spacing; the
            // width is always reported as the full constraint.
            NaiveLayout(widthConstraint, out dblHeight);
            return new SizeRequest(new Size(widthConstraint, dblHeight));
        }

        /// <summary>
        /// When actually laying out the child views, calculate cached sizes or re-calculate.
        /// </summary>
        /// <param name="x">X coordinate of the layout.</param>
        /// <param name="y">Y coordinate of the layout.</param>
        /// <param name="width">The width of the layout.</param>
        /// <param name="height">The height if the layout.</param>
        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            double dblHeight;

            // Create the cache of each line
            List<List<Tuple<View, Rectangle>>> lstLayoutLines = NaiveLayout(width, out dblHeight);

            // Lines come back in top-to-bottom order, each with its children in left-to-right
            // order.
            foreach (List<Tuple<View, Rectangle>> lstLines in lstLayoutLines)
            {
                int intXOffset;

                // Center the line, using remaining space to move right
                intXOffset = (int)((width - lstLines.Last().Item2.Right) / 2);

                // Layout the children
                foreach (Tuple<View, Rectangle> rectChild in lstLines)
                {
                    Rectangle rctLayout;

                    // Offset rectangle
                    rctLayout = new Rectangle(rectChild.Item2.X + x + intXOffset, rectChild.Item2.Y + y, rectChild.Item2.Width, rectChild.Item2.Height);

                    // Layout the child into the designated rectangle
                    LayoutChildIntoBoundingRegion(rectChild.Item1, rctLayout);
                }
            }
        }

        /// <summary>
        /// Refresh the layout cache for the layout.
        /// </summary>
        private void RefreshLayoutCache()
        {
            // Removals are collected first because removing from a dictionary while enumerating it
            // would throw.
            List<View> lstDeletedChildren = new();
            // Compare childen to cache, determine additions and deletions
            foreach (KeyValuePair<View, SizeRequest> kvpCache in layoutCache)
            {
                // This is a linear search through the children for each cached view, so a refresh
                // costs O(n²) in the number of children.
                if (!Children.Contains(kvpCache.Key))
                {
                    lstDeletedChildren.Add(kvpCache.Key);
                }
            }

            foreach (View vieChild in lstDeletedChildren)
            {
                layoutCache.Remove(vieChild);
            }

            foreach (View vieChild in Children)
            {
                if (!layoutCache.ContainsKey(vieChild))
                {
                    // Each child is measured with no constraints, so a view is placed at its
                    // natural single-line width and is never asked to fit a narrower space.
                    layoutCache.Add(vieChild, vieChild.Measure(double.PositiveInfinity, double.PositiveInfinity));
                }
            }


        }

        /// <summary>
        /// Layout the layout cache.
        /// </summary>
        /// <param name="width">Width of the layout.</param>
        /// <param name="lastY">Last Y co-ordinate for layout.</param>
        /// <returns>List of Views and their layout positions</returns>
        private List<List<Tuple<View, Rectangle>>> NaiveLayout(double width, out double lastY)
        {
            double dblLineWidthTaken;
            double dblCurrY = 0;
            lastY = 0;
            // List of each line in the layout
            List<List<Tuple<View, Rectangle>>> lstReturn = new();

            // Current line being built
            List<KeyValuePair<View, SizeRequest>> lstCurrLine = new();

            // Refresh the cache to ensure all children are in the layout cache and none that
            // are removed are there.
            RefreshLayoutCache();

            dblLineWidthTaken = 0;

            // Iterate throigh each layout and organize into lines
            foreach (KeyValuePair<View, SizeRequest> kvpLayoutCache in Children.Select(vieChild => new KeyValuePair<View, SizeRequest>(vieChild, layoutCache[vieChild])))
            {

                // Hidden children take no space and receive no rectangle.
                if (kvpLayoutCache.Key.IsVisible)
                {
                    if (lstCurrLine.Count == 0)
                    {
                        // The first item always starts a line, even when it is wider than the
                        // available width. Such a line overflows instead of looping forever.
                        lstCurrLine.Add(kvpLayoutCache);
                        dblLineWidthTaken += kvpLayoutCache.Value.Request.Width;
                    }
                    else if (dblLineWidthTaken + Spacing + kvpLayoutCache.Value.Request.Width > width)
                    {
                        lstReturn.Add(LayoutLine(lstCurrLine, width, ref dblCurrY, ref lastY));
                        lstCurrLine.Clear();
                        lstCurrLine.Add(kvpLayoutCache);
                        // The new line starts with this item alone, so no spacing is counted yet.
                        dblLineWidthTaken = kvpLayoutCache.Value.Request.Width;
                    }
                    else
                    {
                        lstCurrLine.Add(kvpLayoutCache);
                        dblLineWidthTaken += Spacing + kvpLayoutCache.Value.Request.Width;
                    }

                }

            }

            // Finish anything that is left over
            if (lstCurrLine.Count > 0)
            {
                lstReturn.Add(LayoutLine(lstCurrLine, width, ref dblCurrY, ref lastY));
                lstCurrLine.Clear();
            }

            return lstReturn;
        }

        /// <summary>
        /// Layout the line.
        /// </summary>
        /// <returns>The line.</returns>
        /// <param name="width">Width.</param>
        private List<Tuple<View, Rectangle>> LayoutLine(List<KeyValuePair<View, SizeRequest>> lstLine, double width, ref double dblCurrY, ref double lastY)
        {
            // Items are spread to fill the width. Each one grows by an equal share of the leftover
            // space, and its height is its own requested height, not the height of the line.
            List<Tuple<View, Rectangle>> retVal = new();

            // Determin hw much space the line will take
            double dblTotalWidth = 0;
            double dblSpaceAvailable;
            double dblCurrX = 0;
            double dblHeight = 0;
            foreach (KeyValuePair<View, SizeRequest> kvpLayout in lstLine)
            {
                dblTotalWidth += kvpLayout.Value.Request.Width;
            }
            // Account for padding
            dblTotalWidth += ((lstLine.Count - 1) * Spacing);
            // Calculate how much each thing we display can grow
            dblSpaceAvailable = (width - dblTotalWidth) / (lstLine.Count);

            // Now organize the line
            foreach (KeyValuePair<View, SizeRequest> kvpLayout in lstLine)
            {
                retVal.Add(new Tuple<View, Rectangle>(kvpLayout.Key, new Rectangle(dblCurrX, dblCurrY, kvpLayout.Value.Request.Width + dblSpaceAvailable, kvpLayout.Value.Request.Height)));
                dblCurrX += kvpLayout.Value.Request.Width + dblSpaceAvailable + Spacing;
                dblHeight = Math.Max(dblHeight, kvpLayout.Value.Request.Height);
            }

            // Return value
            lastY = dblCurrY + dblHeight;
            dblCurrY += (dblHeight + Spacing);
            return retVal;
        }
    }
}
