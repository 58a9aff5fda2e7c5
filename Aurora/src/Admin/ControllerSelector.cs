using Avalonia.Media;
using AuroraPlugin;
using System;

namespace Aurora.Admin
{
    /**
     * The select controller item.
     */
    public class ControllerSelector : IAdminItem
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
                return "Select the application (controller)";
            }
        }

        /**
         * The group text.
         */
        public string Group
        {
            get
            {
                return "Application";
            }
        }

        /**
         * The admin item identifier.
         */
        public Guid Id
        {
            get
            {
                return Guid.NewGuid();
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
                return "Select Controller";
            }
        }

        /**
         * Select the controller.
         */
        public async void Execute(IHostInterface host)
        {
            await host.SelectControllerAsync();
        }
    }
}
