/*
 * Renders a Viewport2D into a WPF Image. Rendering happens on a background thread, or on the UI
 * thread after a resize: it calls update and snapShot while holding _locker, turns the GDI bitmap
 * into a frozen BitmapSource and assigns it on the UI thread through the captured dispatcher. The
 * thread renders every 20 ms for a counted number of cycles, then slows to every 200 ms.
 * StartUpdatingViewport or RequestUpdate restores the fast phase and wakes the thread. A resize
 * that finds _locker held is retried by a 100 ms DispatcherTimer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Linq;
using SolviZa;
using Point = System.Windows.Point;
using Image = System.Windows.Controls.Image;

namespace TerraLensUserControlLibrary;
/// <summary>
/// Interaction logic for UserControl.xaml
/// </summary>
public partial class TerraLensUserControl : UserControl
{
  private Viewport2D _viewport;
  private Point _initPosition;
  private readonly Dispatcher? _dispatcher = null;

  public DateTime LastSourceUpdateTime { get; private set; } = DateTime.MinValue;
  public DateTime LastBitmapUpdateTime { get; private set; } = DateTime.MinValue;

  public delegate void LogMessage(string msg);
  public event LogMessage? LogMessageEvent;

  private int _width = 1;
  private int _height = 1;
  private readonly object _locker = new();
  private readonly object _lockData = new();

  private const int KUpdateIntervalFastMs = 20;
  private const int KUpdateIntervalSlowMs = 200;
  private const int KNoOfFastUpdates = 20;
  private int _updateIntervalMs = KUpdateIntervalFastMs;
  private uint _noOfUpdates = KNoOfFastUpdates;
  private bool _wasUpdated = false;
  private readonly AutoResetEvent _requestUpdate = new(false);
  private Thread _updateThread = null;
  private bool _keepUpdating = false;

  public TerraLensUserControl()
  {
    InitializeComponent();
    // The dispatcher is captured here so the background thread can hand finished bitmaps to the UI
    // thread.
    _dispatcher = TerralensImage.Dispatcher;
    _initPosition = Border.TranslatePoint(new Point(0, 0), TerralensImage);
    _onChangeRetryTimer.Tick += OnSizeChangedRetry;
  }

  /// <summary>
  /// State of the 'AllowFillStretch' flag
  /// </summary>
  public static readonly DependencyProperty AllowFillStretchProperty =
    DependencyProperty.Register(nameof(AllowFillStretch), typeof(bool), typeof(TerraLensUserControl),
      new PropertyMetadata(false));

  public Border MapBorder => this.Border;
  public Image MapImage => this.TerralensImage;

  public TranslateTransform MapTranslateTransform =>
    (TranslateTransform)((TransformGroup)TerralensImage.RenderTransform).Children
      .First(tr => tr is TranslateTransform);

  public ScaleTransform MapScaleTransform =>
    (ScaleTransform)((TransformGroup)TerralensImage.RenderTransform).Children
      .First(tr => tr is ScaleTransform);

  public Image Map => this.TerralensImage;


  private void OnSizeChanged(object sender, SizeChangedEventArgs e)
  {
    _width = (int)e.NewSize.Width;
    _height = (int)e.NewSize.Height;
    if (this.AllowFillStretch)
    {
      // Example: a 500x1000 area fails the check because 500 < 700. The log shows aspect 2, the
      // width is widened to 700, and the image is stretched to fill.
      if (this._width < this._height * 0.7)
      {
        Log("Aspect Ratio: " + ((double)_height / _width).ToString());
        _width = (int)(_height * 0.7);
        TerralensImage.Stretch = Stretch.Fill;
      }
      else
      {
        TerralensImage.Stretch = Stretch.Uniform;
      }
    }

    // These values center the scale transform on the possibly widened area, so zooming scales
    // about its middle.
    MapScaleTransform.CenterX = _width / 2.0;
    MapScaleTransform.CenterY = _height / 2.0;

    if (Monitor.IsEntered(_locker))
    {
      Log("TryChangeSize");
      TryChangeSize();
      return;
    }
    // This blocks the UI thread until the update thread releases the lock.
    Monitor.Enter(_locker);
    Viewport?.onSize(_width, _height);
    Monitor.Exit(_locker);

    // This renders synchronously on the UI thread. If the update thread holds _locker at that
    // moment, OnUpdate skips the frame.
    OnUpdate(true);
  }

  private readonly DispatcherTimer _onChangeRetryTimer = new();
  private void OnSizeChangedRetry(object sender, EventArgs e)
  {
    TryChangeSize();
  }

  /// <summary>
  /// This never blocks. On success it stops the retry timer, resizes the viewport and wakes the
  /// update thread. Otherwise it starts the 100 ms timer unless that timer is already running.
  /// </summary>
  private void TryChangeSize()
  {
    if (Monitor.TryEnter(_locker))
    {
      _onChangeRetryTimer.Stop();
      Viewport?.onSize(_width, _height);
      Monitor.Exit(_locker);
      _requestUpdate.Set();
    }
    else
    {
      if (!_onChangeRetryTimer.IsEnabled)
      {
        _onChangeRetryTimer.Interval = TimeSpan.FromMilliseconds(100);
        _onChangeRetryTimer.Start();
      }
    }
  }

  private double _longestTime = 0.0;
  private double _longestUiTime = 0.0;
  private long _count = 0;

  private void OnUpdate(bool calledFromUiThread = false)
  {
    _count++;
    // The longest-time statistics reset every 1000 calls.
    if (_count % 1000 == 0)
    {
      _longestTime = 0.0;
      _longestUiTime = 0.0;
    }

    BitmapSource source;
    // When another thread holds _locker, this frame is dropped rather than waited for.
    if (Monitor.TryEnter(_locker))
    {
      DateTime start = DateTime.Now;

      try
      {
        // If update or snapShot throws, the frame is abandoned, and the lock is released before
        // returning.
        Viewport?.update();
      }
      catch (Exception ex)
      {
        // XWindowBase X cannot be allocated in this thread
        Monitor.Exit(_locker);
        return;
      }

      Bitmap? bmp;
      try
      {
        bmp = Viewport?.snapShot();
      }
      catch (Exception e)
      {
        // Fetch "Texture Size must be power of 2"
        Monitor.Exit(_locker);
        return;
      }

      if (bmp == null)
      {
        Monitor.Exit(_locker);
        return;
      }

      IntPtr hbitmap = bmp.GetHbitmap();
      source = Imaging.CreateBitmapSourceFromHBitmap(
        hbitmap,
        IntPtr.Zero,
        Int32Rect.Empty,
        BitmapSizeOptions.FromEmptyOptions());
      // Freezing lets the UI thread use a source built on this thread. Afterwards the GDI handle
      // and the Bitmap are released.
      source.Freeze();
      PlatformInvokeGDI32.DeleteObject(hbitmap);
      bmp.Dispose();

      NoOfBitmapUpdates++;
      LastBitmapUpdateTime = DateTime.Now;

      // The lock is released before the synchronous Invoke. Otherwise the UI thread, waiting in
      // OnSizeChanged's Monitor.Enter, and this thread would wait on each other.
      Monitor.Exit(_locker);

      if (calledFromUiThread)
      {
        UpdateImageSourceOnUiThread(source);
        // _wasUpdated makes the update thread skip its next render, because this frame is already
        // shown.
        _wasUpdated = true;
        return;
      }

      DateTime uiStart = DateTime.Now;

      try
      {
        _dispatcher?.Invoke(() => { UpdateImageSourceOnUiThread(source); }, DispatcherPriority.Send);
        _wasUpdated = true;
      }
      catch (TaskCanceledException)
      {
        // A canceled Invoke ends the update loop.
        StopUpdatingViewport();
      }
      catch (Exception e)
      {
        Log("OnUpdate: " + e.Message);
      }

      // The bitmap span covers the whole frame, including the UI hand-off. The UI span covers only
      // the dispatch.
      double spanBitmapTime = (DateTime.Now - start).TotalMilliseconds;
      double spanUiTime = (DateTime.Now - uiStart).TotalMilliseconds;

      if (spanUiTime > _longestUiTime)
        _longestUiTime = spanUiTime;

      if (spanBitmapTime > _longestTime)
        _longestTime = spanBitmapTime;
    }
  }

  public void RequestUpdate()
  {
    StartUpdatingViewport(KUpdateIntervalFastMs);
  }

  /// <summary>
  /// The thread is created only once, and a zero argument selects the default. For example, (0, 0)
  /// gives 20 ms for 20 cycles. The Set call wakes a thread that is waiting between cycles.
  /// </summary>
  public void StartUpdatingViewport(int intervalMs = KUpdateIntervalFastMs, uint count = 0)
  {
    lock (_lockData)
    {
      _keepUpdating = true;
      if (_updateThread == null)
      {
        _updateThread = new Thread(UpdateThreadMain)
        {
          Name = "UpdateMap",
          IsBackground = true,
          Priority = ThreadPriority.AboveNormal
        };
        _updateThread.Start();
      }

      _updateIntervalMs = intervalMs == 0 ? KUpdateIntervalFastMs : intervalMs;
      _noOfUpdates = count == 0 ? KNoOfFastUpdates : count;
    }
    _requestUpdate.Set();
  }

  public void StopUpdatingViewport()
  {
    lock (_lockData)
    {
      _keepUpdating = false;
      // Clearing the field ends the running loop at its next check, because the loop compares this
      // field with itself. A later start creates a new thread.
      _updateThread = null;
    }
  }

  private void UpdateImageSourceOnUiThread(BitmapSource source)
  {
    // This might fail if the bitmap is stale and has been replaced by a new image
    try
    {
      TerralensImage.Source = source;
    }
    catch (Exception e)
    {
      Log("UpdateImageSourceOnUiThread: " + e.Message);
    }

    NoOfSourceUpdates++;
    LastSourceUpdateTime = DateTime.Now;
  }

  private void UpdateThreadMain()
  {
    while (_keepUpdating && _updateThread == Thread.CurrentThread)
    {
      DateTime start = DateTime.Now;
      if (!_wasUpdated)
      {
        OnUpdate();
      }

      _wasUpdated = false;

      double sleepAfter;
      lock (_lockData)
      {
        // Reduce frequency after a few cycles
        if (_noOfUpdates > 0)
        {
          // Example: after the 20 fast cycles the interval becomes 200 ms. It stays there until
          // StartUpdatingViewport resets it.
          _noOfUpdates--;
          if (_noOfUpdates == 0)
          {
            _updateIntervalMs = KUpdateIntervalSlowMs;
          }
        }
        double spent = (DateTime.Now - start).TotalMilliseconds;
        // Example: with a 20 ms interval and a 12 ms render, the thread waits 8 ms. Waits of 5 ms
        // or less are skipped.
        sleepAfter = _updateIntervalMs - spent;
      }

      if (sleepAfter > 5)
      {
        // Sleep for remaining time (but wake up if new requests are made)
        _requestUpdate.WaitOne((int)sleepAfter);
      }
    }
  }

  public Bitmap? GetMapSnapshot()
  {
    Bitmap? snapshot = null;

    // Unlike OnUpdate, this waits for the lock. Any exception from snapShot yields null.
    lock (_locker)
    {
      try
      {
        snapshot = Viewport?.snapShot();
      }
      catch (Exception e)
      {
        // Do nothing
      }
    }

    return snapshot;
  }

  public long NoOfSourceUpdates { get; private set; } = 0;
  public long NoOfBitmapUpdates { get; private set; } = 0;

  /// <summary>
  /// Gets or sets a value indicating whether the map is allowed to fill the parent width
  /// </summary>
  public bool AllowFillStretch
  {
    get => (bool)GetValue(AllowFillStretchProperty);
    set => SetValue(AllowFillStretchProperty, value);
  }

  public Viewport2D Viewport
  {
    get => _viewport;
    // The setter applies the last known size, which is 1x1 before the first SizeChanged.
    set
    {
      _viewport = value;
      _viewport?.onSize(_width, _height);
    }
  }

  private void Log(string msg)
  {
    LogMessageEvent?.Invoke("TerraLensUserControl:" + msg);
  }
}

/// <summary>
/// DeleteObject releases the HBITMAP created by GetHbitmap in OnUpdate.
/// </summary>
internal class PlatformInvokeGDI32
{
  [DllImport("gdi32.dll")]
  public static extern IntPtr DeleteObject(IntPtr hDc);
}
