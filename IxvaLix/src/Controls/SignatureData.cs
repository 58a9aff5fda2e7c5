/*
 * Holds a captured signature: the strokes as drawn and the surface rendered to an image.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;

namespace IxvaLix.Controls;

public sealed class SignatureData
{
    public SignatureData(IReadOnlyList<IReadOnlyList<Point>> strokes, IImage image)
    {
        Strokes = strokes;
        Image = image;
    }

    public IReadOnlyList<IReadOnlyList<Point>> Strokes { get; }
    public IImage Image { get; }
}
