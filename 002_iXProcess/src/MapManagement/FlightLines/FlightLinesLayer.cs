/*
 * Keeps one FlightLinePresentation per LinePass and rebuilds the whole set each time
 * UpdateLinePassItems receives a list. It shares one MapEventGroup, so every line follows the same
 * display flags. The class also exposes itself as an IMapLayer titled "Flight Lines".
 */
using SolviZa;

namespace iXProcess.MapManagement.FlightLines;

using System.Collections.Generic;
using UiMap.Managers;
using EventGroups;
using Project;

internal class FlightLinesLayer : PresentationLayer2D, IMapLayer
{
  private List<FlightLinePresentation> _flightLinePresentations;
  private MapEventGroup _mapEventGroup;

  // constructor
  public FlightLinesLayer(MapEventGroup mapEventGroup)
  {
    this.Title = "Flight Lines";
    _flightLinePresentations = new List<FlightLinePresentation>();
    _mapEventGroup = mapEventGroup;
  }

  // public methods
  public void UpdateLinePassItems(System.Collections.Generic.List<LinePass> linePasses)
  {
    lock (this)
    {
      // remove and dispose each flightLinePresentation
      if (_flightLinePresentations != null)
      {
        foreach (FlightLinePresentation flightLinePresentation in _flightLinePresentations)
        {
          this.remove(flightLinePresentation);
          flightLinePresentation.Dispose();
        }
        _flightLinePresentations.Clear();
      }

      // create and add new flightLinePresentations
      foreach (LinePass linePass in linePasses)
      {
        FlightLinePresentation flightLinePresentation = new FlightLinePresentation(linePass, this._mapEventGroup);
        _flightLinePresentations.Add(flightLinePresentation);
        base.add(flightLinePresentation);
      }
    }
  }
  protected override void Dispose(bool disposing)
  {
    if (_flightLinePresentations != null)
    {
      // remove and dispose each flightLinePresentation
      foreach (FlightLinePresentation flightLinePresentation in _flightLinePresentations)
      {
        this.remove(flightLinePresentation);
        flightLinePresentation.Dispose();
      }
      _flightLinePresentations.Clear();
    }
    this._flightLinePresentations = null;

    base.Dispose(disposing);
  }

  public string Title { get; private set; }
  public DisplayObject DisplayObject => this;
  /// <summary>
  /// The explicit implementation forwards to the base visibility, so toggling the layer hides or
  /// shows all lines at once.
  /// </summary>
  bool IMapLayer.Visibility
  {
    get => base.Visibility;
    set => base.Visibility = value;
  }
}
