/*
 * Shows a caller-supplied body with a set of buttons and reports which one was pressed; ShowPopup
 * replaces the body and Items, and Clear empties both.
 */
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using IxvaLix.Controls;

namespace Aurora;

public partial class PopupView : BaseView
{
    public string? Caption
    {
        get => HeaderBar.Caption;
        set => HeaderBar.Caption = value;
    }

    public event EventHandler<ButtonBarButton>? ButtonClicked;

    public ObservableCollection<ButtonBarButton> Items { get; } = [];

    public PopupView()
    {
        InitializeComponent();
        // Makes this view, including Items, the button bar's data context.
        ButtonBar.DataContext = this;
    }

    public void ShowPopup(Control body, IEnumerable<ButtonBarButton> buttons)
    {
        BodyHost.Content = body;

        Items.Clear();
        foreach (var b in buttons)
        {
            Items.Add(b);
        }
    }

    private void Button_OnClick(object? sender, RoutedEventArgs e)
    {
        // Clicks resolve to their ButtonBarButton through the button's data context; other senders
        // are ignored.
        if (sender is Button b && b.DataContext is ButtonBarButton bb)
        {
            ButtonClicked?.Invoke(this, bb);
        }
    }

    public void Clear()
    {
        BodyHost.Content = null;
        Items.Clear();
    }
}
