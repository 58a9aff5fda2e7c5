/*
 * Settings popup view for the unattended controller. Assigning Host loads the controller's local
 * settings into a new view model, which becomes the DataContext. Edit buttons open on-screen
 * keyboards, and accepted values update that view model. An OK press in the popup copies the view
 * model into a new settings object on the controller and saves it. A missing host name falls back
 * to "localhost" and a missing station name to "Default", both on load and on save.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using IxvaLix.Controls;
using AuroraPlugin;
using System.Threading.Tasks;
using AuroraUnattended;
using Aurora;

namespace AvaloniaUnattended
{
    public partial class UnattendedSettings : UserControl, IHostableView
    {
        private IHostInterface _host;

        public UnattendedSettings()
        {
            InitializeComponent();
        }

        public IHostInterface Host
        {
            get => _host;
            set
            {
                _host = value;
                // Assigning null keeps the previous DataContext; only a non-null host triggers a
                // reload.
                if (value != null)
                    LoadSettings();
            }
        }

        /// <summary>
        /// The cast throws if LoadSettings has not yet set an UnattendedSettingsViewModel as
        /// DataContext.
        /// </summary>
        private UnattendedSettingsViewModel Vm => (UnattendedSettingsViewModel)DataContext!;

        public void LoadSettings()
        {
            if (Host?.PluginManager.SelectedController is not IUnattendedController ctrl)
                return;

            var localSettings = ctrl.LocalSettings;
            DataContext = new UnattendedSettingsViewModel
            {
                Host = localSettings.Host ?? "localhost",
                Port = localSettings.Port,
                StationName = localSettings.StationName ?? "Default",
                DynamicThreshold = localSettings.DynamicThreshold,
            };
        }

        public async void OnEditClicked(object? sender, RoutedEventArgs e)
        {
            // The button's Tag picks the field to edit. A tag that matches no case opens no
            // keyboard.
            if (sender is not Button btn || btn.Tag is not string tag || Host == null)
                return;

            var vm = Vm;
            switch (tag)
            {
                case "PORT":
                    vm.Port = await ShowPortKeyboardAsync(vm.Port);
                    break;
                case "SERVER":
                    vm.Host = await ShowTextKeyboardAsync("Server", vm.Host ?? "localhost");
                    break;
                case "STATION":
                    vm.StationName = await ShowTextKeyboardAsync("Station Name", vm.StationName ?? "Default");
                    break;
            }
        }

        private async Task<string> ShowTextKeyboardAsync(string caption, string current)
        {
            var args = await Host!.ShowKeyboardAsync(caption, current, KeyboardType.Default);
            // On Cancel or non-string data the current value is returned, so the field is
            // reassigned unchanged.
            return args.Result == PageResult.Ok && args.Data is string s ? s : current;
        }

        private async Task<int> ShowPortKeyboardAsync(int current)
        {
            var args = await Host!.ShowKeyboardAsync("Port", current.ToString(), KeyboardType.Numbers);
            if (args.Result != PageResult.Ok || args.Data is not string s)
                return current;
            // Accepted text is parsed and clamped to the valid port range, so 0 becomes 1 and
            // 70000 becomes 65535. Text that does not parse keeps the current port.
            return int.TryParse(s, out var v) ? System.Math.Clamp(v, 1, 65535) : current;
        }

        public void OnPopupButtonClicked(PopupButtonClickedEventArgs e)
        {
            // Only a caption of "OK", in any letter case, saves. Every other button returns with
            // CanClose untouched.
            if (e.Button.Caption?.Equals("OK", System.StringComparison.OrdinalIgnoreCase) != true)
                return;

            if (Host?.PluginManager.SelectedController is not IUnattendedController controller)
            {
                // Keeps the popup open when there is no unattended controller to save into.
                e.CanClose = false;
                return;
            }

            if (DataContext is not UnattendedSettingsViewModel vm)
            {
                e.CanClose = false;
                return;
            }

            // Replaces the settings object as a whole. BlockingMessage is copied from the old
            // object because this view does not edit it.
            controller.LocalSettings = new AuroraUnattended.UnattendedSettings
            {
                Host = vm.Host ?? "localhost",
                Port = vm.Port,
                StationName = vm.StationName ?? "Default",
                DynamicThreshold = vm.DynamicThreshold,
                BlockingMessage = controller.LocalSettings.BlockingMessage
            };
            Host.PluginManager.SelectedController?.SaveSettings();
        }
    }
}
