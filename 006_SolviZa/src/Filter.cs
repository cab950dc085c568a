/*
 * Holds an enabled flag and an update event for subclasses that compute a boolean. Subclasses call
 * notifyUpdate when their result changes, and that raises the event to every handler subscribed
 * through addFilterListener.
 */
using System;
using System.Runtime.InteropServices;




namespace SolviZa
{
	public class Filter
	{
		
		public delegate void UpdateFilterEventHandler(object sender, EventArgs fe);

		public event UpdateFilterEventHandler ProcessUpdateFilterEvent;

		/// <summary>
		/// Only the handler is attached to the event. The listener argument takes no part in
		/// subscription, so removal must pass the same handler.
		/// </summary>
		public virtual void addFilterListener(IFilterListener listener, UpdateFilterEventHandler updateEvent)
		{
			this.ProcessUpdateFilterEvent += updateEvent;
		}

		
		public virtual void removeFilterListener(IFilterListener listener, UpdateFilterEventHandler updateEvent)
		{
			this.ProcessUpdateFilterEvent -= updateEvent;
		}

		/// <summary>
		/// Lets a subclass start disabled. The parameterless constructor below starts enabled.
		/// </summary>
		protected Filter([MarshalAs(UnmanagedType.U1)] bool enable)
		{
			this._enable = enable;
		}

		protected Filter()
		{
			this._enable = true;
		}

		public bool Enabled
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this._enable;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this._enable = value;
			}
		}
		
		
		public void notifyUpdate()
		{
			// Copying the event into a local before the null check keeps the invocation working
			// even if a handler is removed between the check and the call.
			UpdateFilterEventHandler updateFilterEventHandler = this.ProcessUpdateFilterEvent;
			EventArgs eventArgs = new EventArgs();
			if (updateFilterEventHandler != null)
			{
				updateFilterEventHandler(this, eventArgs);
			}
		}

		
		private bool _enable;
	}
}
