/*
 * Shows a busy window on a dedicated thread and keeps a shared count of open indicators.
 * UiBusyNoCursorViewModel adds one to the static BusyCursorEvent count when it is built and
 * removes one in Close. BusyNoCursorThread starts an STA background thread that creates and shows
 * a BusyNoCursor and then runs that thread's dispatcher loop. Its constructor waits for the thread
 * to capture the dispatcher. Close must run on that dispatcher: it closes the window there and
 * then shuts the loop down.
 */
using System;
using System.Threading;
using DalveRix.DataEvents;
using DalveRix.Logging;
using DalveRix.Localization;
using System.Windows;

using System.Windows.Threading;

namespace P1WindowsFoundation.Window
{
	public class UiBusyNoCursorViewModel : IBusyCursor
	{
		/// <summary>
		/// Static, so the count covers every instance; locking on the event object keeps
		/// read-modify-write updates from interleaving.
		/// </summary>
		public static DataEvent<int> BusyCursorEvent = new DataEvent<int>("BusyCursor", 0);

		private BusyNoCursorThread _thread;

		public UiBusyNoCursorViewModel()
		{
			_thread = new BusyNoCursorThread();

			lock (BusyCursorEvent)
			{
				BusyCursorEvent.Data = BusyCursorEvent.Data + 1;
			}
		}

		public void Show()
		{
		}

		public void Close()
		{
			if (_thread != null)
			{
				_thread.Close();
				_thread = null;
			}

			lock (BusyCursorEvent)
			{
				// Clamped at zero, so at 0 a further Close leaves 0 instead of going negative.
				BusyCursorEvent.Data = Math.Max(BusyCursorEvent.Data - 1, 0);
			}
		}
	}

	public class BusyNoCursorThread
	{
		private readonly AutoResetEvent _isStarted = new AutoResetEvent(initialState: false);
		private IBusyCursor _busyNoCursor;
		private Thread _busyWindowThread;
		private bool _shouldClose;
		Dispatcher _dispatcher;

		public BusyNoCursorThread()
		{
			_busyWindowThread = new Thread(ThreadMain);
			// WPF windows need an STA thread, and IsBackground keeps this thread from holding the
			// process open at exit.
			_busyWindowThread.SetApartmentState(ApartmentState.STA);
			_busyWindowThread.Priority = ThreadPriority.Normal;
			_busyWindowThread.IsBackground = true;
			_busyWindowThread.Start();
			// Blocks until ThreadMain has published _dispatcher, which Close needs to reach the
			// window.
			_isStarted.WaitOne();
		}

		public void Close()
		{
			if (_dispatcher == null)
			{
				// closed before thread ran
				_shouldClose = true;
				return;
			}

			// Invoke runs synchronously on the window's own thread, the only thread allowed to
			// close it; any failure is logged, not rethrown.
			_dispatcher?.Invoke(() => {
				try
				{
					_busyNoCursor.Close();
				}
				catch (Exception e)
				{
					Logger.LogWarning("Exception in busy without cursor thread : " + e.Message);
				}
			});

			// Ends Dispatcher.Run, so ThreadMain returns and the thread exits.
			_dispatcher?.BeginInvokeShutdown(DispatcherPriority.Normal);
			_shouldClose = true;
			_busyNoCursor = null;
			_busyWindowThread = null;
		}

		private void ThreadMain()
		{
			if (_shouldClose)
			{
				return;
			}

			_busyNoCursor = new BusyNoCursor();
			_busyNoCursor.Show();
			// Captured before signalling, so the waiting constructor sees a non-null dispatcher.
			_dispatcher = Dispatcher.CurrentDispatcher;
			_isStarted.Set();

			// A Close that came in while the window was being created is handled here, before the
			// loop starts.
			if (_shouldClose)
			{
				_busyNoCursor.Close();
				return;
			}

			// Enters the dispatcher loop for this thread
			Dispatcher.Run();
		}
	}
}
