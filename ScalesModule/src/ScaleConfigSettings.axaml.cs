/*
 * Hosts the view and view model for a scale's configuration settings. Initialize must run before
 * any other member, because it sets Host and the view model in DataContext. Keyboard buttons pick
 * a field by their Tag, ask the host's on-screen keyboard for a value and write the result back to
 * the view model. If the input is cancelled or cannot be parsed, the field keeps its current
 * value. The OK popup button refuses to close when the description is blank, and otherwise applies
 * the edits.
 */
using System;
using Aurora;
using Avalonia.Controls;
using Avalonia.Interactivity;
using IxvaLix.Controls;
using AuroraPlugin;
using System.Threading.Tasks;

namespace ScalesModule
{
    public partial class ScaleConfigSettings : UserControl, IHostableView
    {
        public IHostInterface Host { get; set; } = null!;
        /// <summary>
        /// Vm casts DataContext on every access, so it throws until Initialize has set the view
        /// model.
        /// </summary>
        public ScaleConfigSettingsViewModel Vm => (ScaleConfigSettingsViewModel)DataContext!;

        public bool HasAdvancedConfiguration => Vm.Device.HasAdvancedConfiguration;

        public ScaleConfigSettings()
        {
            InitializeComponent();
        }

        public void Initialize(IHostInterface host, IDevice device, DeviceDefinition definition)
        {
            // Only host is null-checked here, while device and definition are passed to the view
            // model constructor as given.
            Host = host ?? throw new ArgumentNullException(nameof(host));
            DataContext = new ScaleConfigSettingsViewModel(host, device, definition);
        }

        public async void OnAdvancedClicked(object sender, RoutedEventArgs e)
        {
            // Pending edits are applied first so the advanced page sees the current values, and on
            // Accept RefreshFromDevice reloads the view model from the device.
            Vm.ApplyChanges();

            var deviceAdvancedResult = await Vm.Device.ShowAdvancedConfigurationAsync(Host, default);
            if (deviceAdvancedResult.Result == PageResult.Accept)
            {
                Vm.RefreshFromDevice();
            }
        }

        public async void OnKeyboardButtonClicked(object? sender, RoutedEventArgs e)
        {
            // Buttons without a string Tag are ignored, and an unmatched tag falls through the
            // switch leaving every field unchanged.
            if (sender is not Button button || button.Tag is not string tag)
                return;

            switch (tag)
            {
                case "DESC":
                    // A null description is offered to the keyboard as an empty string.
                    Vm.DefinitionDescription = await ShowTextKeyboardAsync("Description", Vm.DefinitionDescription ?? "");
                    break;

                case "HOST":
                    Vm.HostNameOrAddress = await ShowTextKeyboardAsync("Host / IP", Vm.HostNameOrAddress);
                    break;

                case "PORT":
                    Vm.Port = await ShowIntKeyboardAsync("Port", Vm.Port);
                    break;

                case "PORTNAME":
                    Vm.PortName = await ShowTextKeyboardAsync("Port Name", Vm.PortName);
                    break;

                case "LISTENPORT":
                    Vm.ListenPort = await ShowIntKeyboardAsync("Listen Port", Vm.ListenPort);
                    break;
            }
        }

        private async Task<string> ShowTextKeyboardAsync(string caption, string current)
        {
            var result = await Host.ShowKeyboardAsync(caption, current, KeyboardType.Normal, default);
            // A cancelled keyboard or non-string Data returns current unchanged.
            return result.Result == PageResult.Accept && result.Data is string s ? s : current;
        }

        private async Task<int> ShowIntKeyboardAsync(string caption, int current)
        {
            var result = await Host.ShowKeyboardAsync(caption, current.ToString(), KeyboardType.Numeric, default);
            // For example, with Port at 502, an accepted "abc" fails TryParse and 502 is kept,
            // while an accepted "8080" returns 8080.
            return result.Result == PageResult.Accept && result.Data is string s && int.TryParse(s, out var parsed)
                ? parsed
                : current;
        }

        public async void OnPopupButtonClicked(PopupButtonClickedEventArgs e)
        {
            if (e.Button.Tag?.ToString() == "OK")
            {
                if (string.IsNullOrWhiteSpace(Vm.DefinitionDescription))
                {
                    // Setting CanClose to false keeps the popup open while the message explains
                    // why, and whitespace-only names also count as missing.
                    e.CanClose = false;
                    await Host.ShowMessageBoxAsync(
                        "Missing Name",
                        "Please enter a name for this scale (for example: Inbound Scale).",
                        new[]
                        {
                            new ButtonBarButton { Caption = "OK" }
                        },
                        default);
                    return;
                }

                // Only OK with a non-blank description reaches ApplyChanges, while other buttons
                // skip it.
                Vm.ApplyChanges();
            }
        }
    }
}
