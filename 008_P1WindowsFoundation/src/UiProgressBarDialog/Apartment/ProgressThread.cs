/*
 * Runs a background STA thread with its own WPF dispatcher loop, so work can be queued to it apart
 * from the main UI thread. Test and Exit post to that loop.
 */
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using DalveRix.Logging;

namespace P1WindowsFoundation.UiProgressBarDialog.Apartment
{
	internal class ProgressThread
	{
		private readonly Thread _thread;
		private bool _shouldClose;
		private readonly AutoResetEvent _isStarted = new AutoResetEvent(false);

		public Dispatcher Dispatcher { get; private set; }

		public ProgressThread()
		{
			_thread = new Thread(ThreadMain);
			_thread.SetApartmentState(ApartmentState.STA);
			_thread.Priority = ThreadPriority.Normal;
			_thread.IsBackground = true;
			_thread.Name = "ProgressThread";
			_thread.Start();
			// Blocks until ThreadMain signals, which happens only after it has assigned
			// Dispatcher, so callers can use the property once construction returns.
			_isStarted.WaitOne();
		}

		private void ThreadMain()
		{
			Dispatcher = Dispatcher.CurrentDispatcher;

			if (_shouldClose)
			{
				return;
			}

			_isStarted.Set();
			Dispatcher.Run();
		}

		public void Test(string msg)
		{
			Dispatcher.BeginInvoke(() =>
			{
				Logger.LogDebug(msg); 
			});
		}

		public void Exit()
		{
			Dispatcher.BeginInvokeShutdown(DispatcherPriority.Normal);
		}
	}
}
