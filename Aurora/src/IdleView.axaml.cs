/*
 * Shows a caption text with an optional image, picked in one of two ways: an explicitly set
 * IdleImage wins, otherwise a caption matching a key in a fixed table loads the mapped bundled
 * asset. Both the Caption and IdleImage setters route into UpdateCaptionPresentation, which also
 * owns the asset stream behind a loaded bitmap and disposes it before any other image takes its
 * place. A separate optional dispatcher timer ends the panel by reporting Button1 through
 * OnComplete when it fires.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Svg.Skia;
using Avalonia.Threading;

namespace Aurora
{
    /// <summary>
    /// Idle panel.
    /// Displays caption text with an optional image.
    /// Completes on timeout.
    ///
    /// It accepts Avalonia image assets and provides a bundled local
    /// emoji fallback when Caption selects a named caption image.
    /// </summary>
    public partial class IdleView : BaseView
    {
        private DispatcherTimer? _timeoutTimer;
        private IImage? _idleImage;
        /// <summary>
        /// The default is whitespace, so the constructor's first update shows the text but hides
        /// the image.
        /// </summary>
        private string _caption = "  ";
        /// <summary>
        /// Stream opened for the current bitmap caption image; it stays open until the next image
        /// change releases it.
        /// </summary>
        private Stream? _captionImageStream;

        /// <summary>
        /// Keys ignore case and captions are trimmed before lookup, so " SAD " selects the sad
        /// asset.
        /// </summary>
        private static readonly Dictionary<string, string> CaptionImageMap = new(StringComparer.OrdinalIgnoreCase)
        {
            ["confused"] = "avares://Aurora/Assets/emoji_confused.png",
            ["emoji"] = "avares://Aurora/Assets/emoji.png",
            ["love"] = "avares://Aurora/Assets/emoji_inlove.png",
            ["lol"] = "avares://Aurora/Assets/emoji_lol.png",
            ["mad"] = "avares://Aurora/Assets/emoji_mad.png",
            ["sad"] = "avares://Aurora/Assets/emoji_sad.png",
            ["sleeping"] = "avares://Aurora/Assets/emoji_sleeping.png",
            ["smiling"] = "avares://Aurora/Assets/emoji_smiling.png",
            ["waiting"] = "avares://Aurora/Assets/emoji_waiting.png"
        };

        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value;
                UpdateCaptionPresentation(value);
            }
        }
        public IImage? IdleImage
        {
            get => _idleImage;
            set
            {
                _idleImage = value;
                // The value is stored even without an image control, so a later caption update can
                // still show it.
                if (CaptionImage is null)
                {
                    return;
                }

                if (value is not null)
                {
                    ClearOwnedCaptionImage();
                    CaptionImage.Source = value;
                    CaptionImage.IsVisible = true;
                }
                else
                {
                    // Clearing the explicit image falls back to the caption-table lookup.
                    UpdateCaptionPresentation(_caption);
                }
            }
        }

        public IdleView()
        {
            InitializeComponent();
            UpdateCaptionPresentation(_caption);
        }

        /// <summary>
        /// Replaces any running timer; zero or negative seconds leave the panel with no timeout.
        /// </summary>
        public void SetTimeout(int seconds)
        {
            _timeoutTimer?.Stop();
            _timeoutTimer = null;

            if (seconds <= 0)
            {
                return;
            }

            _timeoutTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            _timeoutTimer.Tick += TimeoutTimer_Tick;
            _timeoutTimer.Start();
        }

        public void CancelTimeout()
        {
            if (_timeoutTimer is not null)
            {
                _timeoutTimer.Stop();
                _timeoutTimer.Tick -= TimeoutTimer_Tick;
                _timeoutTimer = null;
            }
        }

        private void TimeoutTimer_Tick(object? sender, EventArgs e)
        {
            // Stopping first makes each SetTimeout report completion once rather than on every
            // interval.
            CancelTimeout();
            OnComplete(PageResult.Button1, null);
        }

        /// <summary>
        /// Precedence: IdleImage first, then a table match on the trimmed caption, otherwise no
        /// image; the text is shown in every case.
        /// </summary>
        private void UpdateCaptionPresentation(string caption)
        {
            if (CaptionText is not null)
            {
                CaptionText.Text = caption;
                CaptionText.IsVisible = true;
            }

            if (CaptionImage is null)
            {
                return;
            }

            if (_idleImage is not null)
            {
                ClearOwnedCaptionImage();
                CaptionImage.Source = _idleImage;
                CaptionImage.IsVisible = true;
                return;
            }

            // Example: caption "hello" has no table entry, so the image is hidden and only the
            // text shows.
            if (string.IsNullOrWhiteSpace(caption)
                || !CaptionImageMap.TryGetValue(caption.Trim(), out string? imageUri))
            {
                ClearOwnedCaptionImage();
                CaptionImage.Source = null;
                CaptionImage.IsVisible = false;
                return;
            }

            try
            {
                if (imageUri.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
                {
                    ClearOwnedCaptionImage();
                    SvgSource svgSource = SvgSource.Load(imageUri);
                    CaptionImage.Source = new SvgImage { Source = svgSource };
                }
                else
                {
                    var imageAsset = new Uri(imageUri);
                    ClearOwnedCaptionImage();
                    // The stream is kept in the field rather than closed here and is disposed on
                    // the next change.
                    _captionImageStream = AssetLoader.Open(imageAsset);
                    CaptionImage.Source = new Bitmap(_captionImageStream);
                }
                CaptionImage.IsVisible = true;
                if (CaptionText is not null)
                {
                    CaptionText.IsVisible = true;
                }
            }
            catch
            {
                ClearOwnedCaptionImage();
                CaptionImage.Source = null;
                CaptionImage.IsVisible = false;
            }
        }

        /// <summary>
        /// Only the stream opened for a bitmap caption image is disposed; images passed through
        /// IdleImage and SVG sources are not released here.
        /// </summary>
        private void ClearOwnedCaptionImage()
        {
            _captionImageStream?.Dispose();
            _captionImageStream = null;
        }

    }
}
