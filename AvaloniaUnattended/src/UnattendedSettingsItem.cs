/*
 * Admin entry that opens the unattended settings popup with OK and Cancel buttons. Saving happens
 * in the popup view's OK handler, so Execute only traces when OK is chosen. The constructor loads
 * a brand bitmap from the assembly's embedded assets. If loading fails, it traces the message and
 * Image stays null.
 */
using Aurora;
using IxvaLix.Controls;
using AuroraPlugin;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System;

namespace AvaloniaUnattended;

public class UnattendedSettingsItem : IAdminItem
{
    public string Group { get => "SolleNia"; }

    public Guid Id => Guid.Parse("2CEAA4D3-976D-4756-9554-5BEFFCD86EEC");
    public string Name => "Unattended";
    public IImage Image { get; }
    /// <summary>
    /// Shares the controller id with BlockingMsgItem.
    /// </summary>
    public Guid Controller => Guid.Parse("73D91DC6-98AF-4820-A72E-7182FB08834A");
    public string Description => "SolleNia Unattended Controller";
    public AdminModes Mode => AdminModes.Configuration;

    public UnattendedSettingsItem()
    {
        try
        {
            var uri = new Uri("avares://AvaloniaUnattended/Assets/brand.png");
            using var stream = AssetLoader.Open(uri);
            Image = new Bitmap(stream);
        }
        catch (Exception e)
        {
            System.Diagnostics.Trace.WriteLine(e.Message);
        }
    }

    public async void Execute(IHostInterface hostInterface)
    {
        // The "OK" caption must match the check in UnattendedSettings.OnPopupButtonClicked, which
        // ignores letter case.
        var buttons = new[]
        {
            new ButtonBarButton { Caption = "OK" },
            new ButtonBarButton { Caption = "Cancel" }
        };
        var result = await hostInterface.ShowPopupAsync<UnattendedSettings>("Unattended", buttons);
        // A null result or the Cancel button does nothing further.
        if (result?.Caption == "OK")
        {
            System.Diagnostics.Trace.WriteLine("Popup");
        }
    }
}
