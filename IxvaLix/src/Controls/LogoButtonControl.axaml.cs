/*
 * Shows a logo image that starts as a packaged default and can be swapped for an image file from
 * disk. Any missing path or load error falls back to the default. Releasing the right mouse button
 * over the control raises PasswordRequested and marks the event handled.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System.Diagnostics;
using System.IO;
using Avalonia.Input;

namespace IxvaLix.Controls;

public partial class LogoButtonControl : UserControl
{
    public delegate void PasswordRequestedEventHandler(object sender);
    
    public event PasswordRequestedEventHandler? PasswordRequested;
    
    public LogoButtonControl()
    {
        // Must run first because it creates LogoImage from the XAML, which LoadDefaultLogo then
        // uses.
        InitializeComponent();
        
        PointerReleased += OnPointerReleased;
        LoadDefaultLogo();
    }

    private void LoadDefaultLogo()
    {
        // If the packaged logo fails to load, the error is only traced and the image keeps its
        // previous source.
        try
        {
            var uri = new Uri("avares://IxvaLix/Assets/ZENDALIA_Config_Up.png");
            LogoImage.Source = new Bitmap(AssetLoader.Open(uri));
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex.Message);
        }
    }

    public void LoadLogoFromFile(string? filePath)
    {
        // A blank or whitespace path and a missing file are treated the same way: both show the
        // default logo.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            LoadDefaultLogo();
            return;
        }

        try
        {
            using (var stream = File.OpenRead(filePath))
            {
                LogoImage.Source = new Bitmap(stream);
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Error loading custom logo: {ex}");
            LoadDefaultLogo();
        }
    }

    private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // InitialPressMouseButton is the button that started the press, so only a right-button
        // press and release raises the event.
        if (e.InitialPressMouseButton == MouseButton.Right)
        {
            PasswordRequested?.Invoke(this);
            e.Handled = true;
        }
    }
}
