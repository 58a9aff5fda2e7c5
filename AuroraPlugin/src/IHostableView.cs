/*
 * Contract for views the host displays: a settable Host and a popup button callback.
 */
using IxvaLix.Controls;

namespace AuroraPlugin
{
    public interface IHostableView
    {
        IHostInterface Host { get; set; }

        void OnPopupButtonClicked(PopupButtonClickedEventArgs e);
    }
}
