/*
 * Lays out children on a uniform grid of Rows by Columns cells, with a Spacing gap at every edge
 * and between cells. Each child picks its cell through the attached Row, Column, ColumnSpan and
 * RowSpan properties. Measure and arrange apply the same clamping and cell arithmetic, so a child
 * is measured at the size it is later given. Nothing stops two children from sharing a cell; they
 * are simply placed over each other.
 */
using System;
using Avalonia;
using Avalonia.Controls;

namespace IxvaLix.Controls
{
    public class KeyboardPanel : Panel
    {
        /// <summary>
        /// Rows and Columns default to 1, and layout treats any value below 1 as 1.
        /// </summary>
        public static readonly StyledProperty<int> RowsProperty = AvaloniaProperty.Register<KeyboardPanel, int>(nameof(Rows), 1);

        public static readonly StyledProperty<int> ColumnsProperty = AvaloniaProperty.Register<KeyboardPanel, int>(nameof(Columns), 1);

        public static readonly StyledProperty<double> SpacingProperty = AvaloniaProperty.Register<KeyboardPanel, double>(nameof(Spacing), 4.0);

        /// <summary>
        /// Row and Column default to 0 and both spans default to 1, so an unmarked child takes the
        /// top-left single cell.
        /// </summary>
        public static readonly AttachedProperty<int> RowProperty = AvaloniaProperty.RegisterAttached<KeyboardPanel, Control, int>("Row");

        public static readonly AttachedProperty<int> ColumnProperty = AvaloniaProperty.RegisterAttached<KeyboardPanel, Control, int>("Column");

        public static readonly AttachedProperty<int> ColumnSpanProperty = AvaloniaProperty.RegisterAttached<KeyboardPanel, Control, int>("ColumnSpan", 1);

        public static readonly AttachedProperty<int> RowSpanProperty = AvaloniaProperty.RegisterAttached<KeyboardPanel, Control, int>("RowSpan", 1);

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

        public static void SetRow(AvaloniaObject element, int value) => element.SetValue(RowProperty, value);
        public static int GetRow(AvaloniaObject element) => element.GetValue(RowProperty);

        public static void SetColumn(AvaloniaObject element, int value) => element.SetValue(ColumnProperty, value);
        public static int GetColumn(AvaloniaObject element) => element.GetValue(ColumnProperty);

        public static void SetColumnSpan(AvaloniaObject element, int value) => element.SetValue(ColumnSpanProperty, value);
        public static int GetColumnSpan(AvaloniaObject element) => element.GetValue(ColumnSpanProperty);

        public static int GetRowSpan(AvaloniaObject element) => element.GetValue(RowSpanProperty);
        public static void SetRowSpan(AvaloniaObject element, int value) => element.SetValue(RowSpanProperty, value);

        protected override Size MeasureOverride(Size availableSize)
        {
            int rows = Math.Max(1, Rows);
            int columns = Math.Max(1, Columns);
            double spacing = Spacing;
            // The grid has columns + 1 gaps. For example, a width of 500 with 12 columns and
            // spacing 4 gives (500 - 52) / 12 ≈ 37.33 per cell. An infinite width stays infinite
            // here.
            double cellWidth = columns > 0 ? (availableSize.Width - spacing * (columns + 1)) / columns : 0;
            double cellHeight = rows > 0 ? (availableSize.Height - spacing * (rows + 1)) / rows : 0;
            
            // An unbounded side stays unbounded for the children, so they tell the size they need.
            if (double.IsNaN(cellWidth)) cellWidth = 0;
            if (double.IsNaN(cellHeight)) cellHeight = 0;
            // A finite side returns the full available size, so the panel fills its slot; width
            // and height only feed an unbounded side.
            double width = 0, height = 0;

            foreach (Control child in Children)
            {
                // A negative position becomes 0 and one past the edge becomes the last cell. The
                // span is then cut to fit, so column 11 with span 2 in 12 columns gets span 1.
                int r = Math.Max(0, GetRow(child));
                int c = Math.Max(0, GetColumn(child));
                int colSpan = Math.Max(1, GetColumnSpan(child));
                int rowSpan = Math.Max(1, GetRowSpan(child));

                if (c >= columns) c = columns - 1;
                if (r >= rows) r = rows - 1;

                colSpan = Math.Min(colSpan, columns - c);
                rowSpan = Math.Min(rowSpan, rows - r);

                // Use explicit spacing in cell width calculations for spans
                double w = cellWidth * colSpan + spacing * Math.Max(0, colSpan - 1);
                double h = cellHeight * rowSpan + spacing * Math.Max(0, rowSpan - 1);
                
                if (w < 0) w = 0;
                if (h < 0) h = 0;

                child.Measure(new Size(w, h));
                // Reverses the span formula so a spanning child reports its need per single cell.
                // For example, a desired width of 78.67 over 2 columns with spacing 4 gives (78.67
                // - 4) / 2 ≈ 37.33.
                width = Math.Max(width, (child.DesiredSize.Width - spacing * (colSpan - 1)) / colSpan);
                height = Math.Max(height, (child.DesiredSize.Height - spacing * (rowSpan - 1)) / rowSpan);
            }

            // An unbounded side (in a stack panel or scroll viewer) takes the largest child for each cell.
            return new Size(
                double.IsInfinity(availableSize.Width) ? width * columns + spacing * (columns + 1) : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? height * rows + spacing * (rows + 1) : availableSize.Height);
        }

        /// <summary>
        /// Sizes cells from the final size the same way as measuring, but turns an infinite cell
        /// size into 0 because arranging needs finite rectangles.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            int rows = Math.Max(1, Rows);
            int columns = Math.Max(1, Columns);
            double spacing = Spacing;
            double cellWidth = columns > 0 ? (finalSize.Width - spacing * (columns + 1)) / columns : 0;
            double cellHeight = rows > 0 ? (finalSize.Height - spacing * (rows + 1)) / rows : 0;
            
            if (double.IsNaN(cellWidth) || double.IsInfinity(cellWidth)) cellWidth = 0;
            if (double.IsNaN(cellHeight) || double.IsInfinity(cellHeight)) cellHeight = 0;

            foreach (Control child in Children)
            {
                int r = Math.Max(0, GetRow(child));
                int c = Math.Max(0, GetColumn(child));
                int colSpan = Math.Max(1, GetColumnSpan(child));
                int rowSpan = Math.Max(1, GetRowSpan(child));

                if (c >= columns) c = columns - 1;
                if (r >= rows) r = rows - 1;

                colSpan = Math.Min(colSpan, columns - c);
                rowSpan = Math.Min(rowSpan, rows - r);

                // For example, column 10 with cells of 37.33 and spacing 4 starts at 4 + 10 ×
                // 41.33 ≈ 417.33. With span 2 it is 78.67 wide and ends at 496, leaving the 4-unit
                // edge gap up to 500.
                double x = spacing + c * (cellWidth + spacing);
                double y = spacing + r * (cellHeight + spacing);
                double w = cellWidth * colSpan + spacing * Math.Max(0, colSpan - 1);
                double h = cellHeight * rowSpan + spacing * Math.Max(0, rowSpan - 1);

                child.Arrange(new Rect(x, y, w, h));
            }

            return finalSize;
        }
    }
}
