/*
 * Shows a list of confirmation items under a caption and reports the user's choice through
 * CloseRequested. OK and Cancel each raise it with matching page and confirmation results, and an
 * item's edit button runs that item's own edit callback.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using IxvaLix;
using IxvaLix.Controls;
using System;
using System.Collections.Generic;

namespace Aurora;

public partial class ConfirmationView : BaseView
{
    /// <summary>
    /// No default value is registered, so Items stays null until bound or set.
    /// </summary>
    public static readonly StyledProperty<IEnumerable<ConfirmationItem>> ItemsProperty =
		AvaloniaProperty.Register<ConfirmationView, IEnumerable<ConfirmationItem>>(nameof(Items));

	public IEnumerable<ConfirmationItem> Items
	{
		get => GetValue(ItemsProperty);
		set => SetValue(ItemsProperty, value);
    }

    public static readonly StyledProperty<string> CaptionProperty =
        AvaloniaProperty.Register<ConfirmationView, string>(
            nameof(Caption),
            defaultValue: "PLEASE CONFIRM");

    public string Caption
    {
        get => GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    /// <summary>
    /// With no subscriber the null-conditional call skips raising, so OK and Cancel then do
    /// nothing.
    /// </summary>
    public event EventHandler<PageCompletedEventArgs>? CloseRequested;

	public ConfirmationView()
	{
		InitializeComponent();
	}

    private void OkButton_Click(object? sender, RoutedEventArgs e)
    {
        CloseRequested?.Invoke(this, new PageCompletedEventArgs(PageResult.OK, ConfirmationResult.OK));
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        CloseRequested?.Invoke(this, new PageCompletedEventArgs(PageResult.Cancel, ConfirmationResult.Cancel));
    }

    private async void EditItemButton_Click(object? sender, RoutedEventArgs e)
    {
        // Other senders and DataContexts are ignored.
        if (sender is Button b && b.DataContext is ConfirmationItem ci)
        {
            // Items without an edit callback are skipped.
            if (ci.EditAsync != null)
                await ci.EditAsync(ci);
        }
    }
}
