using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

using System;

using AuroraPlugin;
using IxvaLix.Utility;
using IxvaLix.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Interactivity;

namespace Aurora.Views
{
    public partial class MainWindow : Window
    {
        private readonly AuroraSettings _appSettings;

        public MainWindow()
        {
            InitializeComponent();

            /*
             * Share the application settings that the main view loaded.
             */
            _appSettings = MainView.AppSettings;

            /*
             * Set the window defaults.
             */
            Width = 800;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            /*
             * Set the startup size.
             */
            WindowState = _appSettings.StartMaximized ?
                WindowState.Maximized : WindowState.Normal;

            /*
             * Set the window chrome state.
             */
            ApplyWindowChrome(WindowState);

            /*
             * Save the size state on changes.
             */
            PropertyChanged += MainWindow_PropertyChanged;

            /*
             * Handle application key strokes.
             */
            AddHandler(KeyDownEvent, Window_KeyDown,
                RoutingStrategies.Tunnel);
        }

        /**
         * Handle the key strokes for the application.
         */
        private async void Window_KeyDown(object? sender, KeyEventArgs e)
        {
            /*
             * Toggle the size state on F5.
             */
            if (e.Key == Key.F5)
            {
                WindowState = WindowState == WindowState.Maximized ?
                    WindowState.Normal : WindowState.Maximized;
                e.Handled = true;
            }

            /*
             * Perform the reset on Escape.
             */
            else if (e.Key == Key.Escape)
            {
                e.Handled = true;

                IHostInterface? host = MainView;
                if (host is not null)
                    await host.ResetAsync();
            }
        }

        /**
         * Perform the size and chrome state handling.
         */
        private void MainWindow_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != WindowStateProperty)
                return;

            switch (WindowState)
            {
                case WindowState.Normal:
                case WindowState.Maximized:
                    ApplyWindowChrome(WindowState);

                    _appSettings.StartMaximized =
                        WindowState == WindowState.Maximized;

                    AuroraJson.Save("Aurora.config", _appSettings);
                    break;
            }
        }

        private void ApplyWindowChrome(WindowState state)
        {
            /*
             * In full screen, hide the system title bar
             * and controls. When not in full screen,
             * show the system title bar and controls.
             */
            SystemDecorations =
                state == WindowState.Maximized ?
                    SystemDecorations.None : SystemDecorations.Full;
        }
    }
}
