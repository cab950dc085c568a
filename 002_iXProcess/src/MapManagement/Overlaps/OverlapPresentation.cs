/*
 * Draws one overlap as child polygons: the from-image footprint in green, footprints of the other
 * images in red, and the overlap area in blue. For a sidelap, it draws the image of each member
 * overlap that is not the shared from-image, plus the sidelap's own overlap polygons. The
 * presentation subscribes to the ShowOnlyOverlapPolygon event; when that flag is set, the
 * footprints are hidden and only the overlap polygons stay. Dispose ends the subscription.
 */
using System;
using SolviZa;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.Utils;
using DalveRix.DataEvents;
using DalveRix.Logging;
using System.Windows.Threading;
using Caliburn.Micro;
using P1WindowsFoundation.KeyboardManager;
using Color = SolviZa.Color;
using static SolviZa.BasicFill;
using static SolviZa.Primitive;

namespace iXProcess.MapManagement.Overlaps
{
    /// <summary>
    /// OverlapPresentationBase implements a basic overlap presentation, visualizing the overlap's two images, without "relevant images".
    /// </summary>
    class OverlapPresentation : OverlapPresentationBase, IDataEventHandler
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public OverlapPresentation(Overlap overlap, OverlapEventGroup overlapEventGroup, Dispatcher dispatcher)
            : base(overlap)
        {
            // The event group is stored first, because the subscription and ShowOnlyOverlapPolygon
            // at the end of the constructor both read it.
            _overlapEventGroup = overlapEventGroup;

            lock (this)
            {
                _polygonFrom = new GeoPolygon(overlap.FromImage.FootPrintCorners);

                _polygonFrom.PrimitiveColor = _fromBorderColor;
                _polygonFrom.FillColor = _fromFillColor;
                _polygonFrom.Fill = _lightStippleFill;
                add(_polygonFrom);

                // For each member of a sidelap, the image drawn in red is the one that is not this
                // overlap's from-image. Example: with members A→B and C→D and from-image A, A→B
                // gives B and C→D gives C.
                Sidelap sidelap = overlap as Sidelap;
                if (sidelap != null)
                {

                    foreach (var o in sidelap.Overlaps)
                    {
                        if (o.FromImage != overlap.FromImage)
                        {
                            GeoPolygon corners = new GeoPolygon(o.FromImage.FootPrintCorners);
                            corners.PrimitiveColor = _toBorderColor;
                            corners.FillColor = _toFillColor;
                            corners.Fill = _lightStippleFill;
                            _polygonsTo.Add(corners);
                            add(corners);
                        }
                        else if (o.ToImage != null)
                        {
                            GeoPolygon corners = new GeoPolygon(o.ToImage.FootPrintCorners);
                            corners.PrimitiveColor = _toBorderColor;
                            corners.FillColor = _toFillColor;
                            corners.Fill = _lightStippleFill;
                            _polygonsTo.Add(corners);
                            add(corners);
                        }
                    }

                    // The sidelap's own polygon objects are restyled in place and forced visible,
                    // so these colours also reach any other holder of the same polygons.
                    foreach (GeoPolygon corners in sidelap.OverlapPolygons)
                    {
                        corners.PrimitiveColor = _overlapBorderColor;
                        corners.FillColor = _overlapFillColor;
                        corners.Fill = _lightStippleFill;
                        corners.Visibility = true;
                        _polygonsCorners.Add(corners);
                        add(corners);
                    }

                }
                else
                {
                    // A plain overlap has at most one other image; a null ToImage leaves only the
                    // green footprint.
                    if (overlap.ToImage != null)
                    {
                        GeoPolygon corners = new GeoPolygon(overlap.ToImage.FootPrintCorners);
                        corners.PrimitiveColor = _toBorderColor;
                        corners.FillColor = _toFillColor;
                        corners.Fill = _lightStippleFill;
                        _polygonsTo.Add(corners);
                        add(corners);
                    }
                }
            }

            // The overlap's own polygon is added for both kinds of overlap. For a sidelap it comes
            // after the sidelap polygons, so PolygonCorners returns the first sidelap polygon.
            if (overlap.OverlapPolygon != null)
            {
                GeoPolygon corners = overlap.OverlapPolygon;
                corners.PrimitiveColor = _overlapBorderColor;
                corners.FillColor = _overlapFillColor;
                corners.Fill = _lightStippleFill;
                _polygonsCorners.Add(corners);
                add(corners);
            }

            // Events reach HandleDataEvent through the given dispatcher at Normal priority, under
            // client id 0.
            _dataEventDispatcher = new DataEventDispatcher(this, dispatcher, DispatcherPriority.Normal);
            kEventSubscriptionKey = _overlapEventGroup.ShowOnlyOverlapPolygon.Subscribe(_dataEventDispatcher, 0);
            // The current flag is applied once here, so a new presentation matches the setting
            // without waiting for the next event.
            ShowOnlyOverlapPolygon(null);
        }

        /// <summary>
        /// Handle data event
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            // Only client id 0, the id used for the ShowOnlyOverlapPolygon subscription, is acted
            // on.
            if (clientId == 0)
            {
                ShowOnlyOverlapPolygon(dataEvent);
            }
        }

        /// <summary>
        /// Show or hide the images' footprints, leaving only the overlap polygons when requested
        /// </summary>
        private void ShowOnlyOverlapPolygon(DataEventBase dataEventBase = null)
        {
            // The flag is read from the event group, not from the event, so the null passed by the
            // constructor works the same way.
            var show = _overlapEventGroup.ShowOnlyOverlapPolygon.Data;


            foreach (var p in _polygonsTo)
            {
                p.Visibility = !show;
            }
            _polygonFrom.Visibility = !show;
        }


        /// <summary>
        /// Dispose function
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The subscription is removed first, so no later event tries to change polygons of a
            // disposed presentation.
            _overlapEventGroup.ShowOnlyOverlapPolygon.Unsubscribe(kEventSubscriptionKey);
            base.Dispose(disposing);
        }

        private OverlapEventGroup _overlapEventGroup;
        private DataEventDispatcher _dataEventDispatcher;
        private int kEventSubscriptionKey;
    }
}
