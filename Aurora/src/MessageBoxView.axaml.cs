/*
 * Shows a caption, a message and a set of buttons, then reports which button was clicked.
 * ShowMessage fills the header, the text and Items. Each button's click raises ButtonClicked with
 * the item bound to that button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Avalonia.Controls;
using Avalonia.Interactivity;
using IxvaLix.Controls;

namespace Aurora;

public partial class MessageBoxView : BaseView
{
    public string Caption
    {
        get => HeaderBar.Caption;
        set => HeaderBar.Caption = value;
    }

    public string Message
    {
        get => MessageText.Text;
        set => MessageText.Text = value ?? string.Empty;
    }

    public ObservableCollection<ButtonBarButton> Items { get; } = new();
    public event EventHandler<ButtonBarButton> ButtonClicked;

    public MessageBoxView()
    {
        InitializeComponent();
        // The button bar gets this view as its data context, so its bindings can reach Items.
        ButtonBar.DataContext = this;
    }

    public void ShowMessage(string caption, string message, IEnumerable<ButtonBarButton> buttons)
    {
        Caption = caption ?? string.Empty;
        Message = message ?? string.Empty;

        Items.Clear();
        // A null buttons sequence throws here, after Items has already been emptied.
        foreach (var b in buttons)
            Items.Add(b);
    }

    private void Button_OnClick(object sender, RoutedEventArgs e)
    {
        // Clicks are ignored unless the sender is a Button bound to a ButtonBarButton.
        if (sender is Button btn && btn.DataContext is ButtonBarButton item)
            ButtonClicked?.Invoke(this, item);
    }

    public void Clear()
    {
        // The caption is left unchanged.
        MessageText.Text = String.Empty;
        Items.Clear();
    }
}
