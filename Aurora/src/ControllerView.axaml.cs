/*
 * Lets the user choose one process controller from the host's plugin manager and, when a popup's
 * OK button is clicked, makes that choice the manager's active controller. Setting Host copies the
 * manager's controller list and current selection into two bindable styled properties. The click
 * handler then compares the local selection with the manager's and swaps only when they differ,
 * cancelling the old controller first.
 */
using Avalonia.Controls;
using Avalonia;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using IxvaLix.Controls;
using AuroraPlugin;
using System;
using System.Collections.Generic;

namespace Aurora;

public partial class ControllerView : UserControl, IHostableView
{
    public static readonly StyledProperty<IList<IProcessController>> ControllersProperty =
    AvaloniaProperty.Register<ControllerView, IList<IProcessController>>(
        nameof(Controllers));
    public static readonly StyledProperty<IProcessController> SelectedControllerProperty =
        AvaloniaProperty.Register<ControllerView, IProcessController>(
        nameof(SelectedController));
    private IHostInterface _host;

    public IHostInterface Host
    {
        get => _host;
        set
        {
            _host = value;
            // Assigning null stores null but leaves Controllers and SelectedController at their
            // previous values.
            if (value != null)
            {
                Controllers = value.PluginManager.Controllers;
                SelectedController = value.PluginManager.SelectedController;
            }
        }
    }

    public IList<IProcessController> Controllers
    {
        get => GetValue(ControllersProperty);
        set => SetValue(ControllersProperty, value);
    }
    public IProcessController SelectedController
    {
        get => GetValue(SelectedControllerProperty);
        set => SetValue(SelectedControllerProperty, value);
    }
    public ControllerView()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Handles the Click event of popup buttons.
    /// </summary>
    /// <param name="e">
    /// An instance of <see cref="PopupButtonClickedEventArgs"/>
    /// containing the event data.
    /// </param>
    public async void OnPopupButtonClicked(PopupButtonClickedEventArgs e)
    {
        // The caption is matched ignoring case, so "ok" also counts; clicks on any other button
        // change nothing.
        if (e.Button.Caption.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            if (SelectedController != null)
            {
                if (SelectedController == null
                    || SelectedController == Host.PluginManager.SelectedController)
                {
                    // Re-selecting the active controller returns early, so the active controller
                    // is not cancelled.
                    return;
                }
                if (Host.PluginManager.SelectedController != null)
                {
                    // Cancellation is awaited before the new controller is assigned; if it throws,
                    // the manager keeps its old selection.
                    await Host.PluginManager.SelectedController.CancelAsync();
                }
                Host.PluginManager.SelectedController = SelectedController;
            }
        }
    }
}
