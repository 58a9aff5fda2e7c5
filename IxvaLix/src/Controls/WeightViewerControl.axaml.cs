/*
 * Shows the gross and tare weight of the chosen scale with its units, or that no scale is chosen,
 * beside a row of action keys; touching a key raises KeyClicked with that key.
 */
using System;
using System.Collections.Generic;
using Avalonia.Controls;

namespace IxvaLix.Controls;

public partial class WeightViewerControl : UserControl
{
    private bool _hasScale;
    private string _weightUnits = string.Empty;
    private decimal _grossWeight;
    private decimal _tareWeight;

    public event EventHandler<CustomKeyboardControl.KeyboardKeyEventArgs>? KeyClicked;

    /// <summary>
    /// Each of the four setters stores its value and redraws both lines at once, so setting several
    /// values in a row redraws once per value and the last set leaves the display current.
    /// </summary>
    public bool HasScale
    {
        get => _hasScale;
        set { _hasScale = value; UpdateDisplay(); }
    }

    public string WeightUnits
    {
        get => _weightUnits;
        set { _weightUnits = value; UpdateDisplay(); }
    }

    public decimal GrossWeight
    {
        get => _grossWeight;
        set { _grossWeight = value; UpdateDisplay(); }
    }

    public decimal TareWeight
    {
        get => _tareWeight;
        set { _tareWeight = value; UpdateDisplay(); }
    }

    public WeightViewerControl()
    {
        InitializeComponent();
        // Runs after InitializeComponent so that the named text blocks exist, and shows the
        // default state (no scale selected, tare hidden) before any property has been set.
        UpdateDisplay();
    }

    public void SetActionKeys(IList<KeyboardKey> keys)
    {
        // Any earlier keys are removed first, so each call replaces the whole row, and an empty
        // list leaves no keys.
        ActionKeys.Children.Clear();
        foreach (var key in keys)
        {
            var button = new Button
            {
                Width = 96,
                VerticalAlignment = Avalonia.Layout.VerticalAlignment.Stretch,
                Content = key.Image is null ? key.Caption : new Image { Source = key.Image }
            };
            // Each handler captures its own loop key, so a click reports the key that the button
            // shows; nothing is raised when no one has subscribed.
            button.Click += (_, _) => KeyClicked?.Invoke(this, new CustomKeyboardControl.KeyboardKeyEventArgs(key));
            ActionKeys.Children.Add(button);
        }
    }

    private void UpdateDisplay()
    {
        GrossText.Text = HasScale ? $"Gross {GrossWeight} {WeightUnits}" : "No scale selected";
        TareText.Text = $"Tare {TareWeight} {WeightUnits}";
        // The tare text is updated even while hidden, so it is already current when HasScale turns
        // true; with TareWeight 2.5 and WeightUnits "kg" it reads "Tare 2.5 kg".
        TareText.IsVisible = HasScale;
    }
}
