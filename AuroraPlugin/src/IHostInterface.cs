/*
 * Declares what a host offers plugins: its plugin manager, plus asynchronous methods that show a
 * page, pick list, keyboard, gallery, message box, confirmation, signature or calendar. Most page
 * methods return a task of PageCompletedEventArgs. The popup and message-box dialog methods
 * instead yield the chosen ButtonBarButton, and the signature dialog yields SignatureData. Views
 * requested by type must be IHostableView classes with a parameterless constructor, so the host
 * can create them itself. The instance overloads accept a view that is already built instead.
 */
using Avalonia.Controls;
using Avalonia.Media;
using IxvaLix.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using Aurora;

namespace AuroraPlugin
{
    public interface IHostInterface
    {
        /// <summary>
        /// Get-only, so plugins reach the manager through the host but cannot replace it.
        /// </summary>
        IPluginManager PluginManager { get; }

        #region Core Host API

        /// <summary>
        /// The new() constraint lets the host construct TView itself, so the caller never supplies
        /// an instance here.
        /// </summary>
        Task<PageCompletedEventArgs> ShowViewAsync<TView>(CancellationToken cancellationToken = default) where TView : class, IHostableView, new();
        Task SelectControllerAsync();
        Task ResetAsync();
        Task<PageCompletedEventArgs> ShowAdminPanelAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Both ShowIdleAsync overloads default timeoutSeconds to 0; they differ only by the
        /// optional IImage.
        /// </summary>
        Task<PageCompletedEventArgs> ShowIdleAsync(string caption, int timeoutSeconds = 0, CancellationToken cancellationToken = default);
        Task<PageCompletedEventArgs> ShowIdleAsync(string caption, IImage image, int timeoutSeconds = 0, CancellationToken cancellationToken = default);
        Task<PageCompletedEventArgs> ShowMainMenuAsync(IList<GalleryItem> items, CancellationToken cancellationToken = default);
        Task<ButtonBarButton> ShowPopupAsync<TView>(string caption, IEnumerable<ButtonBarButton> buttons, CancellationToken cancellationToken = default) where TView : class, IHostableView, new();
        /// <summary>
        /// Takes the same PageCompletedEventArgs type that the page methods return.
        /// </summary>
        void StepComplete(PageCompletedEventArgs e);


        Task<PageCompletedEventArgs> ShowPickListAsync<T>(string caption, string displayMember, IEnumerable<T> items, CancellationToken cancellationToken = default);
        Task<PageCompletedEventArgs> ShowPickListAsync(string caption, string displayMember, DataTable table, CancellationToken cancellationToken = default);
        Task<PageCompletedEventArgs> ShowKeyboardAsync(string caption, string value, KeyboardType mode, CancellationToken cancellationToken = default);
        Task<PageCompletedEventArgs> ShowGalleryAsync<T>(string caption, string displayMember, IEnumerable<T> items, CancellationToken cancellationToken = default);
        Task<PageCompletedEventArgs> ShowGalleryAsync(string caption, string displayMember, DataTable table, CancellationToken cancellationToken = default);
        Task<PageCompletedEventArgs> ShowGalleryAsync(string caption, IEnumerable<GalleryItem> items, CancellationToken cancellationToken = default);
        /// <summary>
        /// This overload names its token ct, so callers passing it by name must use ct rather than
        /// cancellationToken.
        /// </summary>
        Task<PageCompletedEventArgs> ShowDynamicGalleryAsync(string caption, string displayMember, DataTable table, DynamicGalleryMode mode, int threshold, CancellationToken ct = default);
        Task<PageCompletedEventArgs> ShowDynamicGalleryAsync<T>(string caption, string displayMember, IEnumerable<T> items, DynamicGalleryMode mode, int threshold, CancellationToken cancellationToken = default);

        /// <summary>
        /// The Dialog variant yields the clicked ButtonBarButton, while ShowMessageBoxAsync with
        /// the same arguments yields PageCompletedEventArgs.
        /// </summary>
        Task<ButtonBarButton> ShowMessageBoxDialogAsync(string caption, string message, IEnumerable<ButtonBarButton> buttons, CancellationToken cancellationToken = default);
        Task<PageCompletedEventArgs> ShowMessageBoxAsync(string caption, string message, IEnumerable<ButtonBarButton> buttons, CancellationToken cancellationToken = default);

        Task<PageCompletedEventArgs> ShowConfirmationAsync(IEnumerable<ConfirmationItem> items, string caption, CancellationToken cancellationToken = default);
        Task<PageCompletedEventArgs> ShowSignatureAsync(string caption, CancellationToken cancellationToken = default);
        Task<SignatureData> ShowSignatureDialogAsync(string caption, CancellationToken cancellationToken = default);
        /// <summary>
        /// initialDate is nullable and defaults to null.
        /// </summary>
        Task<PageCompletedEventArgs> ShowCalendarAsync(string caption, DateTime? initialDate = null, CancellationToken cancellationToken = default);

        #endregion Core Host API
        /// <summary>
        /// These instance-based overloads sit outside the Core Host API region.
        /// </summary>
        Task<ButtonBarButton> ShowPopupAsync(IHostableView view, string caption, IEnumerable<ButtonBarButton> buttons, CancellationToken cancellationToken = default);
        Task<PageCompletedEventArgs> ShowViewAsync(IHostableView view, CancellationToken cancellationToken = default);

        /// <summary>
        /// Synchronous and takes a raw Avalonia Control, with no IHostableView requirement and no
        /// cancellation token.
        /// </summary>
        void ShowView(Avalonia.Controls.Control view);
    }
}
