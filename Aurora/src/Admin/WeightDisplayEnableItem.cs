/*
 * Admin menu item that asks the user whether the weight viewer should be shown and applies the
 * answer. Execute acts only when the host is a MainView. It shows a Yes/No message box and turns
 * the chosen caption into a flag. It writes that flag to both the app settings and the menu view,
 * then saves the settings to Aurora.config.
 */
using IxvaLix.Controls;
using IxvaLix.Utility;
using Avalonia.Media;
using AuroraPlugin;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Aurora.Admin
{
    /**
     * The main menu weight display enable item.
     */
    public class WeightDisplayEnableItem : IAdminItem
    {
        /**
         * The hosting controller.
         */
        public Guid Controller
        {
            get
            {
                return Guid.Empty;
            }
        }

        /**
         * The admin item description.
         */
        public string Description
        {
            get
            {
                return "Show/hide the weight viewer";
            }
        }

        /**
         * The group text.
         */
        public string Group
        {
            get
            {
                return "Weight Viewer";
            }
        }

        /**
         * The admin item identifier.
         */
        public Guid Id
        {
            get
            {
                // The Guid is parsed on each access, but the text is constant, so every call
                // returns an equal identifier.
                return Guid.Parse("4778ABD7-AA87-499A-85DE-A1BA0DCEF739");
            }
        }

        /**
         * The admin item image.
         */
        public IImage? Image
        {
            get
            {
                return null;
            }
        }

        /**
         * The admin item mode.
         */
        public AdminModes Mode
        {
            get
            {
                return AdminModes.Standalone;
            }
        }

        /**
         * The admin item name.
         */
        public string Name
        {
            get
            {
                return "Visibility";
            }
        }

        /**
         * Update the weight viewer state.
         */
        public async void Execute(IHostInterface host)
        {
            MainView? mainView = host as MainView;

            // A host that is not a MainView gets no dialog and no change.
            if (mainView is null)
                return;

            List<ButtonBarButton> buttons =
                [
                    new ButtonBarButton()
                    {
                        Caption = "Yes",
                    },

                    new ButtonBarButton()
                    {
                        Caption = "No",
                    }
                ];

            // A new CancellationToken() can never be cancelled, so the dialog is not cut short
            // from here.
            ButtonBarButton button =
                await host.ShowMessageBoxDialogAsync(
                    "Weight Viewer Visible",
                    "Do you want the weight viewer to be visible?",
                    buttons, new CancellationToken());

            // With no button chosen, the method returns before any setting is changed or saved.
            if (button is null)
                return;

            // Only the "Yes" caption, in any letter case, gives true, so choosing "No" hides the
            // viewer.
            bool visible =
                string.Equals(button.Caption, "Yes",
                    StringComparison.OrdinalIgnoreCase);

            // Both the stored setting and the live menu view are set, so the saved state matches
            // what is shown.
            mainView.AppSettings.ShowWeightViewer = visible;
            mainView.MenuView.ShowWeightViewer = visible;

            // Saving comes after both updates, so the file holds the new visibility.
            AuroraJson.Save("Aurora.config",
                mainView.AppSettings);
        }
    }
}
