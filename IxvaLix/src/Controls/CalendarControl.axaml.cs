/*
 * Shows a calendar picker with two views inside the DaysHost grid: a month of day buttons, or a
 * year of month buttons. The two-way Date property holds the selection. _baseDate holds the first
 * day of the month being shown, and _mode picks the view. Every change to Date goes through
 * OnDateChangedProperty, which moves _baseDate to the selected month, rebuilds the grid and raises
 * DateChanged. Day clicks set Date, while month clicks and the prev/next buttons only move
 * _baseDate and rebuild.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace IxvaLix.Controls;

public partial class CalendarControl : UserControl {
    /// <summary>
    /// These brushes are static, so every instance shares them. They are applied in order, so
    /// selected overrides today, and today overrides the plain day colour.
    /// </summary>
    static readonly IBrush DayBrush = new SolidColorBrush(Color.Parse("#DDEEFF")); // light blue
    static readonly IBrush TodayBrush = new SolidColorBrush(Color.Parse("#FFF9CC")); // light yellow
    static readonly IBrush SelectedBrush = new SolidColorBrush(Color.Parse("#CCFFCC")); // light green
    enum CalendarMode { Days, Months, Years }

    CalendarMode _mode = CalendarMode.Days;

    public CalendarControl() {
        InitializeComponent();

        // Set button backgrounds and borders via code so they take effect
        var headerBg = new SolidColorBrush(Color.Parse("#FFE5CC")); // light orange
        PrevMonthButton.Background = headerBg;
        NextMonthButton.Background = headerBg;
        PrevMonthButton.BorderBrush = new SolidColorBrush(Color.Parse("#CC9966"));
        PrevMonthButton.BorderThickness = new Thickness(1);
        NextMonthButton.BorderBrush = new SolidColorBrush(Color.Parse("#CC9966"));
        NextMonthButton.BorderThickness = new Thickness(1);

        PrevMonthButton.Click += PrevMonthButton_Click;
        NextMonthButton.Click += NextMonthButton_Click;
        ModeButton.Click += ModeButton_Click;

        // initialize Date and base month if not set
        if (Date == null)
            SetCurrentValue(DateProperty, DateTime.Today);

        var date = Date ?? DateTime.Today;
        // _baseDate is always kept on day 1, so AddMonths never clamps. For example, 31 Jan plus
        // one month would become 29 Feb, but 1 Jan plus one month stays 1 Feb.
        _baseDate = new DateTime(date.Year, date.Month, 1);
        UpdateCalendar();
    }

    void ModeButton_Click(object? sender, RoutedEventArgs e) {
        // The button only switches between Days and Months. In the Months view the header shows
        // the year.
        _mode = _mode == CalendarMode.Days ? CalendarMode.Months : CalendarMode.Days;
        UpdateCalendar();
    }

    public static readonly StyledProperty<DateTime?> DateProperty =
        AvaloniaProperty.Register<CalendarControl, DateTime?>(nameof(Date),
            defaultBindingMode: BindingMode.TwoWay);

    static CalendarControl() {
        // This class handler runs for every instance on any change to Date, whether from the
        // setter, a binding or SetCurrentValue.
        DateProperty.Changed.AddClassHandler<CalendarControl>((ctrl, e) => ctrl.OnDateChangedProperty());
    }

    public event EventHandler<DateTime?>? DateChanged;

    public DateTime? Date {
        get => GetValue(DateProperty);
        set => SetValue(DateProperty, value);
    }

    DateTime _baseDate;

    /// <summary>
    /// When Date becomes null, _baseDate is left as it was and the grid still rebuilds. DateChanged
    /// is raised after the rebuild, so handlers see the grid for the new month.
    /// </summary>
    void OnDateChangedProperty() {
        // keep base month aligned with selected date
        if (Date is DateTime d)
            _baseDate = new DateTime(d.Year, d.Month, 1);

        UpdateCalendar();

        DateChanged?.Invoke(this, Date);
    }

    void PrevMonthButton_Click(object? sender, RoutedEventArgs e) {
        // In the Days view this steps one month, and in the Months view one year. For example,
        // going back from 1 Jan 2024 gives 1 Dec 2023 or 1 Jan 2023.
        _baseDate = _mode == CalendarMode.Days
            ? _baseDate.AddMonths(-1)
            : _baseDate.AddYears(-1);
        UpdateCalendar();
    }

    void NextMonthButton_Click(object? sender, RoutedEventArgs e) {
        _baseDate = _mode == CalendarMode.Days
            ? _baseDate.AddMonths(1)
            : _baseDate.AddYears(1);
        UpdateCalendar();
    }

    void UpdateCalendar() {
        // safety: ensure valid base date
        if (_baseDate.Year == 1) {
            var d = Date ?? DateTime.Today;
            _baseDate = new DateTime(d.Year, d.Month, 1);
        }

        // Every rebuild throws away the old buttons and creates new ones, each with its own click
        // handler.
        DaysHost.Children.Clear();

        if (_mode == CalendarMode.Days) {
            DaysHost.Rows = 6;
            DaysHost.Columns = 7;

            var firstDay = new DateTime(_baseDate.Year, _baseDate.Month, 1);

            ModeButton.Content = $"{firstDay:MMMM yyyy} ▾";

            // DayOfWeek counts Sunday as 0, so weeks start on Sunday and this index is also the
            // number of blank cells before day 1. For a month starting on Wednesday, cells 0 to 2
            // are blank and day 1 goes in cell 3.
            int startDayIndex = (int)firstDay.DayOfWeek;
            int daysInMonth = DateTime.DaysInMonth(firstDay.Year, firstDay.Month);

            int dayCounter = 1;

            // 42 cells (6 rows of 7) fit the worst case of 6 blanks plus 31 days, which is 37
            // cells. The leftover cells get empty Borders of the same size so the grid keeps its
            // shape.
            for (int i = 0; i < 42; i++) {
                if (i >= startDayIndex && dayCounter <= daysInMonth) {
                    DateTime cellDate = new DateTime(firstDay.Year, firstDay.Month, dayCounter);

                    var dayButton = new Button {
                        Content = dayCounter.ToString(),
                        Tag = cellDate,

                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        FontSize = 20,
                        FontWeight = FontWeight.Bold,

                        MinWidth = 60,
                        MinHeight = 60,
                        Margin = new Thickness(2)
                    };

                    dayButton.Classes.Add("calendar-button");
                    dayButton.Background = DayBrush;

                    if (cellDate.Date == DateTime.Today)
                        dayButton.Background = TodayBrush;

                    if (Date != null && Date.Value.Date == cellDate.Date) {
                        dayButton.Background = SelectedBrush;
                        dayButton.FontWeight = FontWeight.Bold;
                    }

                    dayButton.Click += DayButton_Click;

                    DaysHost.Children.Add(dayButton);
                    dayCounter++;
                } else {
                    DaysHost.Children.Add(new Border { MinWidth = 60, MinHeight = 60, Margin = new Thickness(2) });
                }
            }
        } else {
            // Months view
            DaysHost.Rows = 3;
            DaysHost.Columns = 4;

            ModeButton.Content = _baseDate.Year.ToString();

            // Month names come from the current culture. The array is zero-based, so month m is at
            // index m - 1.
            var info = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
            for (int m = 1; m <= 12; m++) {
                var cellDate = new DateTime(_baseDate.Year, m, 1);

                var monthButton = new Button {
                    Content = info.AbbreviatedMonthNames[m - 1],
                    Tag = cellDate,

                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    MinWidth = 80,
                    MinHeight = 60,
                    FontSize = 20,
                    FontWeight = FontWeight.Bold,
                    Margin = new Thickness(4)
                };

                monthButton.Classes.Add("calendar-button");
                monthButton.Background = DayBrush;

                // Only the year and month are compared, so the month that holds the selected day
                // is highlighted.
                if (Date != null && Date.Value.Year == cellDate.Year && Date.Value.Month == cellDate.Month) {
                    monthButton.Background = SelectedBrush;
                    monthButton.FontWeight = FontWeight.Bold;
                }

                monthButton.Click += MonthButton_Click;
                DaysHost.Children.Add(monthButton);
            }
        }
    }

    void MonthButton_Click(object? sender, RoutedEventArgs e) {
        if (sender is not Button btn) return;
        if (btn.Tag is DateTime dt) {
            // Clicking a month switches to daily view for that month
            _baseDate = new DateTime(dt.Year, dt.Month, 1);
            _mode = CalendarMode.Days;
            UpdateCalendar();
        }
    }

    void DayButton_Click(object? sender, RoutedEventArgs e) {
        if (sender is not Button btn) return;
        if (btn.Tag is DateTime dt) {
            // Setting Date runs the change handler, which rebuilds the grid with the new selection
            // and raises DateChanged. The tag holds the date at midnight.
            Date = dt;
        }
    }
}
