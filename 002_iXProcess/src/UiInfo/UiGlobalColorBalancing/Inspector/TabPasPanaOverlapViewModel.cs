/*
 * Feeds an inspector tab that lays out, around the selected capture point, its three images keyed
 * L2, ND and R2 plus the overlap crops it shares with its front, back and side neighbours, each
 * with a caption and an optional histogram. Visibility, selection changes, resizing and the option
 * toggles all lead into LoadImageAndOverlaps. That method clears every slot, rebuilds the slots
 * from Inspector.CapturePointImageList, Inspector.Topology and Inspector.PreviewList, then raises
 * change notifications for the bound properties. Nothing is drawn until OnViewAvailable has stored
 * the view and its thirteen histogram canvases. The selected id comes from the inspector's
 * selection event, or from the first preview on refresh. Neighbour slots remember the line and
 * in-line number of the image they show, so a click can make that image the inspector's selection.
 */
using Caliburn.Micro;
using Emgu.CV;
using Emgu.CV.Structure;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using DalveRix.Logging;
using P1WindowsFoundation.Window;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;


namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    /// <summary>
    /// Each Image and ImageInfo slot property of this tab is reset to null and refilled on every
    /// load, so the tab keeps no image state beyond what the last load produced.
    /// </summary>
    class TabPasPanaOverlapViewModel : Tab
    {
        /// <summary>
        /// Set only in OnViewAvailable, together with the histogram canvases. While it is null,
        /// LoadImageAndOverlapsInternal returns at once, so no histogram is ever drawn onto an
        /// unassigned canvas.
        /// </summary>
        private TabPasPanaOverlapView _view;

        /// <summary>
        /// Registers four option menu entries whose shortcut letters C, S, L and R match the keys
        /// handled in OnPreviewKeyDown; the third argument matches the name of the property each
        /// one toggles.
        /// </summary>
        public TabPasPanaOverlapViewModel(string title, int no, InspectorViewModel inspector) : base(title, no, inspector)
        {
            AddOptionMenu("Show Color Histogram", "C", "ShowColorHistogram");
            AddOptionMenu("Show Score", "S", "ShowScore");
            AddOptionMenu("Large Images", "L", "ShowLargeImages");
            AddOptionMenu("Rotate Sidelaps", "R", "Rotate");
        }

        private string _selectedImageId;
        /// <summary>
        /// Line number and number-in-line of the neighbour image shown in each clickable slot, read
        /// by the OnClickedOther handlers. Null means the slot was empty on the last load, so a
        /// click on it does nothing.
        /// </summary>
        private Tuple<int, int> _otherFrontIndex;
        private Tuple<int, int> _otherBackIndex;
        private Tuple<int, int> _otherLeft0Index;
        private Tuple<int, int> _otherLeft1Index;
        private Tuple<int, int> _otherRight0Index;
        private Tuple<int, int> _otherRight1Index;
        /// <summary>
        /// Backing field of ShowColorHistogram; it is passed straight to
        /// PreviewHistogram.DrawHistogram as the last argument of every histogram call.
        /// </summary>
        private bool _showColorHistograms;
        private bool _showOtherOverlapImages;
        private bool _showLargeImages;
        private bool _showScore;

        /// <summary>
        /// Toggles the four options from single key presses and marks the event handled. Each
        /// toggle goes through the property setter, so it triggers a reload; Rotate reloads only
        /// when its value changes, which a toggle always does.
        /// </summary>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            bool control = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

            // With Shift or Ctrl held the key is left unhandled, so combinations such as Ctrl+C
            // reach other handlers instead of flipping an option here.
            if (shift || control)
            {
                return;
            }

            // Keys other than C, L, R and S fall through without setting Handled.
            switch (args.Key)
            {
                case Key.C:
                    ShowColorHistogram = !ShowColorHistogram;
                    args.Handled = true;
                    break;
                case Key.L:
                    ShowLargeImages = !ShowLargeImages;
                    args.Handled = true;
                    break;
                case Key.R:
                    Rotate = !Rotate;
                    args.Handled = true;
                    break;
                case Key.S:
                    ShowScore = !ShowScore;
                    args.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Reloads only while the tab is visible. When no image has been selected yet, it falls
        /// back to the key of the first entry in Inspector.PreviewList.
        /// </summary>
        public override void OnRefresh()
        {
            if (IsVisible)
            {
                if (string.IsNullOrEmpty(_selectedImageId))
                {
                    // On an empty PreviewList, ElementAtOrDefault returns a default pair whose Key
                    // is null, so the id stays empty and the load returns at its guard.
                    _selectedImageId = Inspector.PreviewList.ElementAtOrDefault(0).Key;
                }

                LoadImageAndOverlaps();
            }
        }

        /// <summary>
        /// Adopts the inspector's current selection, which already loads, and then subscribes so
        /// later selection changes reload this tab while it is shown. The trailing call loads once
        /// more after subscribing.
        /// </summary>
        protected override void OnVisible()
        {
            OnImageChanged(Inspector.SelectedImageId);
            Inspector.SelectedImageChanged += OnImageChanged;
            LoadImageAndOverlaps();
        }

        protected override void OnInvisible()
        {
            // Pairs with the subscription in OnVisible: a hidden tab does no image work on
            // selection changes, and showing it again does not subscribe twice.
            Inspector.SelectedImageChanged -= OnImageChanged;
        }

        /// <summary>
        /// Selection changes arrive as an image id. Storing the id before loading is what lets the
        /// guard in LoadImageAndOverlapsInternal pass.
        /// </summary>
        private void OnImageChanged(string imageId)
        {
            _selectedImageId = imageId;
            LoadImageAndOverlaps();
        }

        /// <summary>
        /// Called when the view is resized; the sender is not used and the whole tab is rebuilt so
        /// the images fit the new layout.
        /// </summary>
        public void OnSizeChanged(object sender)
        {
            LoadImageAndOverlaps();
        }

        /// <summary>
        /// Histogram area resizes rebuild everything as well, redrawing each histogram on its
        /// canvas.
        /// </summary>
        public void OnHistogramSizeChanged(object sender)
        {
            LoadImageAndOverlaps();
        }

        /// <summary>
        /// Captures the view and maps its thirteen histogram canvases to fixed slots that the load
        /// code addresses by index: 0-2 for L2, ND and R2; 3 and 12 for the front and back
        /// neighbours; 4-5 and 8-9 for neighbour sidelaps on the left and right; 6-7 and 10-11 for
        /// this point's own left and right sidelaps. Changing this mapping means changing every
        /// DrawHistogram index in the load.
        /// </summary>
        protected override void OnViewAvailable(object view)
        {
            if (view is TabPasPanaOverlapView tabPasPanaOverlapView)
            {
                _view = tabPasPanaOverlapView;
                _histogramCanvas[0] = tabPasPanaOverlapView.HistogramL2;
                _histogramCanvas[1] = tabPasPanaOverlapView.HistogramND;
                _histogramCanvas[2] = tabPasPanaOverlapView.HistogramR2;
                _histogramCanvas[3] = tabPasPanaOverlapView.HistogramOtherFront;
                _histogramCanvas[4] = tabPasPanaOverlapView.HistogramOtherLeft0;
                _histogramCanvas[5] = tabPasPanaOverlapView.HistogramOtherLeft1;
                _histogramCanvas[6] = tabPasPanaOverlapView.HistogramThisLeft0;
                _histogramCanvas[7] = tabPasPanaOverlapView.HistogramThisLeft1;
                _histogramCanvas[8] = tabPasPanaOverlapView.HistogramOtherRight0;
                _histogramCanvas[9] = tabPasPanaOverlapView.HistogramOtherRight1;
                _histogramCanvas[10] = tabPasPanaOverlapView.HistogramThisRight0;
                _histogramCanvas[11] = tabPasPanaOverlapView.HistogramThisRight1;
                _histogramCanvas[12] = tabPasPanaOverlapView.HistogramOtherBack;
                LoadImageAndOverlaps();
            }
        }

        /// <summary>
        /// Wraps each reload in a busy cursor that the using block releases even on failure.
        /// Exceptions raised inside the load are logged as warnings instead of propagating to the
        /// setters and event handlers that call this method.
        /// </summary>
        private void LoadImageAndOverlaps()
        {
            using (var uiBusyCursor = new UiBusyCursor())
            {
                try
                {
                    LoadImageAndOverlapsInternal();
                }
                catch (Exception e)
                {
                    // Only the exception message is logged, not its type or stack trace.
                    Logger.LogWarning($"Exception: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Builds the slots in a fixed order. First come the three capture-point images. Then the
        /// ND image's topology node is used to find the front, back and side neighbours and to crop
        /// each shared overlap from both sides. Finally the notifications, sizes and status line
        /// are updated. Which Left or Right slot a sidelap lands in depends on the node's
        /// IsLineFlownBackwards flag.
        /// </summary>
        private void LoadImageAndOverlapsInternal()
        {
            // Nothing can be shown before the view exists or an image is selected; returning here
            // leaves the previous slots untouched.
            if (_view == null || string.IsNullOrEmpty(_selectedImageId))
            {
                return;
            }

            var capturePointImageList = Inspector.CapturePointImageList;
            // With no capture-point images the status bar says so, and the existing slots are kept
            // as they were.
            if (capturePointImageList.Count == 0)
            {
                Inspector.Status = "No images";
                return;
            }

            // Every slot is cleared first, so a capture image or neighbour absent for this
            // selection ends up null. Its Show flag then hides that element once the notifications
            // below are raised.
            ImageL2 = null;
            ImageInfoL2 = null;
            ImageND = null;
            ImageInfoND = null;
            ImageR2 = null;
            ImageInfoR2 = null;
            ImageOtherFront = null;
            ImageInfoOtherFront = null;
            ImageOtherBack = null;
            ImageInfoOtherBack = null;
            ImageOtherLeft0 = null;
            ImageInfoOtherLeft0 = null;
            ImageOtherLeft1 = null;
            ImageInfoOtherLeft1 = null;
            ImageThisLeft0 = null;
            ImageInfoThisLeft0 = null;
            ImageThisLeft1 = null;
            ImageInfoThisLeft1 = null;
            ImageOtherRight0 = null;
            ImageInfoOtherRight0 = null;
            ImageOtherRight1 = null;
            ImageInfoOtherRight1 = null;
            ImageThisRight0 = null;
            ImageInfoThisRight0 = null;
            ImageThisRight1 = null;
            ImageInfoThisRight1 = null;

            // Clearing the neighbour indices keeps a click from jumping to a neighbour of the
            // previously selected image.
            _otherFrontIndex = null;
            _otherBackIndex = null;
            _otherLeft0Index = null;
            _otherLeft1Index = null;
            _otherRight0Index = null;
            _otherRight1Index = null;

            // Canvases are null until OnViewAvailable runs, hence the null-conditional. Each
            // DrawHistogram call below also passes clear: true.
            foreach (var canvas in _histogramCanvas)
            {
                canvas?.Children.Clear();
            }

            // Filled only from the ND entry; it is the key for the topology lookup that drives
            // every neighbour and sidelap slot.
            var imageId = "";

            // The L2, ND and R2 blocks are independent: any of the three keys may be absent, and
            // only its own slot stays empty. Their captions include the preview's gain via
            // GetImageInfoWithGain.
            if (capturePointImageList.TryGetValue("L2", out var preview))
            {
                // The displayed bitmap comes from the default GetImage call on the same entry
                // TryGetValue found.
                ImageL2 = capturePointImageList["L2"].GetImage().ToBitmapSource();
                ImageInfoL2 = GetImageInfoWithGain(preview.ImageData.NiceName, preview.AverageLuminosity, preview.MidToneLuminosity, preview.GetGain());

                if (ShowHistogram)
                {
                    // The histogram is drawn from a separate GetImage call with its own clip
                    // limit, not from the bitmap shown above it.
                    PreviewHistogram.DrawHistogram(_histogramCanvas[0], preview.GetImage(clipLimit: 255.5f), clear: true, _showColorHistograms);
                }
            }

            if (capturePointImageList.TryGetValue("ND", out preview))
            {
                // The topology lookup below uses this ND preview's UniqueID, so the neighbours
                // shown are the ND image's neighbours.
                imageId = preview.ImageData.UniqueID;
                ImageND = capturePointImageList["ND"].GetImage().ToBitmapSource();
                ImageInfoND = GetImageInfoWithGain(preview.ImageData.NiceName, preview.AverageLuminosity, preview.MidToneLuminosity, preview.GetGain());

                if (ShowHistogram)
                {
                    PreviewHistogram.DrawHistogram(_histogramCanvas[1], preview.GetImage(clipLimit: 255.5f), clear: true, _showColorHistograms);
                }
            }

            if (capturePointImageList.TryGetValue("R2", out preview))
            {
                ImageR2 = capturePointImageList["R2"].GetImage().ToBitmapSource();
                ImageInfoR2 = GetImageInfoWithGain(preview.ImageData.NiceName, preview.AverageLuminosity, preview.MidToneLuminosity, preview.GetGain());

                if (ShowHistogram)
                {
                    PreviewHistogram.DrawHistogram(_histogramCanvas[2], preview.GetImage(clipLimit: 255.5f), clear: true, _showColorHistograms);
                }
            }

            // imageNode stays in scope after this if, because it is an out variable declared in
            // the condition; the status text at the end relies on that. All neighbour and sidelap
            // work happens inside this block, so a failed lookup leaves those slots empty.
            if (Inspector.Topology.TryGetValue(imageId, out var imageNode))
            {
                // GetOtherImageNode yields the node on the far side of the front link. The slot is
                // filled only when that node exists and Inspector.PreviewList holds a non-null
                // preview for it; the `is { }` pattern is the null test.
                var otherImageNode = imageNode.Front?.GetOtherImageNode(imageNode);
                if (otherImageNode is not null && Inspector.PreviewList[otherImageNode.ImageData.UniqueID] is { } otherImage)
                {
                    // The crop is cut from the neighbour's own image with the overlap stored on
                    // the neighbour's Back link, not on this node's Front link. GetOverlapImage
                    // also returns the crop's average and midtone values for the caption.
                    var overlap = otherImageNode.Back.Overlap;
                    var overlapImage = otherImage.GetOverlapImage(overlap, out var average, out var midtones);
                    ImageOtherFront = overlapImage.ToBitmapSource();
                    ImageInfoOtherFront = GetImageInfo(otherImageNode.ImageData.NiceName, average, midtones, overlap.OverlapScore);

                    if (ShowHistogram)
                    {
                        PreviewHistogram.DrawHistogram(_histogramCanvas[3], overlapImage, true, _showColorHistograms);
                    }

                    // Remembered so OnClickedOtherFront can select this neighbour by line and
                    // position.
                    _otherFrontIndex = new Tuple<int, int>(otherImage.ImageData.LineNo, otherImage.ImageData.NoInLine);
                }

                // Mirrors the front case: the back neighbour is cropped with the overlap on its
                // Front link and shown in the OtherBack slot with histogram canvas 12.
                otherImageNode = imageNode.Back?.GetOtherImageNode(imageNode);
                if (otherImageNode is not null && Inspector.PreviewList[otherImageNode.ImageData.UniqueID] is { } otherImage2)
                {
                    var overlap = otherImageNode.Front.Overlap;
                    var overlapImage = otherImage2.GetOverlapImage(overlap, out var average, out var midtones);
                    ImageOtherBack = overlapImage.ToBitmapSource();
                    ImageInfoOtherBack = GetImageInfo(otherImageNode.ImageData.NiceName, average, midtones, overlap.OverlapScore);

                    if (ShowHistogram)
                    {
                        PreviewHistogram.DrawHistogram(_histogramCanvas[12], overlapImage, true, _showColorHistograms);
                    }

                    _otherBackIndex = new Tuple<int, int>(otherImage2.ImageData.LineNo, otherImage2.ImageData.NoInLine);
                }

                // Sidelaps differ from front and back: the image cropped is the overlap's ToImage,
                // and the overlap used is this node's own PreviousLine0 overlap. GetOtherImageNode
                // only serves as an existence check in these blocks.
                otherImageNode = imageNode.PreviousLine0?.GetOtherImageNode(imageNode);
                var otherImageData = imageNode.PreviousLine0?.Overlap?.ToImage; 

                // Both the neighbour node and the overlap's target image must exist, and a preview
                // must be found under that target's UniqueID.
                if (otherImageNode is not null && otherImageData is not null && Inspector.PreviewList[otherImageData.UniqueID] is { } otherImage3)
                {
                    var overlap = imageNode.PreviousLine0.Overlap;
                    var overlapImage = otherImage3.GetOverlapImage(overlap, out var average, out var midtones);

                    // With Rotate on, which is the default, each neighbour sidelap crop is turned
                    // 180 degrees with a black fill colour. This point's own sidelap crops further
                    // down are never rotated.
                    if (_rotate)
                    {
                        overlapImage = overlapImage.Rotate(180, new Bgr(0, 0, 0));
                    }

                    // Previous-line sidelaps go to the Left slots when the line is flown forward
                    // and to the Right slots when it is flown backwards; the NextLine blocks use
                    // the inverse. For example, a forward node shows PreviousLine0 in OtherLeft0
                    // and NextLine0 in OtherRight0, and a backward node shows the reverse.
                    if (!imageNode.IsLineFlownBackwards)
                    {
                        ImageOtherLeft0 = overlapImage.ToBitmapSource();
                        ImageInfoOtherLeft0 = GetImageInfo(otherImageData.NiceName, average, midtones, overlap.OverlapScore);

                        if (ShowHistogram)
                        {
                            PreviewHistogram.DrawHistogram(_histogramCanvas[4], overlapImage, true, _showColorHistograms);
                        }

                        _otherLeft0Index = new Tuple<int, int>(otherImage3.ImageData.LineNo, otherImage3.ImageData.NoInLine);
                    }
                    else
                    {
                        ImageOtherRight0 = overlapImage.ToBitmapSource();
                        ImageInfoOtherRight0 = GetImageInfo(otherImageData.NiceName, average, midtones, overlap.OverlapScore);

                        if (ShowHistogram)
                        {
                            PreviewHistogram.DrawHistogram(_histogramCanvas[8], overlapImage, true, _showColorHistograms);
                        }

                        _otherRight0Index = new Tuple<int, int>(otherImage3.ImageData.LineNo, otherImage3.ImageData.NoInLine);
                    }
                }

                // Same as the PreviousLine0 block for the second previous-line link, feeding the
                // Left1 or Right1 slot and canvas 5 or 9.
                otherImageNode = imageNode.PreviousLine1?.GetOtherImageNode(imageNode);
                otherImageData = imageNode.PreviousLine1?.Overlap?.ToImage;

                if (otherImageNode is not null && otherImageData is not null && Inspector.PreviewList[otherImageData.UniqueID] is { } otherImage4)
                {
                    var overlap = imageNode.PreviousLine1.Overlap;
                    var overlapImage = otherImage4.GetOverlapImage(overlap, out var average, out var midtones);

                    if (_rotate)
                    {
                        overlapImage = overlapImage.Rotate(180, new Bgr(0, 0, 0));
                    }

                    if (!imageNode.IsLineFlownBackwards)
                    {
                        ImageOtherLeft1 = overlapImage.ToBitmapSource();
                        ImageInfoOtherLeft1 = GetImageInfo(otherImageData.NiceName, average, midtones, overlap.OverlapScore);

                        if (ShowHistogram)
                        {
                            PreviewHistogram.DrawHistogram(_histogramCanvas[5], overlapImage, true, _showColorHistograms);
                        }

                        _otherLeft1Index = new Tuple<int, int>(otherImage4.ImageData.LineNo, otherImage4.ImageData.NoInLine);
                    }
                    else
                    {
                        ImageOtherRight1 = overlapImage.ToBitmapSource();
                        ImageInfoOtherRight1 = GetImageInfo(otherImageData.NiceName, average, midtones, overlap.OverlapScore);

                        if (ShowHistogram)
                        {
                            PreviewHistogram.DrawHistogram(_histogramCanvas[9], overlapImage, true, _showColorHistograms);
                        }

                        _otherRight1Index = new Tuple<int, int>(otherImage4.ImageData.LineNo, otherImage4.ImageData.NoInLine);
                    }
                }

                // Next-line links mirror the previous-line ones. Because the flight-direction flag
                // selects between them, each of the four Other sidelap slots is filled by at most
                // one block per load.
                otherImageNode = imageNode.NextLine0?.GetOtherImageNode(imageNode);
                otherImageData = imageNode.NextLine0?.Overlap?.ToImage;

                if (otherImageNode is not null && otherImageData is not null && Inspector.PreviewList[otherImageData.UniqueID] is { } otherImage5)
                {
                    var overlap = imageNode.NextLine0.Overlap;
                    var overlapImage = otherImage5.GetOverlapImage(overlap, out var average, out var midtones);

                    if (_rotate)
                    {
                        overlapImage = overlapImage.Rotate(180, new Bgr(0, 0, 0));
                    }

                    // Inverse of the previous-line test: a backward-flown line puts its next-line
                    // neighbour on the left.
                    if (imageNode.IsLineFlownBackwards)
                    {
                        ImageOtherLeft0 = overlapImage.ToBitmapSource();
                        ImageInfoOtherLeft0 = GetImageInfo(otherImageData.NiceName, average, midtones, overlap.OverlapScore);

                        if (ShowHistogram)
                        {
                            PreviewHistogram.DrawHistogram(_histogramCanvas[4], overlapImage, true, _showColorHistograms);
                        }

                        _otherLeft0Index = new Tuple<int, int>(otherImage5.ImageData.LineNo, otherImage5.ImageData.NoInLine);
                    }
                    else
                    {
                        ImageOtherRight0 = overlapImage.ToBitmapSource();
                        ImageInfoOtherRight0 = GetImageInfo(otherImageData.NiceName, average, midtones, overlap.OverlapScore);

                        if (ShowHistogram)
                        {
                            PreviewHistogram.DrawHistogram(_histogramCanvas[8], overlapImage, true, _showColorHistograms);
                        }

                        _otherRight0Index = new Tuple<int, int>(otherImage5.ImageData.LineNo, otherImage5.ImageData.NoInLine);
                    }
                }

                otherImageNode = imageNode.NextLine1?.GetOtherImageNode(imageNode);
                otherImageData = imageNode.NextLine1?.Overlap?.ToImage;

                if (otherImageNode is not null && otherImageData is not null && Inspector.PreviewList[otherImageData.UniqueID] is { } otherImage6)
                {
                    var overlap = imageNode.NextLine1.Overlap;
                    var overlapImage = otherImage6.GetOverlapImage(overlap, out var average, out var midtones);

                    if (_rotate)
                    {
                        overlapImage = overlapImage.Rotate(180, new Bgr(0, 0, 0));
                    }

                    if (imageNode.IsLineFlownBackwards)
                    {
                        ImageOtherLeft1 = overlapImage.ToBitmapSource();
                        ImageInfoOtherLeft1 = GetImageInfo(otherImageData.NiceName, average, midtones, overlap.OverlapScore);

                        if (ShowHistogram)
                        {
                            PreviewHistogram.DrawHistogram(_histogramCanvas[5], overlapImage, true, _showColorHistograms);
                        }

                        _otherLeft1Index = new Tuple<int, int>(otherImage6.ImageData.LineNo, otherImage6.ImageData.NoInLine);
                    }
                    else
                    {
                        ImageOtherRight1 = overlapImage.ToBitmapSource();
                        ImageInfoOtherRight1 = GetImageInfo(otherImageData.NiceName, average, midtones, overlap.OverlapScore);

                        if (ShowHistogram)
                        {
                            PreviewHistogram.DrawHistogram(_histogramCanvas[9], overlapImage, true, _showColorHistograms);
                        }

                        _otherRight1Index = new Tuple<int, int>(otherImage6.ImageData.LineNo, otherImage6.ImageData.NoInLine);
                    }
                }

                // This point's own half of each sidelap is cropped from one of its capture images:
                // the previous-line overlaps from L2 when flown forward and from R2 when flown
                // backwards. preview is reassigned here and later read by the status text.
                preview = capturePointImageList[imageNode.IsLineFlownBackwards ? "R2" : "L2"];

                // The crops use this node's PreviousLine overlaps directly, the same overlap
                // objects used for the neighbour crops above, so both halves of a sidelap are cut
                // by one overlap definition.
                if (preview != null)
                {
                    if (imageNode.PreviousLine0 != null)
                    {
                        var overlap = imageNode.PreviousLine0.Overlap;
                        var overlapImage = preview.GetOverlapImage(overlap, out var average, out var midtones);

                        // Left or Right placement follows the same flight-direction rule as the
                        // neighbour slots, with canvases 6-7 on the left and 10-11 on the right.
                        if (!imageNode.IsLineFlownBackwards)
                        {
                            ImageThisLeft0 = overlapImage.ToBitmapSource();
                            ImageInfoThisLeft0 = GetImageInfo(preview.ImageData.NiceName, average, midtones, overlap.OverlapScore);

                            if (ShowHistogram)
                            {
                                PreviewHistogram.DrawHistogram(_histogramCanvas[6], overlapImage, true, _showColorHistograms);
                            }
                        }
                        else
                        {
                            ImageThisRight0 = overlapImage.ToBitmapSource();
                            ImageInfoThisRight0 = GetImageInfo(preview.ImageData.NiceName, average, midtones, overlap.OverlapScore);

                            if (ShowHistogram)
                            {
                                PreviewHistogram.DrawHistogram(_histogramCanvas[10], overlapImage, true, _showColorHistograms);
                            }
                        }
                    }

                    // Second previous-line sidelap, following the same rules, lands in ThisLeft1
                    // or ThisRight1.
                    if (imageNode.PreviousLine1 != null)
                    {
                        var overlap = imageNode.PreviousLine1.Overlap;
                        var overlapImage = preview.GetOverlapImage(imageNode.PreviousLine1.Overlap, out var average, out var midtones);

                        if (!imageNode.IsLineFlownBackwards)
                        {
                            ImageThisLeft1 = overlapImage.ToBitmapSource();
                            ImageInfoThisLeft1 = GetImageInfo(preview.ImageData.NiceName, average, midtones, overlap.OverlapScore);

                            if (ShowHistogram)
                            {
                                PreviewHistogram.DrawHistogram(_histogramCanvas[7], overlapImage, true, _showColorHistograms);
                            }
                        }
                        else
                        {
                            ImageThisRight1 = overlapImage.ToBitmapSource();
                            ImageInfoThisRight1 = GetImageInfo(preview.ImageData.NiceName, average, midtones, overlap.OverlapScore);

                            if (ShowHistogram)
                            {
                                PreviewHistogram.DrawHistogram(_histogramCanvas[11], overlapImage, true, _showColorHistograms);
                            }
                        }
                    }
                }

                // Next-line overlaps are cropped from the opposite capture image: R2 when flown
                // forward and L2 when flown backwards. After this line, preview holds that image
                // for the status text.
                preview = capturePointImageList[imageNode.IsLineFlownBackwards ? "L2" : "R2"];

                if (preview != null)
                {
                    // Goes to ThisRight0 for a forward line and ThisLeft0 for a backward one, the
                    // mirror of the previous-line case.
                    if (imageNode.NextLine0 != null)
                    {
                        var overlap = imageNode.NextLine0.Overlap;
                        var overlapImage = preview.GetOverlapImage(imageNode.NextLine0.Overlap, out var average, out var midtones);

                        if (imageNode.IsLineFlownBackwards)
                        {
                            ImageThisLeft0 = overlapImage.ToBitmapSource();
                            ImageInfoThisLeft0 = GetImageInfo(preview.ImageData.NiceName, average, midtones, overlap.OverlapScore);

                            if (ShowHistogram)
                            {
                                PreviewHistogram.DrawHistogram(_histogramCanvas[6], overlapImage, true, _showColorHistograms);
                            }
                        }
                        else
                        {
                            ImageThisRight0 = overlapImage.ToBitmapSource();
                            ImageInfoThisRight0 = GetImageInfo(preview.ImageData.NiceName, average, midtones, overlap.OverlapScore);

                            if (ShowHistogram)
                            {
                                PreviewHistogram.DrawHistogram(_histogramCanvas[10], overlapImage, true, _showColorHistograms);
                            }
                        }
                    }

                    if (imageNode.NextLine1 != null)
                    {
                        var overlap = imageNode.NextLine1.Overlap;
                        var overlapImage = preview.GetOverlapImage(imageNode.NextLine1.Overlap, out var average, out var midtones);

                        if (imageNode.IsLineFlownBackwards)
                        {
                            ImageThisLeft1 = overlapImage.ToBitmapSource();
                            ImageInfoThisLeft1 = GetImageInfo(preview.ImageData.NiceName, average, midtones, overlap.OverlapScore);

                            if (ShowHistogram)
                            {
                                PreviewHistogram.DrawHistogram(_histogramCanvas[7], overlapImage, true, _showColorHistograms);
                            }
                        }
                        else
                        {
                            ImageThisRight1 = overlapImage.ToBitmapSource();
                            ImageInfoThisRight1 = GetImageInfo(preview.ImageData.NiceName, average, midtones, overlap.OverlapScore);

                            if (ShowHistogram)
                            {
                                PreviewHistogram.DrawHistogram(_histogramCanvas[11], overlapImage, true, _showColorHistograms);
                            }
                        }
                    }
                }

            }

            // The slots use auto-property private setters that raise nothing. Change notifications
            // for every value and for the derived Show flags are therefore raised here in one
            // batch, after all slots are final.
            NotifyOfPropertyChange(nameof(ImageL2));
            NotifyOfPropertyChange(nameof(ImageInfoL2));
            NotifyOfPropertyChange(nameof(ImageND));
            NotifyOfPropertyChange(nameof(ImageInfoND));
            NotifyOfPropertyChange(nameof(ImageR2));
            NotifyOfPropertyChange(nameof(ImageInfoR2));

            NotifyOfPropertyChange(nameof(ImageOtherFront));
            NotifyOfPropertyChange(nameof(ImageOtherBack));
            NotifyOfPropertyChange(nameof(ImageInfoOtherFront));
            NotifyOfPropertyChange(nameof(ImageInfoOtherBack));
            NotifyOfPropertyChange(nameof(ImageOtherLeft0));
            NotifyOfPropertyChange(nameof(ImageInfoOtherLeft0));
            NotifyOfPropertyChange(nameof(ImageOtherLeft1));
            NotifyOfPropertyChange(nameof(ImageInfoOtherLeft1));
            NotifyOfPropertyChange(nameof(ImageInfoOtherFront));

            NotifyOfPropertyChange(nameof(ImageThisLeft0)); 
            NotifyOfPropertyChange(nameof(ImageInfoThisLeft0));
            NotifyOfPropertyChange(nameof(ImageThisLeft1));
            NotifyOfPropertyChange(nameof(ImageInfoThisLeft1));
           
            NotifyOfPropertyChange(nameof(ImageOtherRight0));
            NotifyOfPropertyChange(nameof(ImageInfoOtherRight0));
            NotifyOfPropertyChange(nameof(ImageOtherRight1));
            NotifyOfPropertyChange(nameof(ImageInfoOtherRight1));

            NotifyOfPropertyChange(nameof(ImageThisRight0));
            NotifyOfPropertyChange(nameof(ImageInfoThisRight0));
            NotifyOfPropertyChange(nameof(ImageThisRight1));
            NotifyOfPropertyChange(nameof(ImageInfoThisRight1));

            // Show flags are computed from the slots, so they need their own notifications for the
            // view to hide or reveal elements.
            NotifyOfPropertyChange(nameof(ShowImageL2));
            NotifyOfPropertyChange(nameof(ShowImageND));
            NotifyOfPropertyChange(nameof(ShowImageR2));

            NotifyOfPropertyChange(nameof(ShowImageOtherFront));
            NotifyOfPropertyChange(nameof(ShowImageInfoOtherFront));
            NotifyOfPropertyChange(nameof(ShowImageOtherBack));
            NotifyOfPropertyChange(nameof(ShowImageInfoOtherBack));
            NotifyOfPropertyChange(nameof(ShowImageOtherLeft0));
            NotifyOfPropertyChange(nameof(ShowImageInfoOtherLeft0));
            NotifyOfPropertyChange(nameof(ShowImageOtherLeft1));
            NotifyOfPropertyChange(nameof(ShowImageInfoOtherLeft1));

            NotifyOfPropertyChange(nameof(ShowImageThisLeft0));
            NotifyOfPropertyChange(nameof(ShowImageInfoThisLeft0));
            NotifyOfPropertyChange(nameof(ShowImageThisLeft1));
            NotifyOfPropertyChange(nameof(ShowImageInfoThisLeft1));

            NotifyOfPropertyChange(nameof(ShowImageOtherRight0));
            NotifyOfPropertyChange(nameof(ShowImageInfoOtherRight0));
            NotifyOfPropertyChange(nameof(ShowImageOtherRight1));
            NotifyOfPropertyChange(nameof(ShowImageInfoOtherRight1));

            NotifyOfPropertyChange(nameof(ShowImageThisRight0));
            NotifyOfPropertyChange(nameof(ShowImageInfoThisRight0));
            NotifyOfPropertyChange(nameof(ShowImageThisRight1));
            NotifyOfPropertyChange(nameof(ShowImageInfoThisRight1));

            // Display size is 200x150 normally. With large images it is 400x300, grown to at least
            // the ND image's pixel size: an ND of 640x480 gives 640x480, and one of 320x240 gives
            // 400x300. In large mode without an ND image the previous size is kept.
            var width = 200;
            var height = 150;

            if (ShowLargeImages)
            {
                width = 400;
                height = 300;

                if (ImageND is not null)
                {
                    // Math.Max makes the large size a floor rather than a cap, so a bigger ND
                    // image is shown at its native pixel size.
                    ImageHeight = Math.Max(ImageND.PixelHeight, height);
                    ImageWidth = Math.Max(ImageND.PixelWidth, width);
                }
            }
            else
            {
                ImageHeight = height;
                ImageWidth = width;
            }

            // Set only when a topology node and a preview are at hand. The message names the
            // preview's NiceName, then the flight direction and the IsLeftSideNext flag, e.g.
            // "Overlaps for X Forward Right is next".
            if (imageNode is not null && preview is not null)
            {
                var text = imageNode.IsLineFlownBackwards ? "Backward" : "Forward";
                var text2 = imageNode.IsLeftSideNext ? "Left is next" : "Right is next";
                Inspector.Status = $"Overlaps for {preview.ImageData.NiceName} {text} {text2}";
            }
        }

        public void OnClicked()
        {
        }

        public void OnClickedL2()
        {
        }

        public void OnClickedND()
        {
        }

        public void OnClickedR2()
        {
        }

        /// <summary>
        /// Makes the front neighbour the inspector's selection by its line and position; the
        /// handlers below do the same for their own slots. Does nothing when the last load left the
        /// slot empty.
        /// </summary>
        public void OnClickedOtherFront()
        {
            if (_otherFrontIndex != null)
            {
                var lineNo = _otherFrontIndex.Item1;
                var noInLine = _otherFrontIndex.Item2;
                Inspector.SetSelectedImage(lineNo, noInLine);
            }
        }

        public void OnClickedOtherBack()
        {
            if (_otherBackIndex != null)
            {
                var lineNo = _otherBackIndex.Item1;
                var noInLine = _otherBackIndex.Item2;
                Inspector.SetSelectedImage(lineNo, noInLine);
            }
        }

        public void OnClickedOtherLeft0()
        {
            if (_otherLeft0Index != null)
            {
                var lineNo = _otherLeft0Index.Item1;
                var noInLine = _otherLeft0Index.Item2;
                Inspector.SetSelectedImage(lineNo, noInLine);
            }
        }

        public void OnClickedOtherLeft1()
        {
            if (_otherLeft1Index != null)
            {
                var lineNo = _otherLeft1Index.Item1;
                var noInLine = _otherLeft1Index.Item2;
                Inspector.SetSelectedImage(lineNo, noInLine);
            }
        }

        public void OnClickedOtherRight0()
        {
            if (_otherRight0Index != null)
            {
                var lineNo = _otherRight0Index.Item1;
                var noInLine = _otherRight0Index.Item2;
                Inspector.SetSelectedImage(lineNo, noInLine);
            }
        }

        public void OnClickedOtherRight1()
        {
            if (_otherRight1Index != null)
            {
                var lineNo = _otherRight1Index.Item1;
                var noInLine = _otherRight1Index.Item2;
                Inspector.SetSelectedImage(lineNo, noInLine);
            }
        }

        /// <summary>
        /// Bound display slots, each image with its caption string. All of them are written only by
        /// LoadImageAndOverlapsInternal, which raises their notifications itself.
        /// </summary>
        public BitmapSource ImageL2 { get; private set; }
        public string ImageInfoL2 { get; private set; }
        public BitmapSource ImageND { get; private set; }
        public string ImageInfoND { get; private set; }
        public BitmapSource ImageR2 { get; private set; }
        public string ImageInfoR2 { get; private set; }
         public BitmapSource ImageOtherFront { get; private set; }
        public string ImageInfoOtherFront { get; private set; }
        public BitmapSource ImageOtherBack { get; private set; }
        public string ImageInfoOtherBack { get; private set; }
        public BitmapSource ImageOtherLeft0 { get; private set; }
        public string ImageInfoOtherLeft0 { get; private set; }
        public BitmapSource ImageOtherLeft1 { get; private set; }
        public string ImageInfoOtherLeft1 { get; private set; }
        public BitmapSource ImageThisLeft0 { get; private set; }
        public string ImageInfoThisLeft0 { get; private set; }
        public BitmapSource ImageThisLeft1 { get; private set; }
        public string ImageInfoThisLeft1 { get; private set; }
        public BitmapSource ImageOtherRight0 { get; private set; }
        public string ImageInfoOtherRight0 { get; private set; }
        public BitmapSource ImageOtherRight1 { get; private set; }
        public string ImageInfoOtherRight1 { get; private set; }
        public BitmapSource ImageThisRight0 { get; private set; }
        public string ImageInfoThisRight0 { get; private set; }
        public BitmapSource ImageThisRight1 { get; private set; }
        public string ImageInfoThisRight1 { get; private set; }

        /// <summary>
        /// Visibility flags derived from null checks on the slots. They hold no state, and the view
        /// learns of their changes only through the batch of notifications at the end of a load.
        /// </summary>
        public bool ShowImageL2 => ImageL2 is not null;
        public bool ShowImageND => ImageND is not null;
        public bool ShowImageR2 => ImageR2 is not null;
        public bool ShowImageOtherFront => ImageOtherFront is not null;
        public bool ShowImageInfoOtherFront => ImageInfoOtherFront is not null;
        public bool ShowImageOtherBack => ImageOtherBack is not null;
        public bool ShowImageInfoOtherBack => ImageInfoOtherBack is not null;
        public bool ShowImageOtherLeft0 => ImageOtherLeft0 is not null;
        public bool ShowImageInfoOtherLeft0 => ImageInfoOtherLeft0 is not null;
        public bool ShowImageOtherLeft1 => ImageOtherLeft1 is not null;
        public bool ShowImageInfoOtherLeft1 => ImageInfoOtherLeft1 is not null;


        public bool ShowImageThisLeft0 => ImageThisLeft0 is not null;
        public bool ShowImageInfoThisLeft0 => ImageInfoThisLeft0 is not null;
        public bool ShowImageThisLeft1 => ImageThisLeft1 is not null;
        public bool ShowImageInfoThisLeft1 => ImageInfoThisLeft1 is not null;

        public bool ShowImageOtherRight0 => ImageOtherRight0 is not null;
        public bool ShowImageInfoOtherRight0 => ImageInfoOtherRight0 is not null;
        public bool ShowImageOtherRight1 => ImageOtherRight1 is not null;
        public bool ShowImageInfoOtherRight1 => ImageInfoOtherRight1 is not null;

        public bool ShowImageThisRight0 => ImageThisRight0 is not null;
        public bool ShowImageInfoThisRight0 => ImageInfoThisRight0 is not null;
        public bool ShowImageThisRight1 => ImageThisRight1 is not null;
        public bool ShowImageInfoThisRight1 => ImageInfoThisRight1 is not null;

        /// <summary>
        /// Read-only views onto fixed slots 0-6 of _images and _imagesInfo; each Show flag is true
        /// when its slot holds a bitmap.
        /// </summary>
        public BitmapSource Images0 => _images[0];
        public bool ShowImages0 => Images0 is not null;

        public BitmapSource ImagesF => _images[1];
        public bool ShowImagesF => ImagesF is not null;

        public BitmapSource ImagesB => _images[2];
        public bool ShowImagesB => ImagesB is not null;

        public BitmapSource ImagesL0 => _images[3];
        public bool ShowImagesL0 => ImagesL0 is not null;

        public BitmapSource ImagesL1 => _images[4];
        public bool ShowImagesL1 => ImagesL1 is not null;

        public BitmapSource ImagesR0 => _images[5];
        public bool ShowImagesR0 => ImagesR0 is not null;

        public BitmapSource ImagesR1 => _images[6];
        public bool ShowImagesR1 => ImagesR1 is not null;

        public string ImagesInfo0 => _imagesInfo[0];
        public string ImagesInfoF => _imagesInfo[1];
        public string ImagesInfoB => _imagesInfo[2];
        public string ImagesInfoL0 => _imagesInfo[3];
        public string ImagesInfoL1 => _imagesInfo[4];
        public string ImagesInfoR0 => _imagesInfo[5];
        public string ImagesInfoR1 => _imagesInfo[6];

        /// <summary>
        /// Thirteen entries each. The canvases are assigned in OnViewAvailable and indexed by the
        /// fixed slot numbers used in the load.
        /// </summary>
        private Canvas[] _histogramCanvas = new Canvas[13];
        private BitmapSource[] _images = new BitmapSource[13];
        private string[] _imagesInfo = new string[13];

        /// <summary>
        /// Setting the width also notifies ImageBorderWidth, because the border is derived from it.
        /// The setter does not reload images.
        /// </summary>
        public int ImageWidth
        {
            get => _imageWidth;
            set
            {
                Set(ref _imageWidth, value);
                NotifyOfPropertyChange(nameof(ImageBorderWidth));
            }
        }
        /// <summary>
        /// These defaults apply until the first load sets the size, which is 200x150 unless large
        /// images are on.
        /// </summary>
        private int _imageWidth = 400;

        public int ImageHeight
        {
            get => _imageHeight;
            set
            {
                Set(ref _imageHeight, value);
                NotifyOfPropertyChange(nameof(ImageBorderHeight));
            }
        }
        private int _imageHeight = 300;

        /// <summary>
        /// Borders are two pixels larger than the image in each direction, e.g. 400x300 gives
        /// 402x302.
        /// </summary>
        public int ImageBorderHeight => ImageHeight + 2;
        public int ImageBorderWidth => ImageWidth + 2;

        /// <summary>
        /// Exposed for binding; changing it does not trigger a reload by itself.
        /// </summary>
        public int HistogramHeight
        {
            get => _histogramHeight;
            set => Set(ref _histogramHeight, value);
        }
        private int _histogramHeight = 45;

        /// <summary>
        /// Controls whether any histogram is drawn. The canvases are still cleared on each load, so
        /// turning this off empties them on the reload it triggers.
        /// </summary>
        public bool ShowHistogram
        {
            get => _showHistogram;
            set
            {
                Set(ref _showHistogram, value);
                LoadImageAndOverlaps();
            }
        }
        private bool _showHistogram = true;

        /// <summary>
        /// Passed to DrawHistogram as its last argument; the C key toggles it.
        /// </summary>
        public bool ShowColorHistogram
        {
            get => _showColorHistograms;
            set
            {
                Set(ref _showColorHistograms, value);
                LoadImageAndOverlaps();
            }
        }
        /// <summary>
        /// From here down, each setter triggers a full reload, since every histogram, crop and
        /// caption depends on the options at load time.
        /// </summary>
        public bool ShowBothHistogram
        {
            get => _showBothHistograms;
            set
            {
                Set(ref _showBothHistograms, value);
                LoadImageAndOverlaps();
            }
        }
        private bool _showBothHistograms = true;

        /// <summary>
        /// The status text is set after the reload, so it replaces the status the load just wrote.
        /// </summary>
        public bool ShowOtherOverlap
        {
            get => _showOtherOverlapImages;
            set
            {
                Set(ref _showOtherOverlapImages, value);
                LoadImageAndOverlaps();
                Inspector.Status = _showOtherOverlapImages ? "Other overlap" : "This overlap";
            }
        }

        public bool ShowLargeImages
        {
            get => _showLargeImages;
            set
            {
                Set(ref _showLargeImages, value);
                LoadImageAndOverlaps();
            }
        }

        /// <summary>
        /// Unlike the other toggles, this one reloads only when the value actually changes, as
        /// reported by Set.
        /// </summary>
        public bool Rotate
        {
            get => _rotate;
            set
            {
                if (Set(ref _rotate, value))
                {
                    LoadImageAndOverlaps();
                }
            }
        }
        /// <summary>
        /// Rotation of neighbour sidelap crops is on by default.
        /// </summary>
        private bool _rotate = true;

        /// <summary>
        /// Affects only captions built by GetImageInfo; the capture-image captions that carry the
        /// gain never show a score.
        /// </summary>
        public bool ShowScore
        {
            get => _showScore;
            set
            {
                Set(ref _showScore, value);
                LoadImageAndOverlaps();
            }
        }

        /// <summary>
        /// Builds the two-line caption for overlap crops: the name with an optional score, then the
        /// average and midtone values to two decimals. A score of exactly 0 is treated as absent,
        /// and 0 is also the default when no score is passed.
        /// </summary>
        private string GetImageInfo(string name, double average, double midtones, double score = 0)
        {
            // For example, name N, score 12.34, average 0.456 and midtones 0.5 with ShowScore on
            // give "N Score:12.3" and then "a:0.46 m:0.50". The numbers use the current culture's
            // decimal separator.
            var scoreDescription = ShowScore && score != 0 ? $" Score:{score:F1}" : "";
            return $"{name}{scoreDescription}\na:{average:F2} m:{midtones:F2}";
        }

        /// <summary>
        /// Caption for the L2, ND and R2 images: the gain is always printed with two decimals, so a
        /// gain of 1.5 gives "Gain:1.50", and no score appears. Being internal static, it depends
        /// on no tab state.
        /// </summary>
        internal static string GetImageInfoWithGain(string name, double average, double midtones, double gain = 0)
        {
            return $"{name} Gain:{gain:F2}\na:{average:F2} m:{midtones:F2}";
        }
    }
}
