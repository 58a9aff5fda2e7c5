using IxvaLix.Controls;
using AuroraPlugin;
using System;
using System.Linq;

namespace Aurora;

public partial class AdminView : BaseView {
    public event EventHandler? CloseRequested;

    public IHostInterface? Host { get; set; }

    public AdminModes Mode { get; set; }

    public Guid ActiveControllerId { get; set; } = Guid.Empty;

    public AdminView() {
        InitializeComponent();

        AdminGrid.PageChanged += AdminGrid_PageChanged;
        AdminGrid.ItemClick += AdminGrid_ItemClick;

        AdminGrid.Spacing = 20;
    }

    private void AdminGrid_ItemClick(object? sender, GalleryItemClickEventArgs e) {
        // Ensure host is set
        if (Host == null) {
            throw new InvalidOperationException("Host has not been set on AdminView.");
        }

        // Invoke admin item
        if (e.Item?.Value is IAdminItem adminItem) {
            adminItem.Execute(Host);
        }
    }

    private void HeaderBar_CloseClicked(object sender) {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private void AdminGrid_PageChanged(object sender) {
        HeaderBar.Caption = GetGroupNameForCurrentPage() ?? string.Empty;
    }

    private string? GetGroupNameForCurrentPage() {
        var items = AdminGrid.CurrentPageItems;
        if (items == null) return null;

        return items
            .Where(i => i.IsVisible)
            .Select(i => i.Value)
            .OfType<IAdminItem>()
            .FirstOrDefault()?.Group;
    }

    /// <summary>
    /// Convenience overload using current properties.
    /// </summary>
    public void Refresh() {
        Refresh(Mode, ActiveControllerId);
    }

    public void Refresh(AdminModes mode, Guid activeControllerId) {
        // Store current context on view
        Mode = mode;
        ActiveControllerId = activeControllerId;

        // Reset items
        if (AdminGrid.Items == null) {
            AdminGrid.Items = [];
        } else {
            AdminGrid.Items.Clear();
        }
        var itemsPerPage = AdminGrid.Rows * AdminGrid.Columns;
        if (Host == null) {
            return;
        }

        // Filtering
        var adminItems = Host.PluginManager.AdminItems
            .Where(a => a.Mode == AdminModes.Both || a.Mode == mode)
            .Where(a => a.Controller == Guid.Empty || a.Controller == activeControllerId)
            .OrderBy(a => a.Group)
            .ThenBy(a => a.Name)
            .ToList();

        string? groupName;

        // Store current group name
        groupName = null;

        // Store current item count on page (used to add empty cells when group changes)
        int gridCells = 0;

        // Process plugin Admin items
        foreach (var srcAdminItem in adminItems) {
            // Check for start of new group
            if (groupName != srcAdminItem.Group) {
                // Fill to end of page with empty cells
                while (gridCells > 0 && gridCells < itemsPerPage) {
                    // Add empty item
                    AdminGrid.Items.Add(new GalleryItem { IsVisible = false });
                    gridCells++;
                }

                groupName = srcAdminItem.Group;

                // Reset item count
                gridCells = 0;
            }

            // Add this item
            var dstAdminItem = new GalleryItem {
                Caption = srcAdminItem.Name,
                Image = srcAdminItem.Image,
                Value = srcAdminItem,
                IsVisible = true
            };
            AdminGrid.Items.Add(dstAdminItem);
            gridCells++;

            // Check for start of new page
            if (gridCells == itemsPerPage) {
                // Start of new page
                gridCells = 0;
            }
        }

        // Fill to end of page with empty cells
        while (gridCells > 0 && gridCells < itemsPerPage) {
            // Add empty item
            AdminGrid.Items.Add(new GalleryItem { IsVisible = false });
            gridCells++;
        }

        AdminGrid.Refresh();

        // Go to page 1
        AdminGrid.SelectedPage = 1;

        HeaderBar.Caption = GetGroupNameForCurrentPage() ?? string.Empty;
    }
}
