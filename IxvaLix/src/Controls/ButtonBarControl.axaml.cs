/*
 * Code-behind for a user control that loads its markup when constructed, plus a plain item type
 * holding a caption, an optional image and a tag.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace IxvaLix.Controls;


public partial class ButtonBarControl : UserControl
{
    public ButtonBarControl()
    {
        InitializeComponent();
    }
}

public class ButtonBarButton {
    public string Caption { get; set; } = string.Empty;
    public IImage? Image { get; set; }
    public object? Tag { get; set; }
}
