/*
 * Wraps one ImageData as an entry in the duplicates view and supplies its display text: a compact
 * name, the unique-ID label, right-click menu captions and a tooltip shared by all entries. The
 * menu and keyboard handlers do not act on the image themselves. They check that the context
 * passed from the view is a DuplicateImage, then hand it, its ImageData or nothing to the owning
 * DuplicateLineViewModel. When the context is any other type, the call does nothing.
 */
using System;
using Caliburn.Micro;
using iXProcess.Project;

namespace iXProcess.UiInfo.UiDuplicates;

/// <summary>
/// (Part of chain) DuplicatesViewModel -> DuplicateImages -> DuplicateImage
/// </summary>
internal class DuplicateImage : PropertyChangedBase
{
    /// <summary>
    /// Static, so every instance's ToolTip returns this same text.
    /// </summary>
    private static string _toolTip = "Mission, Line, Pass. " + Environment.NewLine +
                                    "Click to see Image, Shift-Click to include, Shift-Alt - Click to clear" + Environment.NewLine +
                                    "If an image is selected, the keyboard can be used:" + Environment.NewLine +
                                    "<Enter> to include an image, <DEL> to clear";

    public string Name { get; }

    public string UniqueID => Image.UniqueID;

    public string UniqueIDText => "U:" + UniqueID;

    public ImageData Image { get; }

    // Variables used before deciding what to do with the duplicates
    private DuplicateLineViewModel _parent;

    public DuplicateImage(ImageData imageData, DuplicateLineViewModel parent)
    {
        Image = imageData;

        _parent = parent;

        // For example, MissionNo 3, LineNo 12, LinePass 1 and NumberInLine 40 give "M3 L12 P1
        // C40".
        Name = $"M{imageData.MissionNo} L{imageData.LineNo} P{imageData.LinePass} C{imageData.NumberInLine}";
    }

    /// <summary>
    /// Right click menu options for a duplicate image
    /// </summary>
    public string PopupMenuUseImageText => $"Include Image From Line {Image.LineNo} Pass {Image.LinePass}";
    public string PopupMenuUseLineText => $"Include All Images From Line {Image.LineNo} Pass {Image.LinePass}";
    public string PopupMenuSelectLineText => $"Show All Images From Line {Image.LineNo} Pass {Image.LinePass} On Map";
    public string PopupMenuShowInTreeViewText => $"Show Image From Line {Image.LineNo} Pass {Image.LinePass} in image tree";


    /// <summary>
    /// Forwards the image carried by the context, which need not be this instance.
    /// </summary>
    public void OnUseImage(object context)
    {
        if (context is DuplicateImage duplicate)
            _parent.OnUseImage(duplicate);
    }

    /// <summary>
    /// Takes no context and always forwards to the parent.
    /// </summary>
    public void OnUseNoImage()
    {
        _parent.OnUseNoImage();
    }

    public void OnUseLine(object context)
    {
        if (context is DuplicateImage duplicate)
            _parent.OnUseEntireLine(duplicate.Image);
    }

    public void OnSelectLine(object context)
    {
        if (context is DuplicateImage duplicate)
            _parent.OnSelectEntireLine(duplicate.Image);
    }

    public void OnShowImageInTreeView(object context)
    {
        // Only the context's type is checked; no image is passed on.
        if (context is DuplicateImage)
            _parent.ShowImageInTreeview();
    }

    public string ToolTip => _toolTip;
}
