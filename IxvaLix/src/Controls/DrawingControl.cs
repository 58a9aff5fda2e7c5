/*
 * Implements a freehand drawing surface. Pressing a pointer starts a new point list in _strokes,
 * moves append points while a stroke is active, and release, capture loss or exit end it. Render
 * fills the background, draws a one-pixel border, then joins each stroke's consecutive points with
 * round-capped lines. Callers can clear the strokes, take a copy of the points, or rasterize the
 * control at 96 DPI.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System.Collections.Generic;

namespace IxvaLix.Controls;

public class DrawingControl : Control
{
    public static readonly StyledProperty<IBrush> StrokeProperty =
        AvaloniaProperty.Register<DrawingControl, IBrush>(nameof(Stroke), Brushes.White);

    public static readonly StyledProperty<double> StrokeThicknessProperty =
        AvaloniaProperty.Register<DrawingControl, double>(nameof(StrokeThickness), 2);

    public static readonly StyledProperty<IBrush> StrokeBackgroundProperty =
        AvaloniaProperty.Register<DrawingControl, IBrush>(nameof(StrokeBackground), Brushes.Black);

    public static readonly StyledProperty<IBrush> StrokeBorderBrushProperty =
        AvaloniaProperty.Register<DrawingControl, IBrush>(nameof(StrokeBorderBrush), Brushes.White);

    /// <summary>
    /// Each inner list is one stroke, in drawing order. The active one is the same list object as
    /// _currentStroke, so points added there show up here.
    /// </summary>
    private readonly List<List<Point>> _strokes = new();

    private List<Point>? _currentStroke;
    private bool _isDrawing;

    public IBrush Stroke
    {
        get => GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }

    public double StrokeThickness
    {
        get => GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }

    public IBrush StrokeBackground
    {
        get => GetValue(StrokeBackgroundProperty);
        set => SetValue(StrokeBackgroundProperty, value);
    }

    public IBrush StrokeBorderBrush
    {
        get => GetValue(StrokeBorderBrushProperty);
        set => SetValue(StrokeBorderBrushProperty, value);
    }

    public bool IsEmpty => _strokes.Count == 0;

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);

        var p = e.GetPosition(this);
        _currentStroke = new List<Point> { p };
        // The stroke is stored at once with a single point, so a plain tap makes IsEmpty false
        // even though Render draws nothing for it.
        _strokes.Add(_currentStroke);
        _isDrawing = true;
        // Capture keeps routing this pointer's events to the control while the stroke is in
        // progress.
        e.Pointer.Capture(this);
        InvalidateVisual();
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);

        // Moves with no active stroke, such as hovering, are ignored.
        if (!_isDrawing || _currentStroke is null)
            return;

        var p = e.GetPosition(this);
        _currentStroke.Add(p);
        InvalidateVisual();
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        EndStroke(e.Pointer);
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        EndStroke(e.Pointer);
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        EndStroke(e.Pointer);
    }

    /// <summary>
    /// Release, capture loss and exit all end the stroke here. The _isDrawing guard makes any later
    /// call for the same stroke return early.
    /// </summary>
    private void EndStroke(IPointer pointer)
    {
        if (!_isDrawing)
            return;

        _isDrawing = false;
        _currentStroke = null;

        // Capture is released only when this control holds it.
        if (pointer.Captured == this)
            pointer.Capture(null);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        var bounds = new Rect(Bounds.Size);

        if (StrokeBackground is not null)
            context.FillRectangle(StrokeBackground, bounds);

        if (StrokeBorderBrush is not null)
        {
            var borderPen = new Pen(StrokeBorderBrush, 1);
            // A 0.5 inset centres the 1-pixel pen inside the bounds: a 100-wide control gets a
            // rectangle from 0.5 to 99.5, so the line covers 0 to 100.
            context.DrawRectangle(borderPen, bounds.Deflate(0.5));
        }

        if (_strokes.Count == 0)
            return;

        var pen = new Pen(Stroke, StrokeThickness)
        {
            LineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };

        foreach (var stroke in _strokes)
        {
            // A single point has no segment to draw.
            if (stroke.Count < 2) continue;

            // Consecutive points are joined pairwise, so n points make n-1 segments.
            for (var i = 1; i < stroke.Count; i++)
                context.DrawLine(pen, stroke[i - 1], stroke[i]);
        }
    }

    public void Clear()
    {
        _strokes.Clear();
        _currentStroke = null;
        _isDrawing = false;
        InvalidateVisual();
    }

    public IReadOnlyList<IReadOnlyList<Point>> GetStrokePoints()
    {
        // Each inner list is copied, so changes the caller makes do not reach the live strokes.
        var snapshot = new List<IReadOnlyList<Point>>(_strokes.Count);
        foreach (var stroke in _strokes)
            snapshot.Add(new List<Point>(stroke));
        return snapshot;
    }

    public IImage RenderToImage()
    {
        // Sizes are rounded up, so a width of 100.3 gives 101. Zero becomes 1 so the bitmap always
        // has a nonzero size.
        var width = System.Math.Max(1, (int)System.Math.Ceiling(Bounds.Width));
        var height = System.Math.Max(1, (int)System.Math.Ceiling(Bounds.Height));

        var size = new PixelSize(width, height);
        var dpi = new Vector(96, 96);

        var rtb = new RenderTargetBitmap(size, dpi);
        // This renders the whole control, background and border included.
        rtb.Render(this);
        return rtb;
    }
}
