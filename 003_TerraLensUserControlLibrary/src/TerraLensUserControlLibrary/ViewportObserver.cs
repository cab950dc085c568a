using System.Threading;
using SolviZa;

namespace TerraLensUserControlLibrary;

/// <summary>
/// Runs an endless loop on its own thread from construction onward, forwarding every render
/// notification to the delegate.
/// </summary>
internal class ViewportObserver
{
  protected DelegateViewObserver _observers;
  private Viewport2D _theViewport;
  private Thread _thread;

  public ViewportObserver(Viewport2D theViewport, DelegateViewObserver theDelegate)
  {
    this._observers += theDelegate;
    this._theViewport = theViewport;
    ThreadStart threadStart = new ThreadStart(this.waitForNotification);
    this._thread = new Thread(threadStart);
    this._thread.IsBackground = true;
    this.start();
  }

  public void waitForNotification()
  {
    while (true)
    {
      int renderStatus = this._theViewport.waitForRender();
      bool hasMoreTiles = true;
      if (renderStatus == 1)
        hasMoreTiles = false;
      // Invoked on the observer thread, so handlers that touch WPF objects must marshal to the
      // dispatcher.
      this._observers(this._theViewport, hasMoreTiles);
    }
  }

  public void start()
  {
    // Thread.Start throws on a thread that already ran, so this guard only prevents a second start
    // while running; the Background flag is masked out, as a running background thread reports it.
    if ((this._thread.ThreadState & ~System.Threading.ThreadState.Background) != System.Threading.ThreadState.Running)
      this._thread.Start();
  }

  public void stop()
  {
    _ = this._thread.ThreadState;
  }
}
