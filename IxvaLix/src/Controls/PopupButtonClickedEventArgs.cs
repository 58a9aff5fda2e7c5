/*
 * Event data naming the ButtonBarButton that was clicked, together with a settable CanClose flag.
 */
using System;

namespace IxvaLix.Controls
{
    public sealed class PopupButtonClickedEventArgs : EventArgs
    {
        public PopupButtonClickedEventArgs(ButtonBarButton button)
        {
            // A null button is rejected, so Button is never null.
            Button = button ?? throw new ArgumentNullException(nameof(button));
            CanClose = true;
        }

        public ButtonBarButton Button { get; }

        public bool CanClose { get; set; }
    }
}
