/*
 * Lays out children as a fixed grid of Rows by Columns equal cells, with Spacing before, between
 * and after them on both axes. Measure and arrange compute the cell size the same way: the
 * available length minus all spacings, divided by the count. Children beyond Rows times Columns
 * are measured but left unarranged, because the arrange loop stops at the last row.
 */
using System;
using Avalonia;
using Avalonia.Controls;

namespace IxvaLix.Controls;

public class GalleryPanel : Panel
{
    public static readonly StyledProperty<int> RowsProperty =
        AvaloniaProperty.Register<GalleryPanel, int>(nameof(Rows), 1);

    public static readonly StyledProperty<int> ColumnsProperty =
        AvaloniaProperty.Register<GalleryPanel, int>(nameof(Columns), 1);

    public static readonly StyledProperty<double> SpacingProperty =
        AvaloniaProperty.Register<GalleryPanel, double>(nameof(Spacing), 8.0);

    public int Rows
    {
        get => GetValue(RowsProperty);
        set => SetValue(RowsProperty, value);
    }

    public int Columns
    {
        get => GetValue(ColumnsProperty);
        set => SetValue(ColumnsProperty, value);
    }

    public double Spacing
    {
        get => GetValue(SpacingProperty);
        set => SetValue(SpacingProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // Counts below one are treated as one, so the divisions below never divide by zero.
        int rows = Math.Max(1, Rows);
        int cols = Math.Max(1, Columns);

        double spacing = Spacing;

        // For example, width 300, spacing 8 and 3 columns give (300 - 8 * 4) / 3 = 89.33 per cell.
        double cellWidth = cols > 0
            ? (availableSize.Width - spacing * (cols + 1)) / cols
            : 0;

        double cellHeight = rows > 0
            ? (availableSize.Height - spacing * (rows + 1)) / rows
            : 0;

        // An unbounded side stays unbounded for the children, so they tell the size they need.
        if (double.IsNaN(cellWidth)) cellWidth = 0;
        if (double.IsNaN(cellHeight)) cellHeight = 0;

        // Spacing that outgrows the space gives a negative cell size, which is clamped to zero.
        var cellSize = new Size(Math.Max(0, cellWidth), Math.Max(0, cellHeight));
        double width = 0, height = 0;

        // Width and height track the largest desired size among all children; they are used only
        // for an unbounded side.
        foreach (var child in Children)
        {
            child.Measure(cellSize);
            width = Math.Max(width, child.DesiredSize.Width);
            height = Math.Max(height, child.DesiredSize.Height);
        }

        // An unbounded side (in a stack panel or scroll viewer) takes the largest child for each cell.
        return new Size(
            double.IsInfinity(availableSize.Width) ? width * cols + spacing * (cols + 1) : availableSize.Width,
            double.IsInfinity(availableSize.Height) ? height * rows + spacing * (rows + 1) : availableSize.Height);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        int rows = Math.Max(1, Rows);
        int cols = Math.Max(1, Columns);

        double spacing = Spacing;

        double cellWidth = cols > 0
            ? (finalSize.Width - spacing * (cols + 1)) / cols
            : 0;

        double cellHeight = rows > 0
            ? (finalSize.Height - spacing * (rows + 1)) / rows
            : 0;

        // Clamping keeps the rects valid when the spacing exceeds the final size.
        cellWidth = Math.Max(0, cellWidth);
        cellHeight = Math.Max(0, cellHeight);

        int index = 0;

        foreach (var child in Children)
        {
            // Children fill the grid row by row: with 3 columns, index 4 lands in row 1, column 1.
            int row = index / cols;
            int col = index % cols;

            if (row >= rows)
                break;

            // With cell width 89.33 and spacing 8, column 2 starts at 8 + 2 * 97.33 = 202.67.
            double x = spacing + col * (cellWidth + spacing);
            double y = spacing + row * (cellHeight + spacing);

            var rect = new Rect(x, y, cellWidth, cellHeight);
            child.Arrange(rect);

            index++;
        }

        // The panel takes the whole final size, however many children it holds.
        return finalSize;
    }
}
