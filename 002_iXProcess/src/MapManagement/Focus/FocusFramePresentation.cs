/*
 * Draws the highlight around a focused image: its footprint as an orange outline, an aggregated
 * panorama footprint outline when one is given, and an optional text label at the footprint
 * center. The polygons are built once in the constructor. The label can be added, replaced and
 * removed afterwards, and Remove takes everything down.
 */
using SolviZa;
using iXProcess.Project;

namespace iXProcess.MapManagement.Focus;


internal class FocusFramePresentation : BasicPresentation
{
  private GeoPolygon? _imageFootprintPolygon;
  private GeoPolygon? _panaFootprintPolygon;

  private GeoGroup? _group;
  private ScreenString? _label;
  private static Color _highlightColor = new Color(246, 130, 11);// color that represents the selected lineView, from our Palette 
  private static Color _highlightColorFill = new Color(246, 130, 11, 128);
  private static BasicFill _noFill = new BasicFill(BasicFill.BasicFillType.NONE);
  private static Color _whiteColor = new Color(255, 255, 255);
  private static Color _blackColor = new Color(0, 0, 0);
  private static Color _whiteColorBk = new Color(255, 255, 255, 64);// translucent white
  private static Color _blackColorBk = new Color(0, 0, 0, 64);// translucent black
  private static BasicFont _font = new BasicFont("Calibri");
  /// <summary>
  /// Zero screen offset shared by every label, so each label sits exactly at its group's geographic
  /// position.
  /// </summary>
  private static ScreenPoint _screenPoint = new ScreenPoint(0, 0);

  public FocusFramePresentation(List<GeoPoint> imagefootprintPoints, List<GeoPoint>? panaFootprintPoints)
  {
    // A null footprint leaves an empty presentation with no polygons.
    if (imagefootprintPoints == null) return;

    if (panaFootprintPoints == null)
    {
      _imageFootprintPolygon = new GeoPolygon(imagefootprintPoints)
      {
        PrimitiveColor = _highlightColor,
        EdgeWidth = 2,
        FillColor = _highlightColorFill,
        Fill = _noFill,
        Visibility = true
      };
      add(_imageFootprintPolygon);
      bringToFront(_imageFootprintPolygon);
    }
    else
    {
      _panaFootprintPolygon = new GeoPolygon(panaFootprintPoints)
      {
        PrimitiveColor = _highlightColor,
        EdgeWidth = 2,
        FillColor = _highlightColorFill,
        Fill = _noFill,
        Visibility = true
      };
      _imageFootprintPolygon = new GeoPolygon(imagefootprintPoints)
      {
        PrimitiveColor = _highlightColor,
        EdgeWidth = 2,
        FillColor = _highlightColor,
        Fill = _noFill,
        Visibility = true
      };
      // The image polygon is added and brought to front after the panorama polygon, so it draws
      // over it.
      this.add(_panaFootprintPolygon);
      bringToFront(_panaFootprintPolygon);
      this.add(_imageFootprintPolygon);
      bringToFront(_imageFootprintPolygon);
    }
  }

  public void AddCenterLabel(ImageData imageData, bool isImageVisible = true)
  {
    // Returns before removing anything when there is no center, so any earlier label stays in
    // place.
    if (imageData.FootprintCenter == null) return;
    RemoveCenterLabel();

    CreateCenterLabel(imageData, isImageVisible);
  }

  private void CreateCenterLabel(ImageData imageData, bool isImageVisible)
  {
    if (imageData.FootprintCenter == null) return;
    lock (this)
    {
      // Removing first makes repeated calls replace the label instead of stacking labels; the
      // group carries the geographic position.
      RemoveCenterLabel();
      _group = new GeoGroup();
      _group.Position = imageData.FootprintCenter;
      add(_group);

      // For a NiceName of "A12" the label becomes " A12", and padding makes it " A12  ".
      var labelText = " " + imageData.NiceName;

      // In order to provide background usign the .Net backgroundColor property, the string must be padded at each of its two ends with a sufficient number
      // of spaces to avoid cutting off a character on the left and/or right end.
      var stringAsPadded = labelText.PadRight(labelText.Length + 2); // We'll assume 2 spaces at the end will be sufficient

      _label = new ScreenString(stringAsPadded, _screenPoint);
      _label.Font = _font;
      _label.FontSize = 10;
      // Colors swap with the image: white text on translucent black over a visible image, black
      // text on translucent white otherwise.
      _label.PrimitiveColor = isImageVisible ? _whiteColor : _blackColor;
      _label.BackgroundColor = isImageVisible ? _blackColorBk : _whiteColorBk;
      _label.HAlignment = ScreenString.HorizontalAlignment.CENTER;
      _label.VAlignment = ScreenString.VerticalAlignment.MIDDLE;
      _group.add(_label); // attach the string to our group
      bringToFront(this._group);
    }
  }

  /// <summary>
  /// Hides, detaches and disposes each polygon, then the label; a second call finds every field
  /// null and does nothing.
  /// </summary>
  public void Remove()
  {
    if (_imageFootprintPolygon != null)
    {
      _imageFootprintPolygon.Visibility = false;
      this.remove(_imageFootprintPolygon);
      _imageFootprintPolygon.Dispose();
      _imageFootprintPolygon = null;
    }

    if (_panaFootprintPolygon != null)
    {
      _panaFootprintPolygon.Visibility = false;
      this.remove(_panaFootprintPolygon);
      _panaFootprintPolygon.Dispose();
      _panaFootprintPolygon = null;
    }

    RemoveCenterLabel();
  }

  /// <summary>
  /// Both fields are set to null so a later AddCenterLabel can rebuild them.
  /// </summary>
  public void RemoveCenterLabel()
  {
    if (_label != null)
    {
      remove(_label);
      _label.Dispose();
      _label = null;
    }
    if (_group != null)
    {
      remove(_group);
      _group.Dispose();
      _group = null;
    }
  }
}
