/*
 * Header bar with a caption, an optional icon and a close button, held as styled properties on a
 * control that is its own data context. The constructor loads the markup, then looks up the named
 * icon and close button. A pointer release on the icon is forwarded as IconClicked and a click on
 * the close button as CloseClicked, both passing the control as sender.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia;
using Avalonia.Media;
using Avalonia.Input;

namespace IxvaLix.Controls;

public partial class HeaderBarControl : UserControl
{
    public static readonly StyledProperty<string?> CaptionProperty =
        AvaloniaProperty.Register<HeaderBarControl, string?>(nameof(Caption));

    public static readonly StyledProperty<bool> ShowIconProperty =
        AvaloniaProperty.Register<HeaderBarControl, bool>(nameof(ShowIcon), true);
    public static readonly StyledProperty<bool> ShowCloseButtonProperty =
        AvaloniaProperty.Register<HeaderBarControl, bool>(nameof(ShowCloseButton), true);
    public static readonly StyledProperty<IImage?> IconProperty =
        AvaloniaProperty.Register<HeaderBarControl, IImage?>(nameof(Icon));
    public string? Caption
    {
        get => GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }
    public IImage? Icon
    {
        get => GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }
    public bool ShowIcon
    {
        get => GetValue(ShowIconProperty);
        set => SetValue(ShowIconProperty, value);
    }
    public bool ShowCloseButton
    {
        get => GetValue(ShowCloseButtonProperty);
        set => SetValue(ShowCloseButtonProperty, value);
    }

    public delegate void ButtonClickedEventHandler(object sender);
    public event ButtonClickedEventHandler? IconClicked;
    public event ButtonClickedEventHandler? CloseClicked;

    public HeaderBarControl()
    {
        InitializeComponent();

        // Making the control its own data context lets bindings in its markup resolve against
        // these properties.
        DataContext = this;
        // This default is a local value, so a caption set later on the control replaces it.
        Caption = "Aurora 2.0";

        // A part may be absent from the markup; the null checks then skip wiring its handler.
        var icon = this.FindControl<Image>("PART_Icon");
        if (icon is not null)
            icon.PointerReleased += Icon_PointerReleased;

        var close = this.FindControl<Button>("PART_CloseButton");
        if (close is not null)
            close.Click += Close_Click;
    }

    /// <summary>
    /// Any pointer release over the icon raises IconClicked, whichever pointer button was used.
    /// </summary>
    private void Icon_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        IconClicked?.Invoke(this);
    }

    private void Close_Click(object? sender, RoutedEventArgs e)
    {
        CloseClicked?.Invoke(this);
    }
}
