/*
 * Draws one flight line pass on the map: an orange polyline through the trigger positions of its
 * capture points, a rotated "V" marker at each point, and the line number placed 150 m beyond each
 * end along the line's course. Visibility of the whole line, the markers and the numbers follows
 * three flags in the map event group. They are read once in the constructor and then updated
 * through HandleDataEvent. When showing all lines is off, the line is visible only while its pass
 * is highlighted, which is tracked through the pass's PropertyChanged event. Dispose detaches from
 * both sources.
 */
using SolviZa;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.UiMap.Managers;
using VelvaTo.FlightManagement.Helpers;
using VelvaTo.Utils;
using DalveRix.DataEvents;
using DalveRix.Logging;
using System.ComponentModel;


namespace iXProcess.MapManagement.FlightLines;

internal class FlightLinePresentation : BasicPresentation, IDataEventHandler
{
  /// <summary>
  /// Polyline through all trigger positions, with vertices in CapturePoints value order.
  /// </summary>
  private GeoPolyline _geoPolyline;
  private LinePass _linePass;
  private MapEventGroup _mapEventGroup;
  /// <summary>
  /// One group per capture point, kept so HandleDataEvent can switch all markers on or off
  /// together.
  /// </summary>
  private List<GeoGroup> _capturePointsGroup;
  private DataEventDispatcher _dataEventDispatcher;
  /// <summary>
  /// _groupDown holds the line-number label before the first point and _groupUp the one after the
  /// last point.
  /// </summary>
  private GeoGroup _groupDown;
  private GeoGroup _groupUp;

  public FlightLinePresentation(LinePass linePass, MapEventGroup mapEventGroup)
  {
    this._linePass = linePass;
    this._mapEventGroup = mapEventGroup;
    this._capturePointsGroup = new List<GeoGroup>();

    // local function
    ScreenString CreateLineNumWorldString()
    {
      var lineNum = new ScreenString(_linePass.Number.ToString())
      {
        FontSize = 20,
        Font = new BasicFont("Calibri")
      };
      lineNum.Visibility = true;
      lineNum.PrimitiveColor = new Color(246, 130, 11);
      lineNum.PrimitiveOutlineColor = new Color(255, 255, 255);
      lineNum.PrimitiveOutlineSize = 1;
      lineNum.VAlignment = ScreenString.VerticalAlignment.MIDDLE;
      lineNum.HAlignment = ScreenString.HorizontalAlignment.CENTER;
      return lineNum;
    }


    _geoPolyline = new GeoPolyline();
    _geoPolyline.LineWidth = 2;
    _geoPolyline.PrimitiveColor = new Color(246, 130, 11);
    _geoPolyline.PrimitiveOutlineColor = new Color(255, 255, 255);
    _geoPolyline.PrimitiveOutlineSize = 1;

    add(_geoPolyline);

    var geoWorldPoints = new List<GeoPoint>();
    // The order of this walk sets both the polyline vertex order and which points count as first
    // and last further down.
    for (int i = 0; i < this._linePass.CapturePoints.Values.Count; i++)
    {
      CapturePointPass point = this._linePass.CapturePoints.Values.ElementAt(i);
      VelvaTo.FlightManagement.Helpers.Position triggerPosition = point.TriggerPosition;
      LatLongPoint latLongPoint = new LatLongPoint(
        new DegreeAngle(triggerPosition.Latitude),
        new DegreeAngle(triggerPosition.Longitude));
      geoWorldPoints.Add(latLongPoint);

      GeoGroup capturePointGroup = new GeoGroup();
      capturePointGroup.Position = latLongPoint;
      // The marker is turned by the trigger yaw plus 180 degrees; a yaw of 30 gives an orientation
      // of 210.
      capturePointGroup.Orientation = new DegreeAngle(triggerPosition.Yaw + 180);


      var vString = new WorldString("V")
      {
        FontSize = 20,
        Font = new BasicFont("Calibri"),
        Visibility = true,
        PrimitiveColor = new Color(246, 130, 11),
        PrimitiveOutlineColor = new Color(255, 255, 255),
        PrimitiveOutlineSize = 1,
        HAlignment = WorldString.HorizontalAlignment.CENTER,
        VAlignment = WorldString.VerticalAlignment.MIDDLE

      };
      capturePointGroup.add(vString);

      // Initial visibility comes from the flag's current value, and later changes arrive as
      // kShowCapturePoints.
      capturePointGroup.Visibility = _mapEventGroup.ShowCapturePoints.Data;
      base.add(capturePointGroup);
      _capturePointsGroup.Add(capturePointGroup);
    }

    _geoPolyline.setPoints(geoWorldPoints);

    _groupDown = new GeoGroup();
    _groupUp = new GeoGroup();
    // text just out of footprint
    Meter noteDistance = new Meter(150 /*meters*/);
    // Needs at least one capture point; an empty pass makes this index throw.
    GeoPoint firstPoint = geoWorldPoints[0];

    double lineCourseInDegrees;
    // The course is the planned ground track when Info exists, otherwise the bearing from the
    // first to the last trigger position.
    if (this._linePass.LoggedLine.Info != null)
    {
      lineCourseInDegrees = this._linePass.LoggedLine.Info.GroundTrackTarget;
    }
    else
    {
      // for server LoggedLines, we'll calculate the bearing from the prev and next active LoggedLines
      VelvaTo.FlightManagement.Helpers.Position posA = this._linePass.CapturePoints.First().Value.TriggerPosition;
      VelvaTo.FlightManagement.Helpers.Position posB = this._linePass.CapturePoints.Last().Value.TriggerPosition;
      lineCourseInDegrees = MathExtended.CalculateBearing(posA, posB);
    }

    // Puts the down label behind the start: for a course of 90 degrees it sits 150 m at 270
    // degrees from the first point, and the up label sits 150 m at 90 degrees past the last point.
    GeoPoint downPosition = firstPoint.move(new PolarPoint(new DegreeAngle(lineCourseInDegrees + 180), noteDistance /* meters */));
    this._groupDown.Position = downPosition;
    base.add(this._groupDown);
    this._groupDown.add(CreateLineNumWorldString());

    GeoPoint lastPoint = geoWorldPoints.Last();
    GeoPoint upPosition = lastPoint.move(new PolarPoint(new DegreeAngle(lineCourseInDegrees), noteDistance /* meters */));
    this._groupUp.Position = upPosition;
    base.add(this._groupUp);
    this._groupUp.add(CreateLineNumWorldString());

    _groupUp.Visibility = _mapEventGroup.ShowLineNumbers.Data;
    _groupDown.Visibility = this._mapEventGroup.ShowLineNumbers.Data;

    // Starts visible only if all flight lines are shown; otherwise it stays hidden until the pass
    // reports being highlighted.
    Visibility = this._mapEventGroup.ShowAllFlightLines.Data;

    // Must be removed in Dispose, or the pass keeps a reference to this presentation through the
    // event.
    this._linePass.PropertyChanged += LinePassPropertyChanged;

    // Register Data Events
    SubscribeToDataEvents();
  }

  /// <summary>
  /// Applies highlighting only while showing all lines is off; while it is on, the line stays
  /// visible. HandleDataEvent also calls this directly with a null sender, so the sender is not
  /// used.
  /// </summary>
  private void LinePassPropertyChanged(object? sender, PropertyChangedEventArgs e)
  {
    lock (this)
    {
      if (this._mapEventGroup.ShowAllFlightLines.Data) { return; }

      if (e.PropertyName == "IsHighLighted")
      {
        if (this._linePass == null)
        {
          Logger.LogDebug("No LinePass - very unexpected!");
          return;
        }

        if (this._linePass.IsHighLighted)
          Visibility = true;
        else
          Visibility = false;
      }
    }
  }

  private void SubscribeToDataEvents()
  {
    // The dispatcher delivers events to HandleDataEvent, and UnsubscribeToDataEvents must pass
    // this same instance.
    this._dataEventDispatcher = new DataEventDispatcher(this, System.Windows.Application.Current.Dispatcher, System.Windows.Threading.DispatcherPriority.Normal);
    lock (this)
    {
      // The integer given as client id comes back as clientId in HandleDataEvent, where it is cast
      // to EventId.
      this._mapEventGroup.ShowAllFlightLines.Subscribe(this._dataEventDispatcher, (int)EventId.kShowAllFLightLines);
      this._mapEventGroup.ShowCapturePoints.Subscribe(this._dataEventDispatcher, (int)EventId.kShowCapturePoints);
      this._mapEventGroup.ShowLineNumbers.Subscribe(this._dataEventDispatcher, (int)EventId.kShowLineNumbers);
    }
  }

  private void UnsubscribeToDataEvents()
  {
    lock (this)
    {
      this._mapEventGroup.ShowAllFlightLines.Unsubscribe(this._dataEventDispatcher, (int)EventId.kShowAllFLightLines);
      this._mapEventGroup.ShowCapturePoints.Unsubscribe(this._dataEventDispatcher, (int)EventId.kShowCapturePoints);
      this._mapEventGroup.ShowLineNumbers.Unsubscribe(this._dataEventDispatcher, (int)EventId.kShowLineNumbers);
    }
  }

  /// <summary>
  /// Values must match the ids used in both the subscribe and unsubscribe calls.
  /// </summary>
  private enum EventId
  {
    kShowAllFLightLines = 0,
    kShowCapturePoints = 1,
    kShowLineNumbers = 2
  }

  /// <summary>
  /// Each case reads the flag's current Data instead of the event payload, so the result reflects
  /// the latest value.
  /// </summary>
  public void HandleDataEvent(int clientId, DataEventBase dataEvent)
  {
    lock (this)
    {
      EventId id = (EventId)clientId;
      switch (id)
      {
        case EventId.kShowAllFLightLines:
          if (this._mapEventGroup.ShowAllFlightLines.Data)
          {
            Visibility = true;
          }
          else
          {
            // reset based on the highlighted status of the linePass
            LinePassPropertyChanged(null, new PropertyChangedEventArgs("IsHighLighted"));
          }
          break;
        case EventId.kShowCapturePoints:
          if (this._mapEventGroup.ShowCapturePoints.Data)
          {
            foreach (var groupCapturePoint in _capturePointsGroup)
            {
              groupCapturePoint.Visibility = true;
            }
          }
          else
          {
            foreach (var groupCapturePoints in _capturePointsGroup)
            {
              groupCapturePoints.Visibility = false;
            }
          }
          break;
        case EventId.kShowLineNumbers:
          if (this._mapEventGroup.ShowLineNumbers.Data)
          {
            this._groupUp.Visibility = true;
            this._groupDown.Visibility = true;
          }
          else
          {
            this._groupUp.Visibility = false;
            this._groupDown.Visibility = false;
          }
          break;
        default:
          break;
      }
    }
  }

  /// <summary>
  /// Detaches from data events and from the pass before base disposal; after this, LinePass returns
  /// null.
  /// </summary>
  protected override void Dispose(bool disposing)
  {
    UnsubscribeToDataEvents();
    if (this._linePass != null)
    {
      this._linePass.PropertyChanged -= LinePassPropertyChanged;
      this._linePass = null;
    }
    base.Dispose(disposing);
  }

  public LinePass LinePass => _linePass;// no set
}
