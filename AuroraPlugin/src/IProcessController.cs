using Aurora;
using System;
using System.Threading.Tasks;

namespace AuroraPlugin
{
    /// <summary>
    /// Interface for controllers/steps in the application process
    /// </summary>
    public interface IProcessController
    {
        /// <summary>
        /// Gets a description of the controller.
        /// </summary>
        string Description { get; }
        /// <summary>
        /// Gets the unique identifier for the controller.
        /// </summary>
        Guid Id { get; }
        /// <summary>
        /// Gets or sets the host interface for the controller.
        /// </summary>
        IHostInterface Host { get; set; }
        /// <summary>
        /// Gets the name of the controller.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// Gets the version of the controller.
        /// </summary>
        string Version { get; }

        Task CancelAsync(System.Threading.CancellationToken cancellationToken = default);
        Task InitializeAsync(System.Threading.CancellationToken cancellationToken = default);
        Task ResetAsync();
        Task RunAsync(System.Threading.CancellationToken cancellationToken = default);
        void StepComplete(PageCompletedEventArgs e);

        void SaveSettings();
    }
}
