using Avalonia;
using IxvaLix.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace Aurora;

public partial class GalleryView : BaseView
{
        public static readonly StyledProperty<string> CaptionProperty =
                AvaloniaProperty.Register<GalleryView, string>(nameof(Caption), string.Empty);

    public static readonly StyledProperty<string> DisplayMemberProperty =
        AvaloniaProperty.Register<GalleryView, string>(nameof(DisplayMember), null);

    public static readonly StyledProperty<IEnumerable> ItemsSourceProperty =
                AvaloniaProperty.Register<GalleryView, IEnumerable>(nameof(ItemsSource));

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

        public IEnumerable ItemsSource
	{
		get => GetValue(ItemsSourceProperty);
		set => SetValue(ItemsSourceProperty, value);
	}

	public GalleryView()
	{
		InitializeComponent();
		
		PropertyChanged += GalleryView_PropertyChanged;

        // Wire up item click event
        Gallery.ItemClick += Gallery_ItemClick;
        
        // Wire up close button
        HeaderBar.CloseClicked += HeaderBar_CloseClicked;
	}
	
	private void HeaderBar_CloseClicked(object? sender)
	{
		OnComplete(PageResult.Cancel);
	}
	
    private void Gallery_ItemClick(object? sender, IxvaLix.Controls.GalleryItemClickEventArgs e)
    {
        var item = e.Item;

        if (item is not null)
        {
            OnComplete(PageResult.Ok, item);
        }
    }

        private void GalleryView_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
                if (e.Property == CaptionProperty)
                {
                        HeaderBar.Caption = Caption ?? string.Empty;
                }
        }

        /// <summary>
        /// Loads gallery items from a DataTable, using the specified column as the display caption.
        /// </summary>
        /// <param name="caption">The caption to display in the gallery header.</param>
        /// <param name="displayMember">The column name to use for item captions. If empty, uses the row's ToString().</param>
        /// <param name="table">The DataTable containing the data.</param>
        public void LoadFromDataTable(string caption, string displayMember, DataTable table)
        {
                Caption = caption;
                DisplayMember = displayMember;

                var items = new List<GalleryItem>();

                // Validate the display member column exists if specified
                if (!string.IsNullOrEmpty(displayMember) && !table.Columns.Contains(displayMember))
                {
                        throw new ArgumentException($"Column '{displayMember}' does not exist in the DataTable.", nameof(displayMember));
                }

                foreach (DataRow row in table.Rows)
                {
                        string itemCaption;
                        
                        if (!string.IsNullOrEmpty(displayMember))
                        {
                                itemCaption = Convert.ToString(row[displayMember]) ?? string.Empty;
                        }
                        else
                        {
                                itemCaption = row.ToString() ?? string.Empty;
                        }

                        items.Add(new GalleryItem
                        {
                                Caption = itemCaption,
                                Value = row
                        });
                }

                ItemsSource = items;
        }

        /// <summary>
        /// Loads gallery items from a collection of objects, using the specified property
        /// on each item as the display caption.
        /// </summary>
        /// <param name="caption">The caption to display in the gallery header.</param>
        /// <param name="displayMember">The property name to use for item captions. If empty, uses ToString().</param>
        /// <param name="items">The collection to bind. Each element becomes one gallery tile.</param>
        public void LoadFromList<T>(string caption, string displayMember, IEnumerable<T>? items)
        {
                Caption = caption;
                DisplayMember = displayMember;

                var list = new List<GalleryItem>();

                PropertyInfo? propertyInfo = null;
                if (!string.IsNullOrEmpty(displayMember))
                {
                        propertyInfo = typeof(T).GetProperty(displayMember, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                        if (propertyInfo is null)
                                throw new ArgumentException($"Property '{displayMember}' does not exist on type '{typeof(T).Name}'.", nameof(displayMember));
                }

                if (items is not null)
                {
                        foreach (var item in items)
                        {
                                string itemCaption;
                                if (propertyInfo is not null)
                                        itemCaption = Convert.ToString(propertyInfo.GetValue(item)) ?? string.Empty;
                                else
                                        itemCaption = item?.ToString() ?? string.Empty;

                                list.Add(new GalleryItem
                                {
                                        Caption = itemCaption,
                                        Value = item
                                });
                        }
                }

                ItemsSource = list;
        }

        /// <summary>
        /// Loads gallery items from a list of objects, using the specified property as the display caption.
        /// </summary>
        /// <param name="caption">The caption to display in the gallery header.</param>
        /// <param name="displayMember">The property name to use for item captions. If empty, uses ToString().</param>
        /// <param name="items">The list of objects to load.</param>
        public void LoadFromList(string caption, string displayMember, List<object> items)
                => LoadFromList<object>(caption, displayMember, items);

        /// <summary>
        /// Loads gallery items with explicit captions and values (most flexible option).
        /// </summary>
        /// <param name="caption">The caption to display in the gallery header.</param>
        /// <param name="items">The list of GalleryItem objects with explicit captions and values.</param>
        public void LoadFromGalleryItems(string caption, IEnumerable<GalleryItem> items)
        {
                if (items is null)
                        throw new ArgumentNullException(nameof(items));

                Caption = caption;
                DisplayMember = null;

                ItemsSource = items as IList<GalleryItem> ?? new List<GalleryItem>(items);
        }
}
