using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Globalization;
using System.Numerics;
using System.Threading.Tasks;
using ImageEngine.Contract;
using P1.ImageSdk;
using EngineUtils;
using IBitmapImage = ImageEngine.Contract.IBitmapImage;
using IRawImage = ImageEngine.Contract.IRawImage;
using BitmapFormat = P1.ImageSdk.BitmapFormat;

namespace ImageEngine
{
  // Image that references two IRawImage images.
  internal class CompoundImage : Disposable, IRawImage
  {
    private const char PathSeparator = '|';

    private readonly IRawImage _master;
    private readonly IRawImage _slave;
    private readonly CompoundCanvas _canvas;

    private readonly string _uniqueId;
    private readonly ImageMetadata _metadata;
    private readonly IBitmapImage _thumbnail;

    /// <summary>
    /// A compound path is exactly two paths joined by '|'; any other count of parts is not
    /// compound.
    /// </summary>
    public static bool IsCompoundImagePath(string path, out string masterPath, out string slavePath)
    {
      slavePath = masterPath = null;
      if (path is null) return false;

      var compounds = path.Split(new[] { PathSeparator });
      if (compounds.Length != 2) {
        return false;
      }
      masterPath = compounds[0];
      slavePath = compounds[1];
      return true;
    }

    public static string CreateCompoundImagePath(string masterPath, string slavePath)
    {
      return string.Format("{0}{1}{2}", masterPath, PathSeparator, slavePath);
    }

    /// <summary>
    /// CompoundImage constructor.
    /// </summary>
    internal CompoundImage(IRawImage masterImage, IRawImage slaveImage) 
    {
      // The compound image reuses the master's id.
      _uniqueId = masterImage.UniqueId;

      // Calculate compound image metadata and basic parameters.
      double pixelSize;
      try {
        // The pixel size from XMP sets the canvas size; if it is missing or unparsable the fixed
        // value 0.00376 is used.
        pixelSize = GetPixelSizeFromXmp(masterImage.Metadata.Xmp);
      } catch (Exception) {
        pixelSize = 0.00376;
      }

      // Physical size divided by pixel size, rounded, for example 75.764 / 0.00376 gives 20150.
      var compoundWidth = CompoundImageWidth(pixelSize);
      var compoundHeight = CompoundImageHeight(pixelSize);
      var prototypeConvertConfig = new ConvertConfig();

      // Create canvas that combines both images.
      var (masterWidth, masterHeight) = masterImage.GetCanvasDimensions(masterImage.CreateConvertConfigurator(prototypeConvertConfig));
      var (slaveWidth, slaveHeight) = slaveImage.GetCanvasDimensions(slaveImage.CreateConvertConfigurator(prototypeConvertConfig));
      // The canvas overlap follows from both area widths minus the compound width.
      _canvas = new CompoundCanvas(new Rectangle(0, 0, compoundWidth, compoundHeight),
                                   new CompoundCanvas.CanvasArea(masterWidth, masterHeight),
                                   new CompoundCanvas.CanvasArea(slaveWidth, slaveHeight));

      // Throws when the XMP has no system serial tag, so such an image cannot be built.
      var sysSerial = GetSystemSerialFromXmp(masterImage.Metadata.Xmp);
      // Metadata describing compound image.
      _metadata = new ImageMetadata(masterImage.Metadata, compoundWidth, compoundHeight, RawRotationAngle.Zero, sysSerial);

      // Prepare preview bitmap.
      _thumbnail = CompoundBitmap.FromImages(masterImage, slaveImage, _canvas.Overlap);

      // Store images to references for later conversions.
      _master = masterImage;
      _slave = slaveImage;
    }

    /// <summary>
    /// Both arguments must also be IRawImage; otherwise the cast gives null and the other
    /// constructor fails on null.
    /// </summary>
    internal CompoundImage(IHaveAuxAndMetaDataOfImage masterImage, IHaveAuxAndMetaDataOfImage slaveImage)
      : this((masterImage as IRawImage), (slaveImage as IRawImage))
    {
    }

    #region IHaveAuxAndMetaDataOfImage implementation.

    string IHaveAuxAndMetaDataOfImage.UniqueId => _uniqueId;
    ImageMetadata IHaveAuxAndMetaDataOfImage.Metadata => _metadata;
    IBitmapImage IHaveAuxAndMetaDataOfImage.Thumbnail => _thumbnail;
    object IHaveAuxAndMetaDataOfImage.CarryOn { get; set; }
    public bool IsSavedToDisk { get; set; }

    #endregion

    #region IRawImage implementation

    /// <summary>
    /// Create a convert configurator.
    /// </summary>
    /// <param name="prototype">If specified, all fields of this convert configurator will be copied to the new one.</param>
    /// <returns>New convert configurator.</returns>
    IConvertConfigurator IRawImage.CreateConvertConfigurator(ConvertConfig prototype)
    {
      // The compound canvas has no rotation, so the full and rotated dimensions are the same.
      return new ConvertConfigurator(_canvas.Bounds.Width, _canvas.Bounds.Height,
                                     _canvas.Bounds.Width, _canvas.Bounds.Height, RawRotationAngle.Zero, prototype);
    }

    /// <summary>
    /// Converts content of compound image to BitmapSource taking into regard adjustment settings.
    /// </summary>
    /// <param name="configurator">Configurator for convert.</param>
    /// <returns>IBitmapImage that represents final of this image.</returns>
    IBitmapImage IRawImage.Convert(IConvertConfigurator configurator)
    {
      // Both halves are needed, even though only one may be converted for a given crop.
      if (_master == null || _slave == null) {
        throw new NullReferenceException($"{((_master == null)? "Master" : "Slave")} image can't be null");
      }

      var compoundImageConf = configurator.Configuration;
      // Splits the compound crop and output into per-half settings; the overlap is in output
      // pixels and is zero when one half covers the crop alone.
      var (masterConfig, slaveConfig, previewOverlap) = _canvas.CanvasToAreas(compoundImageConf);
      var sourceRect = new Rectangle(compoundImageConf.Crop.X, compoundImageConf.Crop.Y,
        compoundImageConf.Crop.Width, compoundImageConf.Crop.Height);
      sourceRect.Intersect(_canvas.Bounds);

      // Convert right side of image (master).
      IBitmapImage masterBitmap = null;
      // An empty crop means the crop does not touch this half; it is skipped and the compound
      // bitmap uses the other one alone.
      if (!masterConfig.Crop.IsEmpty) {
        var masterConfigConfigurator = _master.CreateConvertConfigurator(compoundImageConf);
        masterConfigConfigurator.SetCanvasCrop(masterConfig.Crop);
        masterConfigConfigurator.SetConvertOutput(ConvertOutput.FromSize(masterConfig.Output));
        masterBitmap = _master.Convert(masterConfigConfigurator);
      }

      // Convert left side of image.
      IBitmapImage slaveBitmap = null;
      if (!slaveConfig.Crop.IsEmpty) {
        var slaveConfigConfigurator = _slave.CreateConvertConfigurator(compoundImageConf);
        slaveConfigConfigurator.SetCanvasCrop(slaveConfig.Crop);
        slaveConfigConfigurator.SetConvertOutput(ConvertOutput.FromSize(slaveConfig.Output));
        slaveBitmap = _slave.Convert(slaveConfigConfigurator);
      }
      
      // Create compound bitmap.
      var bitmap = new CompoundBitmap(masterBitmap, slaveBitmap, previewOverlap,
                                       new P1.ImageSdk.Rect {
                                          X = sourceRect.X, Y = sourceRect.Y,
                                          Width = sourceRect.Width, Height = sourceRect.Height
                                        }, 0.02);

      // Clear data.
      masterBitmap?.Dispose();
      slaveBitmap?.Dispose();

      return bitmap;
    }

    /// <summary>
    /// Asynchronously converts content of compound image to BitmapSource taking into regard adjustment settings.
    /// </summary>
    /// <param name="canvasConfig">Configurator for convert.</param>
    /// <param name="priority">Converting priority.</param>
    /// <param name="gainLeft">Left image gain.</param>
    /// <param name="gainRight">Right image gain.</param>
    /// <returns>IBitmapImage that represents final of this image</returns>
    public async Task<IBitmapImage> ConvertAsync(IConvertConfigurator canvasConfig, ConversionPriority priority, float gainLeft = 0f, float gainRight = 0f)
    {
      // Same split as in Convert, with optional per-side gains and polynomial splitting added.
      var (masterConfig, slaveConfig, previewOverlap) = _canvas.CanvasToAreas(canvasConfig.Configuration);

      var configuration = canvasConfig.Configuration;
      var sourceRect = new Rectangle(configuration.Crop.X, configuration.Crop.Y,
                                     configuration.Crop.Width, configuration.Crop.Height);
      sourceRect.Intersect(_canvas.Bounds);

      IConvertConfigurator masterConfigConfigurator = null;
      if (!masterConfig.Crop.IsEmpty) {
        masterConfigConfigurator = _master.CreateConvertConfigurator(configuration);
        masterConfigConfigurator.SetCanvasCrop(masterConfig.Crop);
        masterConfigConfigurator.SetConvertOutput(ConvertOutput.FromSize(masterConfig.Output));
      }

      IConvertConfigurator slaveConfigConfigurator = null;
      if (!slaveConfig.Crop.IsEmpty) {
        slaveConfigConfigurator = _slave.CreateConvertConfigurator(configuration);
        slaveConfigConfigurator.SetCanvasCrop(slaveConfig.Crop);
        slaveConfigConfigurator.SetConvertOutput(ConvertOutput.FromSize(slaveConfig.Output));
      }

      // A gain of zero or less means no change; otherwise it scales the gain taken from the
      // compound settings.
      if (gainLeft > 0 && masterConfigConfigurator is {}) {
        masterConfigConfigurator.Configuration.Gain *= gainLeft;
      }

      if (gainRight > 0 && slaveConfigConfigurator is {}) {
        slaveConfigConfigurator.Configuration.Gain *= gainRight;
      }

      // Polynomial correction.
      var masterConf = masterConfigConfigurator?.Configuration;
      var slaveConf = slaveConfigConfigurator?.Configuration;
      // Splits the compound polynomial between the halves using the canvas overlap and width;
      // either side may be null.
      Utils.SplitPolynomial(configuration, ref masterConf, ref slaveConf,
                            _canvas.Overlap, _canvas.Bounds.Width);

      // Orientation.
      masterConf?.SetOrientation(OrientationMode.Identity);
      slaveConf?.SetOrientation(OrientationMode.Identity);

      // Convert right side of image (master).
      var masterBitmap = masterConfigConfigurator is null
        ? null
        : await _master.ConvertAsync(masterConfigConfigurator, priority);

      // Convert left side of image.
      var slaveBitmap = slaveConfigConfigurator is null
        ? null
        : await _slave.ConvertAsync(slaveConfigConfigurator, priority);

      // Create compound bitmap.
      var bitmap = new CompoundBitmap(masterBitmap,
                                      slaveBitmap,
                                      previewOverlap,
                                      new P1.ImageSdk.Rect
                                        {
                                          X = sourceRect.X,
                                          Y = sourceRect.Y,
                                          Width = sourceRect.Width,
                                          Height = sourceRect.Height
                                        }, 0.02);

      // Clear data.
      masterBitmap?.Dispose();
      slaveBitmap?.Dispose();

      return bitmap;
    }

    /// <summary>
    /// Generates a histogram data for an ICE image.
    /// </summary>
    /// <returns>The histogram data.</returns>
    public Histogram GetIceHistogramData()
    {
      return null;
    }

    /// <summary>
    /// Picks white balance gain for given point and bounding radius.
    /// </summary>
    /// <param name="configurator">Configurator for convert.</param>
    /// <param name="point2D">Coordinates of point on compound image.</param>
    /// <param name="radius">Search radius of the white point.</param>
    /// <returns>White balance tuple of R, G, B multipliers</returns>
    (float red, float green, float blue) IRawImage.PickWhiteBalanceGain(IConvertConfigurator configurator, Point2D point2D, int radius)
    {
      if (_master == null || _slave == null) {
        throw new NullReferenceException($"{((_master == null) ?  "Master" : "Slave")} image can't be null");
      }

      // Transform point from compound canvas.
      var (masterTap, slaveTap) = _canvas.CanvasToAreas(new Point((int)point2D.x, (int)point2D.y));
      // Point.Empty stands for both outside and the origin, so a tap at local (0,0) counts as
      // outside.
      if (masterTap == Point.Empty && slaveTap == Point.Empty) {
        throw new InvalidParameterException($"Point [{(int)point2D.x}, {(int)point2D.y}] is outside of canvas rect ${_canvas.Bounds}");
      }

      var compoundConvertConfig = configurator.Configuration;
      var (masterAreaConfig, slaveAreaConfig, _) = _canvas.CanvasToAreas(compoundConvertConfig);

      // Clicked over master image (right side)
      if (masterTap != Point.Empty) {
        var masterImageConfig = PrepareConfigurator(_master, compoundConvertConfig, masterAreaConfig);
        return _master.PickWhiteBalanceGain(masterImageConfig, new Point2D(masterTap.X, masterTap.Y), radius);
      }

      // Clicked over slave image (left side)
      var slaveImageConfig = PrepareConfigurator(_slave, compoundConvertConfig, slaveAreaConfig);
      return _slave.PickWhiteBalanceGain(slaveImageConfig, new Point2D(slaveTap.X, slaveTap.Y), radius);
    }

    /// <summary>
    /// Prepare of configurator of simple image.
    /// </summary>
    /// <param name="image">Image for conversion.</param>
    /// <param name="compoundConfig">Source area of compound image (screenshot in user zoom setting)</param>
    /// <param name="areaConfig">Area defining partial crop of source image.</param>
    /// <returns>Convert configurator.</returns>
    private static IConvertConfigurator PrepareConfigurator(IRawImage image, ConvertConfig compoundConfig,
      CompoundCanvas.AreaConfiguration areaConfig)
    {
      var configurator = image.CreateConvertConfigurator(compoundConfig);
      configurator.SetCanvasCrop(areaConfig.Crop);
      configurator.SetConvertOutput(ConvertOutput.FromSize(areaConfig.Output));

      return configurator;
    }


    /// <summary>
    /// Get dimensions of the ICE canvas using the specified convert configurator.
    /// </summary>
    /// <param name="convertConfigurator">The convert configurator containing conversion parameters.</param>
    /// <returns>Tuple of width and height of the canvas.</returns>
    (int Width, int Height) IRawImage.GetCanvasDimensions(IConvertConfigurator convertConfigurator)
    {
      return (_canvas.Bounds.Width, _canvas.Bounds.Height);
    }

    #endregion

    #region private methods

    internal static string GetSystemSerialFromXmp(string xmp)
    {
      // Takes the text from the tag to the next '<'; a tag without a closing element makes the
      // length negative and Substring throws.
      int sys_serial_num_start = xmp.IndexOf("<multiheadcamera:SystemSerialNumber>", StringComparison.InvariantCulture);
      if (sys_serial_num_start == -1) {
        throw new ArgumentException("Missing start of <multiheadcamera:SystemSerialNumber> XMP tag.", nameof(xmp));
      }
      sys_serial_num_start += "<multiheadcamera:SystemSerialNumber>".Length;
      int num_len = xmp.IndexOf('<', sys_serial_num_start) - sys_serial_num_start;
      return xmp.Substring(sys_serial_num_start, num_len);
    }

    /// <summary>
    /// Get pixel size value on diagonal from XMP string.
    /// </summary>
    /// <param name="xmp">String that contains XMP code</param>
    /// <returns>Pixel size in diagonal direction (microns per pixel)</returns>
    private static double GetPixelSizeFromXmp(string xmp)
    {
      int pix_size_start = xmp.IndexOf("<metriccalibration:H>", StringComparison.InvariantCulture);
      if (pix_size_start == -1){
        throw new ArgumentException("Missing start of <metriccalibration:H> XMP tag.", nameof(xmp));
      }
      pix_size_start += "<metriccalibration:H>".Length;
      int num_len = xmp.IndexOf('<', pix_size_start) - pix_size_start;
      var strValue = xmp.Substring(pix_size_start, num_len);
      // Invariant culture with NumberStyles.Any so a decimal point parses the same in every
      // locale.
      if (!double.TryParse(strValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double value)) {
        throw new ArgumentException($"Can't parse XMP tag  <metriccalibration:H> (content {strValue}).", nameof(xmp));
      }
      return value;
    }


    private static int CompoundImageWidth(double pixelSize)
    {
      return (int)(75.764/pixelSize + 0.5);
    }

    private static int CompoundImageHeight(double pixelSize)
    {
      return (int)(53.084/pixelSize + 0.5);
    }

    #endregion

    #region IDisposable Support

    protected override void DisposeManagedResources()
    {
      // The compound image owns both source images and frees them with itself.
      _thumbnail.Dispose();
      _master.Dispose();
      _slave.Dispose();
    }

    protected override void DisposeUnmanagedResources()
    {
    }
    #endregion
  }
}
