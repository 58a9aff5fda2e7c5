/*
 * Admin entry that edits the selected unattended controller's blocking message. Execute opens an
 * on-screen keyboard filled with the stored text. When the user confirms with OK and the keyboard
 * returns string data, Execute writes that text into the controller's local settings and saves
 * them. The empty catch keeps any exception from escaping the async void method.
 */
using Aurora;
using IxvaLix.Controls;
using AuroraPlugin;
using Avalonia.Media;
using AuroraUnattended;
using System;

namespace AvaloniaUnattended;

public class BlockingMsgItem : IAdminItem
{
    public string Group { get => "SolleNia"; }

    /// <summary>
    /// Same controller id as UnattendedSettingsItem, so both entries attach to one controller.
    /// </summary>
    public System.Guid Controller => Guid.Parse("73D91DC6-98AF-4820-A72E-7182FB08834A");

    public string Description => "Blocking message is displayed between prompts.";

    public AdminModes Mode { get => AdminModes.Configuration; }

    public string Name => "Blocking Message";

    public System.Guid Id => Guid.Parse("1FBD9CEE-DF68-4B7C-9E4B-A2ECDA6EE4E9");

    public IImage Image => null;

    public async void Execute(IHostInterface host)
    {
        try
        {
            // A null host, or a selected controller that is not an unattended one, ends quietly
            // and shows no keyboard.
            if (host?.PluginManager.SelectedController is not IUnattendedController controller)
                return;

            var localSettings = controller.LocalSettings;
            PageCompletedEventArgs result = await host.ShowKeyboardAsync("Message", localSettings.BlockingMessage, KeyboardType.Default);

            // Cancel, or data that is not a string, leaves the stored message as it was and saves
            // nothing.
            if (result.Result == PageResult.Ok)
            {
                if (result.Data is string message)
                {
                    localSettings.BlockingMessage = message;
                    host.PluginManager.SelectedController.SaveSettings();
                }
            }
        }
        catch
        {
        }
    }
}
