using IxvaLix.Controls;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using System;

namespace Aurora;

public partial class CalendarView : BaseView {
    /// <summary>
    /// Initializes a new instance of <see cref="CalendarView"/> class.
    /// </summary>
    public CalendarView() {
        InitializeComponent();

        CancelButton.Click += CancelButton_Click;
        AcceptButton.Click += AcceptButton_Click;
    }

    /// <summary>
    /// Gets or sets the caption diplayed on the calendar's header bar control.
    /// </summary>
    public string Caption { get => HeaderBar.Caption; set => HeaderBar.Caption = value; }

    /// <summary>
    /// Gets or sets the selected date on the calendar. May be null if no date is selected.
    /// </summary>
    public DateTime? SelectedDate { get => Calendar.Date; set => Calendar.Date = value; }

    /// <summary>
    /// Called when the calendar view is activated.
    /// </summary>
    public override void OnActivated() {
        base.OnActivated();

        // Set initial date to today
        if (!Calendar.Date.HasValue) {
            Calendar.Date = DateTime.Today;
        }
    }

    // Cancel button clicked
    private void CancelButton_Click(object? sender, RoutedEventArgs e) {
        // Cancel
        OnComplete(PageResult.Cancel, null);
    }

    // Accept button clicked
    private void AcceptButton_Click(object? sender, RoutedEventArgs e) {
        // Accept
        OnComplete(PageResult.Ok, Calendar.Date);
    }
}
