/*
 * Draws one overlap as a set of styled polygons: the footprint of the capture point behind
 * FromImage, footprints for the other side, and overlap polygons. For a Sidelap, the constructor
 * takes the other side from its contained overlaps; for any other overlap, it takes it from
 * ToImage. Footprints come from the aggregated RGB or NIR data of each image's capture point. The
 * constructor then subscribes to the ShowOnlyOverlapPolygon event, so while that flag is set only
 * the overlap polygons stay visible; Dispose removes the subscription.
 */
using DalveRix.Logging;
using iXProcess.EventGroups;
using iXProcess.MapManagement.CapturePoints;
using iXProcess.Project;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using DalveRix.DataEvents;
using SolviZa;
using static iXProcess.MapManagement.CapturePoints.CapturePointPresentation;
using Caliburn.Micro;
using VelvaTo;
using P1WindowsFoundation.Window;
using iXProcess.Utils;
using VelvaTo.CameraSystem;

namespace iXProcess.MapManagement.Overlaps
{
    class CapturePointOverlapPresentation : OverlapPresentationBase, IDataEventHandler
    {
        OverlapEventGroup _overlapEventGroup;
        private DataEventDispatcher _dataEventDispatcher;
        /// <summary>
        /// Key returned by Subscribe, needed to unsubscribe in Dispose.
        /// </summary>
        private int kEventSubscriptionKey;

        public CapturePointOverlapPresentation(Overlap overlap, OverlapEventGroup overlapEventGroup, Dispatcher dispatcher, ImageFootprint footprintType = ImageFootprint.RgbOnly) : base(overlap)
        {
            _overlapEventGroup = overlapEventGroup;

            lock (this)
            {
                // Requires FromImage to be non-null with a PasPanaCapturePointPass parent;
                // otherwise the footprint lookup dereferences null.
                _polygonFrom = new GeoPolygon(this.GetPanaFootprint(overlap.FromImage, footprintType));
                _polygonFrom.PrimitiveColor = _fromBorderColor;
                _polygonFrom.FillColor = _fromFillColor;
                _polygonFrom.Fill = _lightStippleFill;
                
                add(_polygonFrom);
                
                if (overlap is Sidelap sidelap)
                {
                    foreach (var overlapsOverlap in sidelap.Overlaps)
                    {
                        //  Assume: Endlap.FromImage is always the same for a given endlap group, and is therfore represented by _polygonFrom.
                        if (overlapsOverlap.FromImage.Parent != overlap.FromImage.Parent)
                        {
                            // An inner overlap that starts at another capture point contributes
                            // that FromImage's footprint; one that starts at the same capture
                            // point contributes its ToImage instead, if it has one. For example,
                            // if the outer overlap starts at capture point A and the inner one at
                            // B, B's footprint is drawn.
                            var toPolygon = new GeoPolygon(this.GetPanaFootprint(overlapsOverlap.FromImage, footprintType));

                            toPolygon.PrimitiveColor = _toBorderColor;
                            toPolygon.FillColor = _toFillColor;
                            toPolygon.Fill = _lightStippleFill;

                            _polygonsTo.Add(toPolygon);
                            add(toPolygon);
                        }
                        else if (overlapsOverlap.ToImage != null)
                        {
                            var toPolygon = new GeoPolygon(this.GetPanaFootprint(overlapsOverlap.ToImage, footprintType));

                            toPolygon.PrimitiveColor = _toBorderColor;
                            toPolygon.FillColor = _toFillColor;
                            toPolygon.Fill = _lightStippleFill;

                            _polygonsTo.Add(toPolygon);
                            add(toPolygon);
                        } 
                    }

                    // The sidelap's own polygon objects are styled in place and added, so they are
                    // shared with the sidelap rather than rebuilt.
                    foreach(var overlapPolygon in sidelap.OverlapPolygons)
                    {
                        overlapPolygon.PrimitiveColor = _overlapBorderColor;
                        overlapPolygon.FillColor = _overlapFillColor;
                        overlapPolygon.Fill = _lightStippleFill;
                        // Made visible here because ShowOnlyOverlapPolygon never changes
                        // _polygonsCorners.
                        overlapPolygon.Visibility = true;
                        _polygonsCorners.Add(overlapPolygon);
                        add(overlapPolygon);
                    }
                
                }
                else if (overlap.ToImage != null)
                {
                    var toPolygon = new GeoPolygon(this.GetPanaFootprint(overlap.ToImage, footprintType));

                    toPolygon.PrimitiveColor = _toBorderColor;
                    toPolygon.FillColor = _toFillColor;
                    toPolygon.Fill = _lightStippleFill;

                    _polygonsTo.Add(toPolygon);
                    add(toPolygon);
                }
            }

            // Runs for sidelaps too, so a sidelap with its own OverlapPolygon gets this polygon in
            // addition to those above; it is looked up on the from capture point by the overlap's
            // Direction.
            if (overlap.FromImage != null && overlap.OverlapPolygon != null)
            {
                GeoPolygon overlapPolygon = GetCapturePoint(overlap.FromImage).GetOverlapPolygon(overlap.Direction);

                if (overlapPolygon != null)
                {
                    overlapPolygon.PrimitiveColor = _overlapBorderColor;
                    overlapPolygon.FillColor = _overlapFillColor;
                    overlapPolygon.Fill = _lightStippleFill;
                    _polygonsCorners.Add(overlapPolygon);
                    add(overlapPolygon);
                }
            }

            _dataEventDispatcher = new DataEventDispatcher(this, dispatcher);
            kEventSubscriptionKey = overlapEventGroup.ShowOnlyOverlapPolygon.Subscribe(_dataEventDispatcher);

            // Applies the flag's current value at once, so a new presentation matches the others
            // without waiting for the next event.
            ShowOnlyOverlapPolygon();
        }

        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Only client id 0 is acted on; other ids are ignored.
            if (clientId == 0)
            {
                ShowOnlyOverlapPolygon(dataEvent);
            }
        }

        void ShowOnlyOverlapPolygon(DataEventBase dataEventBase = null)
        {
            // True hides the from and to footprints and false shows them; the overlap polygons
            // keep their visibility either way.
            bool showOverlapPolygon = _overlapEventGroup.ShowOnlyOverlapPolygon.Data;

            foreach (var polygonTo in _polygonsTo)
            {
                polygonTo.Visibility = !showOverlapPolygon;
            }
            _polygonFrom.Visibility = !showOverlapPolygon;
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing first stops event callbacks from reaching a disposed presentation.
            _overlapEventGroup.ShowOnlyOverlapPolygon.Unsubscribe(kEventSubscriptionKey);

            base.Dispose(disposing);
        }

        List<GeoPoint> GetPanaFootprint(ImageData image, ImageFootprint footprintType)
        {
            var cp = GetCapturePoint(image);
            // RgbOnly selects the RGB footprint; any other mode selects the NIR one.
            return footprintType == ImageFootprint.RgbOnly ? cp.AggregatedRgbImageFootprint : cp.AggregatedNirImageFootprint;
        }

        /// <summary>
        /// The as-cast yields null when Parent is of another type.
        /// </summary>
        private PasPanaCapturePointPass GetCapturePoint(ImageData image) => image.Parent as PasPanaCapturePointPass;
    }
}
