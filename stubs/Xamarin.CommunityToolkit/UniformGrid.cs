// Stand-in for Xamarin Community Toolkit's UniformGrid: a grid of equal cells.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    /// <summary>
    /// Places its visible children in reading order in equal cells, as many columns as the square
    /// root of their count (rounded up) and as many rows as that needs.
    /// </summary>
    public class UniformGrid : Grid
    {
        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            List<View> children = VisibleChildren();
            if (children.Count == 0)
            {
                return new SizeRequest(Size.Zero);
            }

            GetCells(children.Count, out int columns, out int rows);
            double cellWidth = (widthConstraint - ColumnSpacing * (columns - 1)) / columns;
            double cellHeight = (heightConstraint - RowSpacing * (rows - 1)) / rows;
            double width = 0;
            double height = 0;
            foreach (View child in children)
            {
                Size size = child.Measure(cellWidth, cellHeight, MeasureFlags.IncludeMargins).Request;
                width = Math.Max(width, size.Width);
                height = Math.Max(height, size.Height);
            }

            return new SizeRequest(new Size(width * columns + ColumnSpacing * (columns - 1), height * rows + RowSpacing * (rows - 1)));
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            List<View> children = VisibleChildren();
            if (children.Count == 0)
            {
                return;
            }

            GetCells(children.Count, out int columns, out int rows);
            double cellWidth = (width - ColumnSpacing * (columns - 1)) / columns;
            double cellHeight = (height - RowSpacing * (rows - 1)) / rows;
            for (int i = 0; i < children.Count; i++)
            {
                int column = i % columns;
                int row = i / columns;
                var cell = new Rectangle(x + column * (cellWidth + ColumnSpacing), y + row * (cellHeight + RowSpacing), cellWidth, cellHeight);
                LayoutChildIntoBoundingRegion(children[i], cell);
            }
        }

        private List<View> VisibleChildren()
        {
            return Children.Where(c => c.IsVisible).ToList();
        }

        private static void GetCells(int count, out int columns, out int rows)
        {
            columns = (int)Math.Ceiling(Math.Sqrt(count));
            rows = (count + columns - 1) / columns;
        }
    }
}
