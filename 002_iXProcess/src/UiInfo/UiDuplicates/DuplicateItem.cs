/*
 * A node in the duplicates tree: either a named grouping node with child items, or a leaf that
 * carries one ImageData. Include or exclude status is computed from the image's DuplicateState
 * rather than stored. Because of that, UpdateUI must be called after that state changes so that
 * bound views refresh.
 */
using System.Collections.ObjectModel;
using Caliburn.Micro;
using iXProcess.Project;

namespace iXProcess.UiInfo.UiDuplicates;

/// <summary>
/// A duplicate item is a node of the duplicates tree, optionally holding an image and child items
/// </summary>
internal class DuplicateItem : PropertyChangedBase
{
    public ObservableCollection<DuplicateItem> Children { get; } = new();

    // Manages expanded/collapsed state
    private bool _isExpanded = false;

    /// <summary>
    /// Group nodes rely on the defaults: UniqueID stays -1 and there is no image, so both status
    /// flags are false.
    /// </summary>
    public DuplicateItem(string name, int uniqueId = -1, ImageData? imageData = null)
    {
        Name = name;
        UniqueID = uniqueId;
        ImageData = imageData;
    }

    /// <summary>
    /// IsIncluded and IsExcluded raise no notifications of their own.
    /// </summary>
    public void UpdateUI()
    {
        NotifyOfPropertyChange(nameof(IsIncluded));
        NotifyOfPropertyChange(nameof(IsExcluded));
    }

    public string Name { get; set; }

    public bool IsExpanded
    {
        get => _isExpanded;
        set => Set(ref _isExpanded, value);
    }

    public int UniqueID { get; }

    public string UniqueIDText => "U:" + UniqueID;

    public ImageData? ImageData { get; }

    /// <summary>
    /// Any DuplicateState other than 1 or -1, such as 0, leaves both flags false.
    /// </summary>
    public bool IsIncluded => ImageData != null && ImageData.DuplicateState == 1;

    public bool IsExcluded => ImageData != null && ImageData.DuplicateState == -1;
}
