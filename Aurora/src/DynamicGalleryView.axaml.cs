/*
 * Shows one of two nested views, a tile gallery or a type-to-filter pick list, over the same rows
 * and forwards whichever one completes as this view's own result. The choice comes from Mode,
 * Threshold and the loaded item count, and it is made again from the stored source whenever Mode
 * or Threshold changes after a load. Caption is pushed to both children. Entry is kept in step
 * with the pick list in both directions. A Load method must run before Mode or Threshold changes
 * have any effect.
 */
using Avalonia;
using Avalonia.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Aurora;

public partial class DynamicGalleryView : BaseView
{
        /// <summary>
        /// Defaults to Auto, so the item count decides the view unless a fixed mode is set.
        /// </summary>
        public static readonly StyledProperty<IxvaLix.Controls.DynamicGalleryMode> ModeProperty =
                AvaloniaProperty.Register<DynamicGalleryView, IxvaLix.Controls.DynamicGalleryMode>(
                        nameof(Mode), IxvaLix.Controls.DynamicGalleryMode.Auto);

        /// <summary>
        /// With the default of 0, Auto mode always shows the gallery.
        /// </summary>
        public static readonly StyledProperty<int> ThresholdProperty =
                AvaloniaProperty.Register<DynamicGalleryView, int>(nameof(Threshold), 0);

        public static readonly StyledProperty<string> CaptionProperty =
                AvaloniaProperty.Register<DynamicGalleryView, string>(nameof(Caption), string.Empty);

        public static readonly StyledProperty<string> DisplayMemberProperty =
                AvaloniaProperty.Register<DynamicGalleryView, string>(nameof(DisplayMember), null);

        public static readonly StyledProperty<string> EntryProperty =
                AvaloniaProperty.Register<DynamicGalleryView, string>(nameof(Entry), string.Empty);

        /// <summary>
        /// Auto / Gallery / PickList — Auto picks PickList when item count exceeds <see cref="Threshold"/>.
        /// </summary>
        public IxvaLix.Controls.DynamicGalleryMode Mode
        {
                get => GetValue(ModeProperty);
                set => SetValue(ModeProperty, value);
        }

        /// <summary>Item count above which the type-to-filter list is used. 0 = always gallery.</summary>
        public int Threshold
        {
                get => GetValue(ThresholdProperty);
                set => SetValue(ThresholdProperty, value);
        }

        public string Caption
        {
                get => GetValue(CaptionProperty);
                set => SetValue(CaptionProperty, value);
        }

        public string DisplayMember
        {
                get => GetValue(DisplayMemberProperty);
                set => SetValue(DisplayMemberProperty, value);
        }

        public string Entry
        {
                get => GetValue(EntryProperty);
                set => SetValue(EntryProperty, value);
        }

        /// <summary>
        /// At most one of these two fields is non-null; each load clears the other.
        /// </summary>
        private DataTable? _dataTableSource;
        private List<object>? _listSource;
        /// <summary>
        /// Rebuilds a list load by enumerating the caller's original sequence again, not the
        /// materialized copy.
        /// </summary>
        private Action? _reloadList;

        public DynamicGalleryView()
        {
                InitializeComponent();
                GalleryView.Complete += ChildComplete;
                PickListView.Complete += ChildComplete;
                PropertyChanged += DynamicGalleryView_PropertyChanged;
                // Listen for Entry changes made in the pick list (e.g., user typing) and propagate.
                PickListView.PropertyChanged += PickListView_PropertyChanged;
        }

        /// <summary>
        /// Either child finishing ends this view with the same result and data, so the caller sees
        /// no difference between the two modes.
        /// </summary>
        private void ChildComplete(object? sender, PageCompletedEventArgs e)
        {
                OnComplete(e.Result, e.Data);
        }

        private void DynamicGalleryView_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
                if (e.Property == CaptionProperty)
                {
                        GalleryView.Caption = Caption ?? string.Empty;
                        PickListView.Caption = Caption ?? string.Empty;
                        return;
                }
                if (e.Property == EntryProperty)
                {
                        // Only the pick list has an entry field; the gallery ignores Entry.
                        PickListView.Entry = Entry ?? string.Empty;
                        return;
                }
                if (e.Property == ModeProperty || e.Property == ThresholdProperty)
                {
                        // Before any load there is nothing to rebuild, so changing Mode or
                        // Threshold in markup or at startup does nothing.
                        if (_dataTableSource != null || _listSource != null)
                                RebuildFromStoredSource();
                }
        }

        private void PickListView_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
                if (e.Property == PickListView.EntryProperty)
                {
                        var pickEntry = PickListView.Entry ?? string.Empty;
                        // Setting Entry pushes the same text back into the pick list through the
                        // handler above. The ordinal check stops that echo from writing Entry a
                        // second time.
                        if (!string.Equals(Entry, pickEntry, StringComparison.Ordinal))
                                Entry = pickEntry;
                }
        }

        /// <summary>
        /// Worked example: Auto with Threshold 10 gives a pick list for 11 items and a gallery for
        /// 10. A Threshold of zero or below always gives a gallery. A fixed mode ignores the count.
        /// </summary>
        private bool UsePickList(int itemCount)
        {
                if (Mode != IxvaLix.Controls.DynamicGalleryMode.Auto)
                        return Mode == IxvaLix.Controls.DynamicGalleryMode.PickList;
                if (Threshold <= 0)
                        return false;
                return itemCount > Threshold;
        }

        /// <summary>
        /// Loads rows from a DataTable. Picks Gallery or PickList based on Mode/Threshold at load time.
        /// </summary>
        public void LoadFromDataTable(string caption, string displayMember, DataTable table)
        {
                Caption = caption;
                DisplayMember = displayMember;
                // Clearing Entry also clears the pick list's filter text through the property
                // handler, so a reload starts unfiltered.
                Entry = string.Empty;
                _dataTableSource = table;
                _listSource = null;

                var count = table.Rows.Count;
                bool pick = UsePickList(count);
                // Only the visible child is loaded, so the hidden one keeps whatever rows it was
                // last given.
                ApplyMode(pick);

                if (pick)
                        PickListView.LoadFromDataTable(caption, displayMember, table);
                else
                        GalleryView.LoadFromDataTable(caption, displayMember, table);
        }

        /// <summary>
        /// Loads rows from an in-memory collection. Picks Gallery or PickList based on Mode/Threshold at load time.
        /// </summary>
        public void LoadFromList<T>(string caption, string displayMember, IEnumerable<T>? items)
        {
                Caption = caption;
                DisplayMember = displayMember;
                Entry = string.Empty;

                // The copy is used only for counting. The children receive the original items, so
                // a lazy sequence is enumerated more than once.
                var materialized = items?.Cast<object>().ToList() ?? new List<object>();
                _dataTableSource = null;
                _listSource = materialized;
                // The lambda reads Caption and DisplayMember when it runs, so a rebuild uses their
                // current values rather than the ones passed here.
                _reloadList = () => LoadFromList(Caption ?? string.Empty, DisplayMember ?? string.Empty, items);

                int count = materialized.Count;
                bool pick = UsePickList(count);
                ApplyMode(pick);

                if (pick)
                        PickListView.LoadFromList(caption, displayMember, items);
                else
                        GalleryView.LoadFromList(caption, displayMember, items);
        }

        /// <summary>Non-generic list helper matching Gallery/PickList signatures.</summary>
        public void LoadFromList(string caption, string displayMember, List<object>? items)
                => LoadFromList<object>(caption, displayMember, items);

        private void RebuildFromStoredSource()
        {
                if (_dataTableSource != null)
                {
                        // A rebuild goes through the full load, so it also resets Entry and
                        // discards any typed filter.
                        LoadFromDataTable(Caption ?? string.Empty, DisplayMember ?? string.Empty, _dataTableSource);
                        return;
                }
                if (_listSource != null)
                        _reloadList?.Invoke();
        }

        private void ApplyMode(bool usePickList)
        {
                // Exactly one child is visible at a time, and OnActivated relies on this to choose
                // which child gets focus.
                GalleryView.IsVisible = !usePickList;
                PickListView.IsVisible = usePickList;
        }

        public override void OnActivated()
        {
                // The posted callback checks visibility when it runs, so a mode switch made before
                // it executes still activates the correct child.
                base.OnActivated();
                // Delegate focus to the nested active view on the next frame — the view may not be fully
                // loaded at the time DynamicGalleryView is first activated, so we wait.
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                        if (GalleryView.IsVisible)
                                GalleryView.OnActivated();
                        else if (PickListView.IsVisible)
                                PickListView.OnActivated();
                }, Avalonia.Threading.DispatcherPriority.Input);
        }
}
