/*
 * Draws image footprints on a map, one per capture, and also draws aggregated span polygons along
 * each flight line, both marked by whether captures are included in color balancing.
 * CreatePresentations stores the passes and groups them by line, except on threshold updates. It
 * then builds one presentation per capture and runs CreateAggregatedCapturePointPolygons. That
 * method tests each capture against the excluded areas, sets its blocking and inclusion flags, and
 * turns runs of captures into spans. Visibility of both kinds follows the SwitchPolygons filter
 * value ("Both", "Included" or "Excluded"), which is applied again whenever that event reaches the
 * dispatcher. A separate focus presentation can highlight a single capture.
 */
using EngineUtils;
using iXProcess.EventGroups;
using iXProcess.MapManagement.Overlaps;
using iXProcess.Project;
using iXProcess.UiMap.Managers;
using DalveRix.DataEvents;
using DalveRix.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace iXProcess.MapManagement.CapturePoints
{
	internal class CapturePointsLayer : SolviZa.PresentationLayer2D, IMapLayer, IDataEventHandler
	{
		private List<PasPanaCapturePointPass> _capturePoints = new List<PasPanaCapturePointPass>();
		/// <summary>
		/// Filled only by MapCapturePointsByLine, and the source that span building reads, so spans
		/// follow the most recent grouping rather than every later change to _capturePoints.
		/// </summary>
		private Dictionary<int, List<PasPanaCapturePointPass>> _capturePointsByLine = new Dictionary<int, List<PasPanaCapturePointPass>>();
		private List<ExcludedAreaColorBalancing> _excludedAreas = new List<ExcludedAreaColorBalancing>();
		/// <summary>
		/// Keyed by pass.Index, so each index has at most one footprint presentation.
		/// </summary>
		private Dictionary<int, CapturePointPresentation> _capturePointPresentations = new Dictionary<int, CapturePointPresentation>();
		private List<CapturePointSpanPresentation> _capturePointSpanPresentations = new List<CapturePointSpanPresentation>();
		private CapturePointPresentation _capturePointFocusPresentation = null;
		private CapturePointPresentation.ImageFootprint _footprintMode = CapturePointPresentation.ImageFootprint.RgbOnly;


		private DataEventDispatcher _dataEventDispatcher = null;
		/// <summary>
		/// Token returned by Subscribe, which Dispose passes back to Unsubscribe.
		/// </summary>
		private int kEventSubscriptionKey = 0;
		private ColorBalancingEventGroup _colorBalancingEventGroup;
		private CounterDataEvent _mapRendering;

		public string Title => "Image Footprints Layer";
		public SolviZa.DisplayObject DisplayObject => this;

		public CapturePointsLayer(Dispatcher dispatcher, ColorBalancingEventGroup colorBalancingEventGroup, CounterDataEvent mapRendering)
		{
			_colorBalancingEventGroup = colorBalancingEventGroup;
			_capturePointPresentations = new Dictionary<int, CapturePointPresentation>();
			_dataEventDispatcher = new DataEventDispatcher(this, dispatcher, DispatcherPriority.Send);
			// Subscribes with client id 0, the only id that HandleDataEvent acts on.
			kEventSubscriptionKey = _colorBalancingEventGroup.SwitchPolygons.Subscribe(_dataEventDispatcher, 0);
			_mapRendering = mapRendering;

			SwitchPolygons();
		}

		public void CreatePresentations(List<PasPanaCapturePointPass> includedCapturePoints, List<PasPanaCapturePointPass> excludedCapturePoints, List<ExcludedAreaColorBalancing> excludedAreas, bool isRgbCameraActive, bool isThresholdUpdate)
		{
			SetFootprintMode(isRgbCameraActive);
			ClearExistingPresentations();
			// When both lists are null, old footprints are removed, but _capturePoints, the line
			// grouping and the spans are left as they were.
			if (includedCapturePoints == null && excludedCapturePoints == null) return;

			_capturePoints.Clear();
			if (includedCapturePoints != null)
			{
				_capturePoints.AddRange(includedCapturePoints);
			}
			if (excludedCapturePoints != null)
			{
				_capturePoints.AddRange(excludedCapturePoints);
			}
			// On a threshold update the line grouping from the previous call is kept, and span
			// building reuses the pass objects stored there.
			if (!isThresholdUpdate)
			{
				MapCapturePointsByLine();
			}


			if (includedCapturePoints != null)
			{
				foreach(PasPanaCapturePointPass pass in includedCapturePoints)
				{
					CreatePresentation(pass);
				}
			}
			if (excludedCapturePoints != null)
			{
				foreach(PasPanaCapturePointPass pass in excludedCapturePoints)
				{
					CreatePresentation(pass);
				}
			}

			// Stores the caller's list itself, so the later AddExcludedArea and RemoveExcludedArea
			// calls change that same list.
			_excludedAreas = excludedAreas;
			// Runs last because span building sets IsIncludedInColorBalancing on each capture. The
			// per-capture presentations above are then refreshed with the new flags.
			CreateAggregatedCapturePointPolygons();
		}

		/// <summary>
		/// Rebuilds from the stored passes using the current _footprintMode, so call
		/// SetFootprintMode first if the camera has changed.
		/// </summary>
		public void RecreatePresentations()
		{
			ClearExistingPresentations();
			foreach(PasPanaCapturePointPass pass in _capturePoints)
			{
				CreatePresentation(pass);
			}
		}

		public void SetFootprintMode(bool isRgb)
		{
			_footprintMode = isRgb ? CapturePointPresentation.ImageFootprint.RgbOnly : CapturePointPresentation.ImageFootprint.NirOnly;
		}

		public void CreatePresentation(PasPanaCapturePointPass pass)
		{
			// A pass whose index already has a presentation is skipped, so a pass that appears in
			// both the included and the excluded list is drawn once.
			if (!_capturePointPresentations.ContainsKey(pass.Index))
			{
				CapturePointPresentation capPointPresentation = new CapturePointPresentation(pass, _footprintMode, false);
				// Visibility follows the current SwitchPolygons filter at creation time;
				// SwitchPolygons later refreshes these along with the spans.
				capPointPresentation.Visibility = IsVisible(pass.IsIncludedInColorBalancing);
				capPointPresentation.IsIncluded = pass.IsIncludedInColorBalancing;
				_capturePointPresentations.Add(pass.Index, capPointPresentation);
				add(capPointPresentation);
			}
		}

		private void CreateFocusedCapturePointPresentation(PasPanaCapturePointPass capPoint)
		{
			RemoveFocusedCapturePointPresentation();
			// The focus presentation is kept out of the dictionary and ignores the filter. Only
			// one exists at a time, because any earlier one is removed first.
			_capturePointFocusPresentation = new CapturePointPresentation(capPoint, _footprintMode, true);
			_capturePointFocusPresentation.Visibility = true;
			add(_capturePointFocusPresentation);
		}

		private void RemoveFocusedCapturePointPresentation()
		{
			if(_capturePointFocusPresentation != null)
			{
				_capturePointFocusPresentation.Visibility = false;
				remove(_capturePointFocusPresentation);
				_capturePointFocusPresentation = null;
			}
		}

		public void RecalculateFootprints()
		{
			foreach (var capturePoint in _capturePoints)
			{
				// Footprints must be regenerated before the rebuild, because span polygons are cut
				// from AggregatedRgbImageFootprint and AggregatedNirImageFootprint.
				capturePoint.CreateAggregatedImageFootprintPoints(true);
			}
			RecreatePresentations();
			CreateAggregatedCapturePointPolygons();
		}

		public void HandleDataEvent(int clientId, DataEventBase dataEvent)
		{
			if (clientId == 0)
			{
				SwitchPolygons();
			}
		}

		public void ShowPanaFocusedFootprint(string imageId, List<ImageData> workingSetImages)
		{
			if(imageId == "")
			{
				RemovePanaFocusedFootprint();
				return;
			}
			var imageData = workingSetImages.FirstOrDefault(i => i.UniqueID == imageId);
			if (imageData == null)
			{
				Logger.LogDebug("ShowPanaFocusedFootprint: imageData was not found in the WorkingSet!");
				RemovePanaFocusedFootprint();
				return;
			}
			var capturePoint = imageData.Parent as PasPanaCapturePointPass;
			// Unlike the two cases above, this one leaves any existing focus footprint in place.
			if (capturePoint == null)
			{
				Logger.LogDebug("ShowPanaFocusedFootprint: imageData.Parent is not a PasPanaCapturePointPass!");
				return;
			}
			CreateFocusedCapturePointPresentation(capturePoint);
		}

		public void RemovePanaFocusedFootprint()
		{
			RemoveFocusedCapturePointPresentation();
		}

		public void AddExcludedArea(ExcludedAreaColorBalancing excludedArea)
		{
			if (excludedArea == null) 
			{
				Logger.LogDebug("CapturePointsLayer.AddExcludedArea: excludedArea is null!");
				return;
			}
			_excludedAreas.Add(excludedArea);
			CreateAggregatedCapturePointPolygons();
		}

		public void RemoveExcludedArea(ExcludedAreaColorBalancing excludedArea)
		{
			if(excludedArea == null)
			{
				Logger.LogDebug("CapturePointsLayer.AddExcludedArea: excludedArea is null!");
				return;
			}
			_excludedAreas.Remove(excludedArea);
			CreateAggregatedCapturePointPolygons();
		}

		private bool IsVisible(bool isIncluded)
		{
			string switchPolygonsState = _colorBalancingEventGroup.SwitchPolygons.Data;
			if (switchPolygonsState == "Both")
			{
				return true;
			}
			else if (switchPolygonsState == "Included")
			{
				return isIncluded;
			}
			else if (switchPolygonsState == "Excluded")
			{
				return !isIncluded;
			}
			// Any other filter value shows the footprint.
			return true;
		}

		/// <summary>
		/// Changes span visibility and refreshes per-capture footprints. An unknown filter value
		/// leaves span visibility as it was, unlike IsVisible, which shows everything.
		/// </summary>
		private void SwitchPolygons()
		{
			string switchPolygonsState = _colorBalancingEventGroup.SwitchPolygons.Data;
			if (switchPolygonsState == "Both")
			{
				foreach(var colorBalancingAggregatedPolygon in _capturePointSpanPresentations)
				{
					colorBalancingAggregatedPolygon.Visibility = true;
				}
			}
			else if (switchPolygonsState == "Included")
			{
				foreach (var colorBalancingAggregatedPolygon in _capturePointSpanPresentations)
				{
					colorBalancingAggregatedPolygon.Visibility = colorBalancingAggregatedPolygon.IsIncluded;
				}
			}
			else if (switchPolygonsState == "Excluded")
			{
				foreach (var colorBalancingAggregatedPolygon in _capturePointSpanPresentations)
				{
					colorBalancingAggregatedPolygon.Visibility = !colorBalancingAggregatedPolygon.IsIncluded;
				}
			}
			UpdateCapturePointPresentationStates();
		}

		/// <summary>
		/// Only passes that have a presentation are updated. The inclusion flag is copied first, so
		/// it holds the value set by the latest span build.
		/// </summary>
		private void UpdateCapturePointPresentationStates()
		{
			if (_capturePointPresentations == null) return;
			foreach (PasPanaCapturePointPass pass in _capturePoints)
			{
				CapturePointPresentation presentation;
				if (_capturePointPresentations.TryGetValue(pass.Index, out presentation))
				{
					presentation.IsIncluded = pass.IsIncludedInColorBalancing;
					presentation.Visibility = IsVisible(pass.IsIncludedInColorBalancing);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Unsubscribing first stops filter events from reaching a layer that is being torn
			// down.
			_colorBalancingEventGroup.SwitchPolygons.Unsubscribe(kEventSubscriptionKey);
			ClearPresentations();
			// Setting the dictionary to null makes a second Dispose skip the loop in
			// ClearPresentations.
			_capturePointPresentations = null;
			base.Dispose(disposing);
		}

		private void ClearPresentations()
		{
			if (_capturePointPresentations != null)
			{
				foreach (CapturePointPresentation capPointPresentation in _capturePointPresentations.Values)
				{
					remove(capPointPresentation);
					capPointPresentation.Dispose();
				}
				_capturePointPresentations.Clear();
			}
		}

		private void MapCapturePointsByLine()
		{
			// Reassigns _capturePoints, so after grouping the stored order is the sorted one.
			_capturePoints = _capturePoints.OrderBy(p => p.ND.LineNumber).ThenBy(p => p.ND.ImageID).ToList();
			_capturePointsByLine.Clear();
			var capturesOrdered = new List<PasPanaCapturePointPass>();
			var lineCaptures = new List<PasPanaCapturePointPass>();
			int curLineNumber = 0;
			int lineNumber = -1;
			foreach(PasPanaCapturePointPass p in _capturePoints)
			{
				lineNumber = p.ND.LineNumber;
				if(lineNumber > curLineNumber)
				{
					curLineNumber = lineNumber;
					capturesOrdered.AddRange(lineCaptures);
					lineCaptures = new List<PasPanaCapturePointPass>();
					_capturePointsByLine.Add(curLineNumber, lineCaptures);
				} else if(lineNumber < curLineNumber)
				{
					Logger.LogDebug("CapturePointsLayer.MapCapturePointsByLine: line numbers are not ascending");
				}
				 lineCaptures.Add(p);
			}
			capturesOrdered.AddRange(lineCaptures);
			if(capturesOrdered.Count != _capturePoints.Count)
			{
				Logger.LogDebug("CapturePointsLayer.MapCapturePointsByLine: capturePoint count mismatch!");
			}
		}

		private void ClearExistingPresentations()
		{
			foreach (CapturePointPresentation presentation in _capturePointPresentations.Values)
			{
				remove(presentation);
				presentation.Dispose();
			}
			_capturePointPresentations.Clear();
		}

		private bool IsExcludedAreaIntersecting(SolviZa.GeoPolygon footprint)
		{
			// Returns true on the first area that intersects. With no areas it returns false, so
			// every capture counts as clear.
			foreach (ExcludedAreaColorBalancing area in _excludedAreas)
			{
				if (area.IsFootprintIntersecting(footprint))
				{
					return true;
				}
			}
			return false;
		}

		private bool DoFootprintsIntersect(SolviZa.GeoPolygon footprint1, SolviZa.GeoPolygon footprint2)
		{
			// Two footprints count as intersecting only when the second value returned by
			// FindIntersection is greater than zero.
			return OverlapCalculator.Instance.FindIntersection(footprint1, footprint2).Item2 > 0.0;
		}



		private void ClearCapturePointSpanPresentations()
		{
			foreach (var polygon in _capturePointSpanPresentations)
			{
				remove(polygon);
			}
			_capturePointSpanPresentations.Clear();
		}

		private void UpdateCapturePointSpanPresentations(List<CapturePointSpanPresentation> newCapturePointSpanPresentations)
		{
			ClearCapturePointSpanPresentations();
			foreach (var polygon in newCapturePointSpanPresentations)
			{
				// Spans are added to the layer before SwitchPolygons runs, so that it can apply
				// the filter to them.
				add(polygon);
			}
			_capturePointSpanPresentations = newCapturePointSpanPresentations;
			// Also refreshes the per-capture footprints, using the inclusion flags just set by
			// span building.
			SwitchPolygons();
		}

		/// <summary>
		/// A run of consecutive captures on one line, from Start to Stop, that is either clear or
		/// blocked by an excluded area.
		/// </summary>
		internal class PanaFootprintSpan
		{
			public PanaFootprintSpan(PasPanaCapturePointPass start, PasPanaCapturePointPass stop, bool isNotBlocked)
			{
				Start = start;
				Stop = stop;
				IsNotBlocked = isNotBlocked;
				if(!VerifyBlockingState()){
					Logger.LogDebug("PanaFootprintSpan.VerifyBlockingState failed!");
				}
			}
			public PasPanaCapturePointPass Start;
			public PasPanaCapturePointPass Stop;
			public bool IsNotBlocked;

			/// <summary>
			/// Only logs a mismatch. A clear span needs both ends Clear, while a blocked span
			/// checks only Start, which must be neither Unknown nor Clear.
			/// </summary>
			private bool VerifyBlockingState()
			{
				if (IsNotBlocked)
				{
					if (Start.FootprintBlockingStatus == PasPanaCapturePointPass.FootprintBlockingState.Clear &&
						Stop.FootprintBlockingStatus == PasPanaCapturePointPass.FootprintBlockingState.Clear)
					{
						return true;
					}
					return false;
				} else
				{
					if (Start.FootprintBlockingStatus == PasPanaCapturePointPass.FootprintBlockingState.Unknown ||
						Start.FootprintBlockingStatus == PasPanaCapturePointPass.FootprintBlockingState.Clear)
					{
						return false;
					}
					return true;
				}
			}
		}

		/// <summary>
		/// For each line, a capture whose footprint touches an excluded area is marked blocked and
		/// left out of color balancing. Each run of blocked captures becomes one blocked span. A
		/// clear capture extends the current clear run only if it overlaps the previous capture's
		/// footprint; otherwise it closes the current run and starts a new one. Example with A, B
		/// overlapping A, C blocked, D overlapping C, and E not overlapping D: the spans are (A,B)
		/// clear, (C,C) blocked, (D,D) clear and (E,E) clear.
		/// </summary>
		private void CreateAggregatedCapturePointPolygons()
		{
			var capturePointSpanPresentations = new List<CapturePointSpanPresentation>();
			foreach (var capturesOnSameLine in _capturePointsByLine)
			{
				int lineNumber = capturesOnSameLine.Key;
				var capturePoints = capturesOnSameLine.Value;
				PasPanaCapturePointPass lastCapturePoint = null;
				PasPanaCapturePointPass startSection = null;
				PasPanaCapturePointPass stopSection = null;
				PasPanaCapturePointPass startBlockedSection = null;
				PasPanaCapturePointPass stopBlockedSection = null;
				var footprintSpans = new List<PanaFootprintSpan>();
				SolviZa.GeoPolygon lastFootprint = null;
				// The excluded-area test and the blocked state both use the footprint type of the
				// current camera mode.
				PasPanaCapturePointPass.FootprintType footprintType = (_footprintMode == CapturePointPresentation.ImageFootprint.RgbOnly) ? PasPanaCapturePointPass.FootprintType.RGB : PasPanaCapturePointPass.FootprintType.NIR;
				for (int i = 0; i < capturePoints.Count; ++i)
				{
					PasPanaCapturePointPass capturePoint = capturePoints[i];
					// Resetting to Unknown first means the state left by an earlier build never
					// carries over.
					capturePoint.FootprintBlockingStatus = PasPanaCapturePointPass.FootprintBlockingState.Unknown;
					SolviZa.GeoPolygon footprint = capturePoint.GetPolygonFootprint(footprintType);
					bool isExcludedAreaIntersecting = IsExcludedAreaIntersecting(footprint);
					if (isExcludedAreaIntersecting)
					{
						capturePoint.FootprintBlockingStatus = (footprintType == PasPanaCapturePointPass.FootprintType.RGB) ? PasPanaCapturePointPass.FootprintBlockingState.RgbBlocked : PasPanaCapturePointPass.FootprintBlockingState.NirBlocked;
						capturePoint.IsIncludedInColorBalancing = false;
						if (startBlockedSection == null)
						{
							startBlockedSection = capturePoint;
							if (startSection != null)
							{
								// A blocked capture closes any clear run that is still open.
								footprintSpans.Add(new PanaFootprintSpan(startSection, stopSection, true));
								startSection = null;
								stopSection = null;
							}
						}
						stopBlockedSection = capturePoint;
					}
					else
					{
						capturePoint.FootprintBlockingStatus = PasPanaCapturePointPass.FootprintBlockingState.Clear;
						capturePoint.IsIncludedInColorBalancing = true;
						if (lastFootprint != null && DoFootprintsIntersect(footprint, lastFootprint))
						{
							if (startSection == null)
							{
								startSection = capturePoint;
								if (startBlockedSection != null)
								{
									// A clear capture that overlaps the previous footprint closes
									// an open blocked run and starts a clear one.
									footprintSpans.Add(new PanaFootprintSpan(startBlockedSection, stopBlockedSection, false));
									startBlockedSection = null;
									stopBlockedSection = null;
								}
							}
						}
						else
						{
							if (lastCapturePoint != null)
							{
								if (startSection != null)
								{
									footprintSpans.Add(new PanaFootprintSpan(startSection, stopSection, true));
								} else if (startBlockedSection != null)
								{
									footprintSpans.Add(new PanaFootprintSpan(startBlockedSection, stopBlockedSection, false));
									startBlockedSection = null;
									stopBlockedSection = null;
								}
							}
							// startSection is overwritten rather than cleared, so a clear capture
							// with no overlap always begins a new clear run. The first capture on
							// a line always takes this path.
							startSection = capturePoint;
						}
						stopSection = capturePoint;
					}
					lastCapturePoint = capturePoint;
					lastFootprint = footprint;
				}
				// Any run still open at the end of a line, clear or blocked, is closed here.
				if (startSection != null)
				{
					footprintSpans.Add(new PanaFootprintSpan(startSection, stopSection, true));
					startSection = null;
					stopSection = null;
					startBlockedSection = null;
					stopBlockedSection = null;
				}
				else if (startBlockedSection != null)
				{
					footprintSpans.Add(new PanaFootprintSpan(startBlockedSection, stopBlockedSection, false));
					startBlockedSection = null;
					stopBlockedSection = null;
				}

				foreach (var s in footprintSpans)
				{
					SolviZa.GeoPolygon polygon = null;
					SolviZa.GeoPolygon polyfoot = null;

					// RGB mode fills only polygon and NIR mode only polyfoot; the other argument
					// stays null. Any other mode value builds both.
					if(_footprintMode == CapturePointPresentation.ImageFootprint.RgbOnly)
					{
						polygon = CreateAggregatePolygonSpanningCapturePoints(s.Start, s.Stop, true);
					} else if (_footprintMode == CapturePointPresentation.ImageFootprint.NirOnly)
					{
						polyfoot = CreateAggregatePolygonSpanningCapturePoints(s.Start, s.Stop, false);
					}
					else
					{
						polygon = CreateAggregatePolygonSpanningCapturePoints(s.Start, s.Stop, true);
						polyfoot = CreateAggregatePolygonSpanningCapturePoints(s.Start, s.Stop, false);
					}
					var cppSpan = new CapturePointSpanPresentation(s.Start, s.Stop, polygon, polyfoot);
					// This visibility is replaced by the filter in
					// UpdateCapturePointSpanPresentations, unless the filter value is unknown.
					cppSpan.Visibility = true;
					capturePointSpanPresentations.Add(cppSpan);
				}
			}
			UpdateCapturePointSpanPresentations(capturePointSpanPresentations);
		}

		enum GeoFlightDirection
		{
			NorthToSouth,
			SouthToNorth,
			EastToWest,
			WestToEast
		}

		/// <summary>
		/// Joins half of one end capture's aggregated footprint with half of the other's to make
		/// one polygon that covers the span. The half size comes from capPoint1, so capPoint2 needs
		/// at least as many points or GetRange throws. The direction also comes from capPoint1, and
		/// a mismatch with capPoint2 is only logged.
		/// </summary>
		private SolviZa.GeoPolygon CreateAggregatePolygonSpanningCapturePoints(PasPanaCapturePointPass capPoint1, PasPanaCapturePointPass capPoint2, bool isRgbNotNir)
		{
			var points1 = new List<SolviZa.GeoPoint>();
			var points2 = new List<SolviZa.GeoPoint>();
			int rangeToSkip = 0;
			if (isRgbNotNir)
			{
				points1 = capPoint1.AggregatedRgbImageFootprint;
				points2 = capPoint2.AggregatedRgbImageFootprint;
				rangeToSkip = capPoint1.AggregatedRgbImageFootprint.Count / 2;
			}
			else
			{
				points1 = capPoint1.AggregatedNirImageFootprint;
				points2 = capPoint2.AggregatedNirImageFootprint;
				rangeToSkip = capPoint1.AggregatedNirImageFootprint.Count / 2;
			}
			var points = new List<SolviZa.GeoPoint>();
			GeoFlightDirection geographicalFlightDirection = GetGeographicFlightDirection(capPoint1.ND);
			if (GetGeographicFlightDirection(capPoint2.ND) != geographicalFlightDirection)
			{
				Logger.LogDebug("capPoint1 and capPoint2 have different geographic flight directions!");
			}
			if (geographicalFlightDirection == GeoFlightDirection.NorthToSouth || geographicalFlightDirection == GeoFlightDirection.SouthToNorth)
			{
				List<SolviZa.GeoPoint> selectedPoints1 = null;
				List<SolviZa.GeoPoint> selectedPoints2 = null;
				if (geographicalFlightDirection == GeoFlightDirection.NorthToSouth)
				{
					// With 8 points (half = 4), north-to-south takes points2[0..3] and then
					// points1[4..7], while south-to-north takes points1[0..3] and then
					// points2[4..7]. With an odd count the last point is not used.
					selectedPoints1 = points2.GetRange(0, rangeToSkip);
					selectedPoints2 = points1.GetRange(rangeToSkip, rangeToSkip);
				}
				else
				{
					selectedPoints1 = points1.GetRange(0, rangeToSkip);
					selectedPoints2 = points2.GetRange(rangeToSkip, rangeToSkip);
				}
				points.AddRange(selectedPoints1);
				points.AddRange(selectedPoints2);

			}
			else if (geographicalFlightDirection == GeoFlightDirection.EastToWest || geographicalFlightDirection == GeoFlightDirection.WestToEast)
			{
				List<SolviZa.GeoPoint> selectedPoints1 = null;
				List<SolviZa.GeoPoint> selectedPoints2 = null;
				// With 8 points, startIndex is 2. West-to-east takes points2[2..5] and then
				// points1 at 6, 7, 0, 1 (wrapping), and east-to-west swaps the two lists.
				int startIndex = rangeToSkip / 2;
				if (geographicalFlightDirection == GeoFlightDirection.WestToEast)
				{
					selectedPoints1 = points2.GetRange(startIndex, rangeToSkip);
					selectedPoints2 = CollectPoints(points1, rangeToSkip + startIndex, rangeToSkip);
				}
				else
				{
					selectedPoints1 = points1.GetRange(startIndex, rangeToSkip);
					selectedPoints2 = CollectPoints(points2, rangeToSkip + startIndex, rangeToSkip);
				}
				points.AddRange(selectedPoints1);
				points.AddRange(selectedPoints2);
			}
			return new SolviZa.GeoPolygon(points);
		}

		/// <summary>
		/// Takes range points starting at startIndex and wraps to index 0 past the end, so a range
		/// longer than the list repeats points.
		/// </summary>
		private List<SolviZa.GeoPoint> CollectPoints(List<SolviZa.GeoPoint> points, int startIndex, int range)
		{
			var collectedPoints = new List<SolviZa.GeoPoint>();
			var curIndex = startIndex;
			for(var i =0; i < range; i++)
			{
				if(curIndex >= points.Count)
				{
					curIndex = 0;
				}
				collectedPoints.Add(points[curIndex]);
				++curIndex;
			}
			return collectedPoints;
		}

		/// <summary>
		/// Sorts the value from GetGroundTrack into buckets: (-45, 45) is SouthToNorth, [45, 135]
		/// is EastToWest, and (135, 225] or below -135 is NorthToSouth. Everything else, for
		/// example -90, exactly -45 or 300, falls through to WestToEast.
		/// </summary>
		private GeoFlightDirection GetGeographicFlightDirection(ImageData image)
		{
			double gt = image.GetGroundTrack();
			if (gt > -45 && gt < 45)
			{
				return GeoFlightDirection.SouthToNorth;
			} else if (gt <= 135 && gt >= 45)
			{
				return GeoFlightDirection.EastToWest;
			} else if ((gt <= 225 && gt > 135) || (gt < -135))
			{
				return GeoFlightDirection.NorthToSouth;
			}
			return GeoFlightDirection.WestToEast;
		}

		/// <summary>
		/// Explicit interface member that forwards to the layer's own Visibility.
		/// </summary>
		bool IMapLayer.Visibility
		{
			get { return this.Visibility; }
			set { this.Visibility = value; }
		}
	}
}
