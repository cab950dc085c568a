/*
 * Reference-counted wait cursor. Every instance adds one to a static counter. An instance built on
 * the UI thread also saves the current override cursor and shows Wait. Dispose removes one per
 * instance, and the saved cursor is restored when the count reaches zero on the UI thread. An
 * instance never disposed is disposed by its finalizer on the UI dispatcher.
 */
using DalveRix.Logging;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Cursor = System.Windows.Input.Cursor;

namespace P1WindowsFoundation.Window
{
	public class UiBusyCursor : IBusyCursor, IDisposable
    {
		private static Cursor _restoreCursor = null;
		private static object _lock = new object();
		static int _counter = 0;
		private bool _isDisposed;

        public UiBusyCursor()
        {
			lock (_lock)
			{
				if (Thread.CurrentThread == System.Windows.Application.Current.Dispatcher.Thread)
				{
					// Saves only when Wait is not already shown, so nested instances never store
					// Wait as the cursor to restore.
					if (Mouse.OverrideCursor != Cursors.Wait)
					{
						_restoreCursor = Mouse.OverrideCursor;
						Mouse.OverrideCursor = Cursors.Wait;
					}
				}
				_counter++;
			}
        }

		~UiBusyCursor()
		{
			if (!_isDisposed)
			{
				Logger.LogWarning("UiBusyCursor: Someone has forgotten to dispose a busy-cursor!");
				System.Windows.Application.Current.Dispatcher.Invoke(() =>
				{
					Dispose();
				});
			}
		}
		public void Dispose()
        {
			lock (_lock)
			{
				// Makes repeated Dispose or Close calls no-ops, so each instance takes one off the
				// counter. With two instances, the first dispose leaves 1 and Wait stays; the
				// second brings 0 and restores the cursor.
				if (_isDisposed) { return; }

				_counter--;
				if (_counter == 0 && Thread.CurrentThread == System.Windows.Application.Current.Dispatcher.Thread)
				{
					Mouse.OverrideCursor = _restoreCursor;
				}
				_isDisposed = true;
			}
		}

		public void Show()
		{
		}

		public void Close()
		{
			Dispose();
		}
	}
}
