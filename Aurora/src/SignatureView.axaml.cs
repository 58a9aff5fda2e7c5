/*
 * Signature capture view built around a drawing surface with accept, cancel and clear controls.
 * The accept button starts disabled after construction, ShowSignature, Clear and the clear button.
 * A pointer press enables it once the surface holds content. GetSignatureData packs the stroke
 * points and a rendered image, or returns null when nothing is drawn. Accept raises AcceptClicked
 * only if a signature exists.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Input;
using Avalonia.Interactivity;

using IxvaLix.Controls;

namespace Aurora
{
    public partial class SignatureView : BaseView
    {
        public SignatureView()
        {
            InitializeComponent();

            AcceptButton.IsEnabled = false;
            SignatureSurface.PointerPressed += SignatureSurface_PointerPressed;
        }

        private void SignatureSurface_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // This handler only ever enables the button, and does nothing while the surface is
            // empty.
            if (!SignatureSurface.IsEmpty)
                AcceptButton.IsEnabled = true;
        }

        public void ShowSignature(string caption)
        {
            // A null caption is shown as an empty header.
            Caption = caption ?? string.Empty;

            SignatureSurface.Clear();
            AcceptButton.IsEnabled = false;
        }

        public string Caption
        {
            get => HeaderBar.Caption;
            set => HeaderBar.Caption = value;
        }

        public SignatureData? GetSignatureData()
        {
            // Returning null here means callers never receive data with no strokes.
            if (SignatureSurface.IsEmpty)
                return null;

            IReadOnlyList<IReadOnlyList<Point>> strokes = SignatureSurface.GetStrokePoints();
            IImage image = SignatureSurface.RenderToImage();

            return new SignatureData(strokes, image);
        }

        public event EventHandler? AcceptClicked;

        public event EventHandler? CancelClicked;

        public bool HasSignature => !SignatureSurface.IsEmpty;

        public void Clear()
        {
            SignatureSurface.Clear();
            AcceptButton.IsEnabled = false;
        }

        private void Clear_Click(object? sender, RoutedEventArgs e)
        {
            SignatureSurface.Clear();
            AcceptButton.IsEnabled = false;
        }

        private void Accept_Click(object? sender, RoutedEventArgs e)
        {
            // The event depends on the surface's content, not only on the button being enabled.
            if (!HasSignature)
                return;

            AcceptClicked?.Invoke(this, EventArgs.Empty);
        }

        private void Cancel_Click(object? sender, RoutedEventArgs e)
        {
            CancelClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
