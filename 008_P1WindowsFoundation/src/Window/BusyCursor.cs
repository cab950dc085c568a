/*
 * Disposable wrapper that creates a UiBusyNoCursorViewModel on construction and closes it on Close
 * or Dispose, so a using block brackets the busy work.
 */
using System;

namespace P1WindowsFoundation.Window
{
	public class BusyCursor : IDisposable
	{
		private UiBusyNoCursorViewModel _busyCursor;

		public BusyCursor()
		{
			if (_busyCursor != null)
			{
				_busyCursor.Close();
				_busyCursor = null;
			}

			_busyCursor = new UiBusyNoCursorViewModel();
		}

		public void Close()
		{
			if (_busyCursor != null)
			{
				_busyCursor.Close();
				_busyCursor = null;
			}
		}

		public void Dispose()
		{
			Close();
		}
	}
}
