/*
 * Builds an inspector tab that shows the selected preview image next to crops of each region where
 * it overlaps a neighbouring image, with histograms and average (a) and mid-tone (m) luminosity
 * figures. Becoming visible, selection changes, view attachment, resizing and every option toggle
 * all lead to LoadImageAndOverlaps. That method rebuilds the shared slot arrays from scratch and
 * then raises change notifications for the bound properties. Slot 0 holds the selected image, and
 * slots 1 to 6 hold the Front, Back, PreviousLine0, PreviousLine1, NextLine0 and NextLine1
 * overlaps. A final pass stores each neighbour's preview and luminosity ratio so the click
 * handlers can move the inspector's selection there. Nothing is drawn until the view is attached,
 * because the histogram canvases come from it.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using EngineUtils;
using iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers;
using iXProcess.UiInfo.UiGlobalColorBalancing.PreviewAnalysis;
using DalveRix.Logging;
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    class TabOverlapViewModel : Tab
    {
        /// <summary>
        /// Set in OnViewAvailable; while it is null, LoadImageAndOverlaps returns at once.
        /// </summary>
        private TabOverlapView _view;

        /// <summary>
        /// Key into Inspector.PreviewList, taken from the inspector's selection event or, on
        /// refresh, defaulted to the first list entry.
        /// </summary>
        private string _selectedImageId;
        /// <summary>
        /// Neighbour previews for each connection, filled by GetLuminosity at the end of a load and
        /// read by the click handlers; a missing neighbour leaves its field null.
        /// </summary>
        private Preview _frontPreview;
        private Preview _backPreview;
        private Preview _left0Preview;
        private Preview _left1Preview;
        private Preview _right0Preview;
        private Preview _right1Preview;
        /// <summary>
        /// Ratio of neighbour luminosity to selected luminosity over their shared overlap; 1.0 is
        /// the neutral value, also used when there is no neighbour.
        /// </summary>
        private double _frontGain = 1.0;
        private double _backGain = 1.0;
        private double _left0Gain = 1.0;
        private double _left1Gain = 1.0;
        private double _right0Gain = 1.0;
        private double _right1Gain = 1.0;
        /// <summary>
        /// Preview matching _selectedImageId, resolved at the start of each load.
        /// </summary>
        private Preview _selectedPreview;

        /// <summary>
        /// Backing fields of the toggle properties at the bottom; a change made through a property
        /// triggers a full reload.
        /// </summary>
        bool _showColorHistograms = false;
        bool _showOtherOverlapImages = false;
        bool _showLargeImages = false;
        /// <summary>
        /// Parallel slot arrays: 0 = selected image, 1 = Front, 2 = Back, 3 = PreviousLine0, 4 =
        /// PreviousLine1, 5 = NextLine0, 6 = NextLine1; slots 7 to 12 are never filled or bound,
        /// and their canvases stay null.
        /// </summary>
        private Canvas[] _histogramCanvas = new Canvas[13];
        private System.Windows.Media.Imaging.BitmapSource[] _images = new System.Windows.Media.Imaging.BitmapSource[13];
        private string[] _imagesInfo = new string[13];

        /// <summary>
        /// Display size of every image slot; each load recomputes it, so these starting values
        /// apply only before the first load.
        /// </summary>
        private int _imageHeight = 300;
        private int _imageWidth = 400;
        private int _histogramHeight = 85;
        private bool _showHistogram = true;
        private bool _showBothHistograms = true;

        /// <summary>
        /// Each menu entry pairs a key letter with a property name; the letters match those handled
        /// in OnPreviewKeyDown, and the names match the toggle properties below.
        /// </summary>
        public TabOverlapViewModel(string title, int no, InspectorViewModel inspector) : base(title, no, inspector)
        {
            AddOptionMenu("Show Color Histogram", "C", "ShowColorHistogram");
            AddOptionMenu("Show Both Histograms", "B", "ShowBothHistogram");
            AddOptionMenu("Show Other Overlaps", "O", "ShowOtherOverlap");
            AddOptionMenu("Always Large Images", "L", "ShowLargeImages");
        }

        /// <summary>
        /// Each handled key flips a toggle through its property, so the setter reloads the
        /// overlaps; Handled stops the key from reaching other handlers, and all other keys pass
        /// through untouched.
        /// </summary>
        public override void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            if (args.Key == Key.B)
            {
                ShowBothHistogram = !ShowBothHistogram;
                args.Handled = true;
            }
            else if (args.Key == Key.O)
            {
                ShowOtherOverlap = !ShowOtherOverlap;
                args.Handled = true;
            }
            else if (args.Key == Key.C)
            {
                ShowColorHistogram = !ShowColorHistogram;
                args.Handled = true;
            }
            else if (args.Key == Key.L)
            {
                ShowLargeImages = !ShowLargeImages;
                args.Handled = true;
            }
        }

        /// <summary>
        /// Reloads only while the tab is visible; if no image has been chosen yet, it falls back to
        /// the key of the first preview-list entry.
        /// </summary>
        public override void OnRefresh()
        {
            if (IsVisible)
            {
                if (string.IsNullOrEmpty(_selectedImageId))
                    _selectedImageId = Inspector.PreviewList.ElementAtOrDefault(0).Key;
                LoadImageAndOverlaps();
            }
        }

        /// <summary>
        /// Syncs with the inspector's current selection before subscribing, so the tab opens on the
        /// image already chosen elsewhere; OnImageChanged reloads on its own, so the call below
        /// loads a second time.
        /// </summary>
        protected override void OnVisible()
        {
            OnImageChanged(Inspector.SelectedImageId);
            Inspector.SelectedImageChanged += OnImageChanged;
            LoadImageAndOverlaps();
        }

        /// <summary>
        /// Removing the handler added in OnVisible keeps repeated show/hide cycles from stacking
        /// subscriptions and stops a hidden tab from reloading on selection changes.
        /// </summary>
        protected override void OnInvisible()
        {
            Inspector.SelectedImageChanged -= OnImageChanged;
        }

        /// <summary>
        /// Invoked by the inspector's SelectedImageChanged event while the tab is visible, as well
        /// as directly from OnVisible.
        /// </summary>
        private void OnImageChanged(string imageId)
        {
            _selectedImageId = imageId;
            LoadImageAndOverlaps();
        }

        /// <summary>
        /// Rebuilds everything at the current settings; the sender is not used.
        /// </summary>
        public void OnSizeChanged(object sender)
        {
            LoadImageAndOverlaps();
        }

        /// <summary>
        /// Only a TabOverlapView is accepted. Canvases are mapped in the same slot order as the
        /// image arrays, so slot n's histogram goes with image n; the remaining canvas slots stay
        /// null.
        /// </summary>
        protected override void OnViewAvailable(object view)
        {
            if (view is TabOverlapView overlapView)
            {
                _view = overlapView;
                _histogramCanvas[0] = overlapView.Histogram0;
                _histogramCanvas[1] = overlapView.HistogramF;
                _histogramCanvas[2] = overlapView.HistogramB;
                _histogramCanvas[3] = overlapView.HistogramL0;
                _histogramCanvas[4] = overlapView.HistogramL1;
                _histogramCanvas[5] = overlapView.HistogramR0;
                _histogramCanvas[6] = overlapView.HistogramR1;
                LoadImageAndOverlaps();
            }
        }

        private void LoadImageAndOverlaps()
        {
            // Without a view there are no canvases to draw on, and without an id there is nothing
            // to look up.
            if (_view == null || string.IsNullOrEmpty(_selectedImageId))
                return;

            // When the id is not in the preview list, the method sets a status and returns before
            // clearing anything, so the previous images and histograms stay on screen.
            if (Inspector.PreviewList.TryGetValue(_selectedImageId, out Preview preview))
                _selectedPreview = preview;
            else
            {
                Inspector.Status = "Cannot load image";
                return;
            }

            // Info strings are reset to empty rather than null, so the += appends in the
            // both-histograms pass work even for slots no neighbour filled. Clearing every slot
            // also drops stale neighbours when the new image has fewer connections.
            for (int i = 0; i < _images.Length; i++)
            {
                _images[i] = null;
                _imagesInfo[i] = "";
            }
            // Null-conditional because only the first seven canvases are ever assigned.
            for (int i = 0; i < _histogramCanvas.Length; i++)
            {
                _histogramCanvas[i]?.Children.Clear();
            }

            // TryGetValue can succeed with a stored null; in that case only the cleared state is
            // published.
            if (_selectedPreview != null)
            {
                // The slot size below is taken from this converted bitmap; GetImage is called
                // again for the histogram.
                _images[0] = _selectedPreview.GetImage().ToBitmapSource();
                // Slot 0 label gives the name, current gain and the a and m figures to two
                // decimals, e.g. Gain=1.05 a:0.47 m:0.52.
                _imagesInfo[0] = $"{_selectedPreview.ImageData.NiceName} Gain={_selectedPreview.GetGain():F2} a:{_selectedPreview.AverageLuminosity:F2} m:{_selectedPreview.MidToneLuminosity:F2}";

                // Minimum slot size is 150x200, or 300x400 with ShowLargeImages. Example: a
                // 120x160 preview in small mode gives 150x200, while a 500x640 preview gives
                // 500x640 in either mode, since height and width are each maximised separately.
                int imageHeight = 150;
                int imageWidth = 200;
                if (ShowLargeImages) // larger
                {
                    imageHeight = 300;
                    imageWidth = 400;
                }
                // Assigning through the properties also raises the border-size notifications.
                ImageHeight = Math.Max(_images[0].PixelHeight, imageHeight);
                ImageWidth = Math.Max(_images[0].PixelWidth, imageWidth);

                // ShowHistogram gates only this slot-0 histogram; the overlap histograms below are
                // drawn regardless of it.
                if (ShowHistogram)
                {
                    PreviewHistogram.DrawHistogram(_histogramCanvas[0], _selectedPreview.GetImage(), true, _showColorHistograms);
                }

                // An image with no topology node shows only slot 0, and GetLuminosity is not run
                // for it.
                if (Inspector.Topology.TryGetValue(_selectedPreview.ImageData.UniqueID, out IImageNode topologyImage))
                {
                    int other = 0;
                    // Mode switch: with ShowOtherOverlap, each slot shows the neighbour's side of
                    // the overlap; otherwise it shows the selected image's side.
                    if (_showOtherOverlapImages)    // show the other image for comparison
                    {
                        // GetOtherImageNode gives the node at the far end of the connection. For
                        // the front and back slots, the neighbour's crop uses the neighbour's own
                        // opposite connection: its Back for our Front, its Front for our Back.
                        IImageNode image = topologyImage.Front?.GetOtherImageNode(topologyImage);
                        if (image != null)
                        {
                            // A stored null preview leaves this slot empty.
                            var otherPreview = Inspector.PreviewList[image.ImageData.UniqueID];
                            if (otherPreview != null)
                            {
                                other = 1;
                                // a and m are the luminosity figures of the neighbour's crop, so
                                // the label carries the neighbour's name.
                                var result = otherPreview.GetOverlapImage(image.Back.Overlap, out double a, out double m);
                                _images[other] = result.ToBitmapSource();
                                _imagesInfo[other] = $"{image.ImageData.NiceName} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, true, _showColorHistograms);
                            }
                        }
                        // Mirror of the front case: the Back neighbour is cropped with its Front
                        // connection's overlap.
                        image = topologyImage.Back?.GetOtherImageNode(topologyImage);
                        if (image != null)
                        {
                            var otherPreview = Inspector.PreviewList[image.ImageData.UniqueID];
                            if (otherPreview != null)
                            {
                                other = 2;
                                var result = otherPreview.GetOverlapImage(image.Front.Overlap, out double a, out double m);
                                _images[other] = result.ToBitmapSource();
                                _imagesInfo[other] = $"{image.ImageData.NiceName} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, true, _showColorHistograms);
                            }
                        }
                        // Line neighbours are cropped with the selected node's own connection
                        // overlap rather than one read from the neighbour.
                        image = topologyImage.PreviousLine0?.GetOtherImageNode(topologyImage);
                        if (image != null)
                        {
                            var otherPreview = Inspector.PreviewList[image.ImageData.UniqueID];
                            if (otherPreview != null)
                            {
                                other = 3;
                                var result = otherPreview.GetOverlapImage(topologyImage.PreviousLine0.Overlap, out double a, out double m);
                                _images[other] = result.ToBitmapSource();
                                _imagesInfo[other] = $"{image.ImageData.NiceName} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, true, _showColorHistograms);
                            }
                        }
                        image = topologyImage.PreviousLine1?.GetOtherImageNode(topologyImage);
                        if (image != null)
                        {
                            var otherPreview = Inspector.PreviewList[image.ImageData.UniqueID];
                            if (otherPreview != null)
                            {
                                other = 4;
                                var result = otherPreview.GetOverlapImage(topologyImage.PreviousLine1.Overlap, out double a, out double m);
                                _images[other] = result.ToBitmapSource();
                                _imagesInfo[other] = $"{image.ImageData.NiceName} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, true, _showColorHistograms);
                            }
                        }
                        image = topologyImage.NextLine0?.GetOtherImageNode(topologyImage);
                        if (image != null)
                        {
                            var otherPreview = Inspector.PreviewList[image.ImageData.UniqueID];
                            if (otherPreview != null)
                            {
                                other = 5;
                                var result = otherPreview.GetOverlapImage(topologyImage.NextLine0.Overlap, out double a, out double m);
                                _images[other] = result.ToBitmapSource();
                                _imagesInfo[other] = $"{image.ImageData.NiceName} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, true, _showColorHistograms);
                            }
                        }
                        image = topologyImage.NextLine1?.GetOtherImageNode(topologyImage);
                        if (image != null)
                        {
                            var otherPreview = Inspector.PreviewList[image.ImageData.UniqueID];
                            if (otherPreview != null)
                            {
                                other = 6;
                                var result = otherPreview.GetOverlapImage(topologyImage.NextLine1.Overlap, out double a, out double m);
                                _images[other] = result.ToBitmapSource();
                                _imagesInfo[other] = $"{image.ImageData.NiceName} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, true, _showColorHistograms);
                            }
                        }

                        // Draws the selected image's side of each overlap onto the same canvas as
                        // the neighbour's histogram, passing false where the neighbour drawing
                        // passed true, and appends the selected image's name and figures to the
                        // label, e.g. "neighbour a:0.48 m:0.51 - selected a:0.52 m:0.55". Each
                        // step depends only on the connection existing, not on whether the
                        // neighbour slot was filled.
                        if (_showBothHistograms)      // show other image overlaid on selected
                        {
                            string name = topologyImage.ImageData.NiceName;
                            if (topologyImage.Front != null)
                            {
                                other = 1;
                                var result = _selectedPreview.GetOverlapImage(topologyImage.Front.Overlap, out double a, out double m);
                                _imagesInfo[other] += $" - {name} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, false, _showColorHistograms);
                            }
                            if (topologyImage.Back != null)
                            {
                                other = 2;
                                var result = _selectedPreview.GetOverlapImage(topologyImage.Back.Overlap, out double a, out double m);
                                _imagesInfo[other] += $" - {name} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, false, _showColorHistograms);
                            }
                            if (topologyImage.PreviousLine0 != null)
                            {
                                other = 3;
                                var result = _selectedPreview.GetOverlapImage(topologyImage.PreviousLine0.Overlap, out double a, out double m);
                                _imagesInfo[other] += $" - {name} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, false, _showColorHistograms);
                            }
                            if (topologyImage.PreviousLine1 != null)
                            {
                                other = 4;
                                var result = _selectedPreview.GetOverlapImage(topologyImage.PreviousLine1.Overlap, out double a, out double m);
                                _imagesInfo[other] += $" - {name} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, false, _showColorHistograms);
                            }
                            if (topologyImage.NextLine0 != null)
                            {
                                other = 5;
                                var result = _selectedPreview.GetOverlapImage(topologyImage.NextLine0.Overlap, out double a, out double m);
                                _imagesInfo[other] += $" - {name} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, false, _showColorHistograms);
                            }
                            if (topologyImage.NextLine1 != null)
                            {
                                other = 6;
                                var result = _selectedPreview.GetOverlapImage(topologyImage.NextLine1.Overlap, out double a, out double m);
                                _imagesInfo[other] += $" - {name} a:{a:F2} m:{m:F2}";
                                PreviewHistogram.DrawHistogram(_histogramCanvas[other], result, false, _showColorHistograms);
                            }
                        }
                    }
                    else                            // show the overlap images
                    {
                        // Default mode: each slot shows the selected image's own crop of that
                        // overlap, labelled only with its figures, since the image is the selected
                        // one.
                        if (topologyImage.Front != null)
                        {
                            other = 1;
                            var result = _selectedPreview.GetOverlapImage(topologyImage.Front.Overlap, out double a, out double m);
                            _images[1] = result.ToBitmapSource();
                            _imagesInfo[1] = $"a:{a:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[1], result, true, _showColorHistograms);
                        }
                        if (topologyImage.Back != null)
                        {
                            other = 2;
                            var result = _selectedPreview.GetOverlapImage(topologyImage.Back.Overlap, out double a, out double m);
                            _images[2] = result.ToBitmapSource();
                            _imagesInfo[2] = $"a:{a:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[2], result, true, _showColorHistograms);
                        }
                        if (topologyImage.PreviousLine0 != null)
                        {
                            other = 3;
                            var result = _selectedPreview.GetOverlapImage(topologyImage.PreviousLine0.Overlap, out double a, out double m);
                            _images[3] = result.ToBitmapSource();
                            _imagesInfo[3] = $"a:{a:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[3], result, true, _showColorHistograms);
                        }
                        if (topologyImage.PreviousLine1 != null)
                        {
                            other = 4;
                            var result = _selectedPreview.GetOverlapImage(topologyImage.PreviousLine1.Overlap, out double a, out double m);
                            _images[4] = result.ToBitmapSource();
                            _imagesInfo[4] = $"a:{a:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[4], result, true, _showColorHistograms);
                        }
                        if (topologyImage.NextLine0 != null)
                        {
                            other = 5;
                            var result = _selectedPreview.GetOverlapImage(topologyImage.NextLine0.Overlap, out double a, out double m);
                            _images[5] = result.ToBitmapSource();
                            _imagesInfo[5] = $"a:{a:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[5], result, true, _showColorHistograms);
                        }
                        if (topologyImage.NextLine1 != null)
                        {
                            other = 6;
                            var result = _selectedPreview.GetOverlapImage(topologyImage.NextLine1.Overlap, out double a, out double m);
                            _images[6] = result.ToBitmapSource();
                            _imagesInfo[6] = $"a:{a:F2} m:{m:F2}";
                            PreviewHistogram.DrawHistogram(_histogramCanvas[6], result, true, _showColorHistograms);
                        }
                    }

                    // Runs in both display modes, so the click handlers see the neighbours of the
                    // current node; a missing connection yields a null preview and a gain of 1.
                    GetLuminosity(_selectedPreview, topologyImage.Front, topologyImage, out _frontPreview, out _frontGain);
                    GetLuminosity(_selectedPreview, topologyImage.Back, topologyImage, out _backPreview, out _backGain);
                    GetLuminosity(_selectedPreview, topologyImage.PreviousLine0, topologyImage, out _left0Preview, out _left0Gain);
                    GetLuminosity(_selectedPreview, topologyImage.PreviousLine1, topologyImage, out _left1Preview, out _left1Gain);
                    GetLuminosity(_selectedPreview, topologyImage.NextLine0, topologyImage, out _right0Preview, out _right0Gain);
                    GetLuminosity(_selectedPreview, topologyImage.NextLine1, topologyImage, out _right1Preview, out _right1Gain);
                }
            }

            // These names must match the read-only properties below. The slot arrays change
            // without any setter, so every slot property is announced after each rebuild.
            NotifyOfPropertyChange("ShowImages0");
            NotifyOfPropertyChange("Images0");
            NotifyOfPropertyChange("ImagesInfo0");
            NotifyOfPropertyChange("ShowImagesF");
            NotifyOfPropertyChange("ImagesF");
            NotifyOfPropertyChange("ImagesInfoF");
            NotifyOfPropertyChange("ShowImagesB");
            NotifyOfPropertyChange("ImagesB");
            NotifyOfPropertyChange("ImagesInfoB");
            NotifyOfPropertyChange("ShowImagesL0");
            NotifyOfPropertyChange("ImagesL0");
            NotifyOfPropertyChange("ImagesInfoL0");
            NotifyOfPropertyChange("ShowImagesL1");
            NotifyOfPropertyChange("ImagesL1");
            NotifyOfPropertyChange("ImagesInfoL1");
            NotifyOfPropertyChange("ShowImagesR0");
            NotifyOfPropertyChange("ImagesR0");
            NotifyOfPropertyChange("ImagesInfoR0");
            NotifyOfPropertyChange("ShowImagesR1");
            NotifyOfPropertyChange("ImagesR1");
            NotifyOfPropertyChange("ImagesInfoR1");
        }

        /// <summary>
        /// Computes the neighbour-to-selected luminosity ratio over one connection's overlap and
        /// returns a label with both values. The event flag chooses mid-tone (m) or average (a)
        /// figures. Example: neighbour m 0.60 and selected m 0.50 give a gain of 1.2. A selected
        /// figure of 0 yields infinity, or NaN when both are 0, rather than an exception.
        /// </summary>
        private string GetLuminosity(Preview preview, Connection connection, IImageNode thisImageNode, out Preview otherPreview, out double gain)
        {
            if (connection != null)
            {
                // Only the out values are used here; the crop itself is discarded.
                preview.GetOverlapImage(connection.Overlap, out double a, out double m);
                IImageNode otherImage = connection.GetOtherImageNode(thisImageNode);
                string name = otherImage.ImageData.NiceName;
                // A neighbour with no preview loaded, or a stored null, is treated like no connection.
                if (!Inspector.PreviewList.TryGetValue(otherImage.ImageData.UniqueID, out otherPreview) || otherPreview == null)
                {
                    otherPreview = null;
                    gain = 1;
                    return "";
                }
                otherPreview.GetOverlapImage(connection.Overlap, out double oa, out double om);
                if (Inspector.ColorBalancingEventGroup.EnableMidTonesDataEvent.Data)
                {
                    gain = om / m;
                    return $"{name} (m): {om:F2} {m:F2}";
                }
                else
                {
                    gain = oa / a;
                    return $"{name} (a): {oa:F2} {a:F2}";
                }
            }
            // No connection gives the same neutral result as a missing neighbour preview.
            otherPreview = null;
            gain = 1;
            return "";
        }

        private void OnMenuClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Logger.LogDebug("Menu clicked");
        }

        /// <summary>
        /// Selects the neighbour in the inspector by its line number and position in line; a null
        /// preview, meaning no connection or no loaded neighbour, makes the click do nothing.
        /// </summary>
        private void HandleImageClick(Preview preview, double gain)
        {
            if (preview == null)
                return;
            int line = preview.ImageData.LineNo;
            int no = preview.ImageData.NoInLine;
            Inspector.SetSelectedImage(line, no);
        }
        /// <summary>
        /// Left handlers use the PreviousLine neighbours and right handlers the NextLine
        /// neighbours, as GetLuminosity assigned them.
        /// </summary>
        public void OnClickedLeft0()
        {
            HandleImageClick(_left0Preview, _left0Gain);
        }

        public void OnClickedLeft1()
        {
            HandleImageClick(_left1Preview, _left1Gain);
        }

        public void OnClickedRight0()
        {
            HandleImageClick(_right0Preview, _right0Gain);
        }

        public void OnClickedRight1()
        {
            HandleImageClick(_right1Preview, _right1Gain);
        }

        public void OnClicked()
        {
        }

        public void OnClickedFront()
        {
            HandleImageClick(_frontPreview, _frontGain);
        }

        public void OnClickedBack()
        {
            HandleImageClick(_backPreview, _backGain);
        }

        /// <summary>
        /// Each Show flag is true only when its slot holds a bitmap, so the view can hide slots for
        /// absent connections.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource Images0 { get => _images[0]; }
        public bool ShowImages0 { get => Images0 != null; }

        public System.Windows.Media.Imaging.BitmapSource ImagesF { get => _images[1]; }
        public bool ShowImagesF { get => ImagesF != null; }

        public System.Windows.Media.Imaging.BitmapSource ImagesB { get => _images[2]; }
        public bool ShowImagesB { get => ImagesB != null; }

        public System.Windows.Media.Imaging.BitmapSource ImagesL0 { get => _images[3]; }
        public bool ShowImagesL0 { get => ImagesL0 != null; }

        public System.Windows.Media.Imaging.BitmapSource ImagesL1 { get => _images[4]; }
        public bool ShowImagesL1 { get => ImagesL1 != null; }

        public System.Windows.Media.Imaging.BitmapSource ImagesR0 { get => _images[5]; }
        public bool ShowImagesR0 { get => ImagesR0 != null; }

        public System.Windows.Media.Imaging.BitmapSource ImagesR1 { get => _images[6]; }
        public bool ShowImagesR1 { get => ImagesR1 != null; }

        /// <summary>
        /// Empty string rather than null for slots the current load did not fill.
        /// </summary>
        public string ImagesInfo0 { get => _imagesInfo[0]; }

        public string ImagesInfoF { get => _imagesInfo[1]; }

        public string ImagesInfoB { get => _imagesInfo[2]; }

        public string ImagesInfoL0 { get => _imagesInfo[3]; }

        public string ImagesInfoL1 { get => _imagesInfo[4]; }

        public string ImagesInfoR0 { get => _imagesInfo[5]; }

        public string ImagesInfoR1 { get => _imagesInfo[6]; }

        /// <summary>
        /// The border sizes are derived from these, so each setter also announces its border
        /// property.
        /// </summary>
        public int ImageWidth { get => _imageWidth; set { Set(ref _imageWidth, value); NotifyOfPropertyChange("ImageBorderWidth"); } }
        public int ImageHeight { get => _imageHeight; set { Set(ref _imageHeight, value); NotifyOfPropertyChange("ImageBorderHeight"); } }
        /// <summary>
        /// Two pixels larger than the image in each dimension; for example, a height of 300 gives
        /// 302.
        /// </summary>
        public int ImageBorderHeight { get => _imageHeight + 2; }
        public int ImageBorderWidth { get => _imageWidth + 2; }

        /// <summary>
        /// Only stored and notified; the loading code does not read it.
        /// </summary>
        public int HistogramHeight { get => _histogramHeight; set => Set(ref _histogramHeight, value); }

        /// <summary>
        /// Each toggle stores its value before reloading, so LoadImageAndOverlaps sees the new
        /// setting.
        /// </summary>
        public bool ShowHistogram { get => _showHistogram; set { Set(ref _showHistogram, value); LoadImageAndOverlaps(); } }
        public bool ShowColorHistogram { get => _showColorHistograms; set { Set(ref _showColorHistograms, value); LoadImageAndOverlaps(); } }
        public bool ShowBothHistogram { get => _showBothHistograms; set { Set(ref _showBothHistograms, value); LoadImageAndOverlaps(); } }
        /// <summary>
        /// Status is set after the reload, so it replaces any "Cannot load image" message that the
        /// reload just set.
        /// </summary>
        public bool ShowOtherOverlap { get => _showOtherOverlapImages; set { Set(ref _showOtherOverlapImages, value); LoadImageAndOverlaps(); Inspector.Status = _showOtherOverlapImages ? "Other overlap" : "This overlap"; } }
        public bool ShowLargeImages { get => _showLargeImages; set { Set(ref _showLargeImages, value); LoadImageAndOverlaps(); } }
    }
}
