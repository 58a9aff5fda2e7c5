/*
 * Starts the Avalonia application: Initialize loads the App markup, then once the framework is
 * ready and the lifetime is a classic desktop one, the Avalonia data-annotation validator is
 * removed before the main window is created with a fresh MainWindowViewModel as its data context.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using System.Linq;
using Avalonia.Markup.Xaml;
using Aurora.ViewModels;
using Aurora.Views;

namespace Aurora;

public partial class App : Application
{
    public override void Initialize()
    {
        // Loads App.axaml, which registers ViewLocator as a data template and applies the Fluent
        // theme.
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Avoid duplicate validations from both Avalonia and the CommunityToolkit. 
            // More info: https://docs.avaloniaui.net/docs/guides/development-guides/data-validation#manage-validationplugins
            DisableAvaloniaDataAnnotationValidation();
            // Only a classic desktop lifetime gets a main window; any other lifetime reaches the
            // base call with no window set.
            desktop.MainWindow = new MainWindow
            {
                // DataContext set to ViewModel
                DataContext = new MainWindowViewModel(),
            };
        }

        base.OnFrameworkInitializationCompleted();
    }

    private void DisableAvaloniaDataAnnotationValidation()
    {
        // Get an array of plugins to remove
        var dataValidationPluginsToRemove =
            BindingPlugins.DataValidators.OfType<DataAnnotationsValidationPlugin>().ToArray();

        // remove each entry found
        foreach (var plugin in dataValidationPluginsToRemove)
        {
            // Removal runs over an array copy, because removing from DataValidators while
            // enumerating it directly would break the enumeration.
            BindingPlugins.DataValidators.Remove(plugin);
        }
    }
}
