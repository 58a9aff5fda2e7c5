/*
 * Carries the clicked gallery item to handlers of a click event.
 */
using System;

namespace IxvaLix.Controls;

public sealed class GalleryItemClickEventArgs : EventArgs
{
    public GalleryItemClickEventArgs(GalleryItem item)
    {
        Item = item;
    }

    public GalleryItem Item { get; }
}
