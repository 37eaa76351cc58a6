/*
 * Measures and arranges visible children in a grid of equal cells. OnMeasure and LayoutChildren
 * both take the cell size and the column and row counts from GetLayoutData, which caches them per
 * constraint size. The cache is emptied when a spacing changes, when the layout is invalidated or
 * when a child's measure changes, so the next call measures again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ObreRel.ViewCells
{
    /// <summary>
    /// Lays its visible children out in equal cells, left to right, wrapping to a new row when the
    /// width is used up. Every cell takes the size of the largest child.
    /// </summary>
    public class WrapLayout : Layout<Xamarin.Forms.View>
    {
        /// <summary>
        /// Keyed by the width and height constraints together; a hit skips measuring every child
        /// again.
        /// </summary>
        Dictionary<Size, LayoutData> layoutDataCache = new Dictionary<Size, LayoutData>();

        /// <summary>
        /// Default 5; a change invalidates the layout, which also empties the cache.
        /// </summary>
        public static readonly BindableProperty ColumnSpacingProperty =
            BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(WrapLayout), 5.0,
                propertyChanged: (bindable, oldvalue, newvalue) => ((WrapLayout)bindable).InvalidateLayout());

        public static readonly BindableProperty RowSpacingProperty =
            BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(WrapLayout), 5.0,
                propertyChanged: (bindable, oldvalue, newvalue) => ((WrapLayout)bindable).InvalidateLayout());

        public double ColumnSpacing
        {
            get { return (double)GetValue(ColumnSpacingProperty); }
            set { SetValue(ColumnSpacingProperty, value); }
        }

        public double RowSpacing
        {
            get { return (double)GetValue(RowSpacingProperty); }
            set { SetValue(RowSpacingProperty, value); }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            LayoutData layoutData = GetLayoutData(widthConstraint, heightConstraint);
            if (layoutData.VisibleChildCount == 0)
            {
                // No visible children gives an empty request of zero size.
                return new SizeRequest();
            }
            // Spacing goes only between cells; for example, 3 columns of width 100 with spacing 5
            // give 3*100 + 5*2 = 310.
            Size totalSize = new Size(layoutData.CellSize.Width * layoutData.Columns + ColumnSpacing * (layoutData.Columns - 1),
                                      layoutData.CellSize.Height * layoutData.Rows + RowSpacing * (layoutData.Rows - 1));
            return new SizeRequest(totalSize);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            LayoutData layoutData = GetLayoutData(width, height);
            if (layoutData.VisibleChildCount == 0)
            {
                return;
            }
            double xChild = x;
            double yChild = y;
            int row = 0;
            int column = 0;
            // Fills a row left to right; after the last column, x returns to the start and y moves
            // down by one cell height plus RowSpacing.
            foreach (Xamarin.Forms.View child in Children.Where(c => c.IsVisible))
            {
                // Each child gets the full cell size, even if its own request is smaller.
                LayoutChildIntoBoundingRegion(child, new Rectangle(new Point(xChild, yChild), layoutData.CellSize));
                if (++column == layoutData.Columns)
                {
                    column = 0;
                    row++;
                    xChild = x;
                    yChild += RowSpacing + layoutData.CellSize.Height;
                }
                else
                {
                    xChild += ColumnSpacing + layoutData.CellSize.Width;
                }
            }
        }

        LayoutData GetLayoutData(double width, double height)
        {
            Size size = new Size(width, height);
            if (layoutDataCache.ContainsKey(size))
            {
                return layoutDataCache[size];
            }

            int visibleChildCount = 0;
            Size maxChildSize = new Size();
            foreach (Xamarin.Forms.View child in Children.Where(c => c.IsVisible))
            {
                visibleChildCount++;
                // Measured with infinite constraints, so the child's natural size counts, not the
                // available width.
                SizeRequest childSizeRequest = child.Measure(double.PositiveInfinity, double.PositiveInfinity);
                maxChildSize.Width = Math.Max(maxChildSize.Width, childSizeRequest.Request.Width);
                maxChildSize.Height = Math.Max(maxChildSize.Height, childSizeRequest.Request.Height);
            }

            LayoutData layoutData = new LayoutData();
            if (visibleChildCount != 0)
            {
                // With unbounded width or zero-width children, every visible child goes in one
                // row.
                int columns = visibleChildCount;
                if (!double.IsPositiveInfinity(width) && maxChildSize.Width > 0)
                {
                    // For example, width 320, spacing 5 and child width 100 give (320+5)/(100+5) =
                    // 3.09, so 3 columns; the result is clamped between 1 and the child count, so
                    // a too-narrow width still gives one column.
                    columns = Math.Max(1, Math.Min(visibleChildCount, (int)((width + ColumnSpacing) / (maxChildSize.Width + ColumnSpacing))));
                }
                // Rounds up: 7 children in 3 columns give (7+2)/3 = 3 rows.
                int rows = (visibleChildCount + columns - 1) / columns;
                layoutData = new LayoutData(visibleChildCount, maxChildSize, rows, columns);
            }
            // The empty result for zero visible children is cached too.
            layoutDataCache.Add(size, layoutData);
            return layoutData;
        }

        protected override void InvalidateLayout()
        {
            base.InvalidateLayout();
            // Cached counts and sizes go stale when children or spacing change, so they are
            // dropped here.
            layoutDataCache.Clear();
        }

        protected override void OnChildMeasureInvalidated()
        {
            base.OnChildMeasureInvalidated();
            layoutDataCache.Clear();
        }
    }
}
