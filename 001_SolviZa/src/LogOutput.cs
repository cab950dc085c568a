/*
 * Base for log sinks. Output lazily builds one Log.Output delegate that forwards to the virtual
 * onMessage, and disposing removes that delegate from Log.
 */
using System;

namespace SolviZa{
	public abstract class LogOutput : IDisposable
	{
		private Log.Output m_output;

		public LogOutput(){ }

		public virtual void onMessage( Log.Message msg){ }

		public virtual void onRemove(){ }

		public Log.Output Output
		{
			get {
				// The delegate is cached, so each read returns the same delegate instance.
				if( m_output == null)
					m_output = new Log.Output( logDelegate);
				return m_output;
			}
		}

		private void logDelegate( Log.Message msg){
			onMessage( msg);
		}

		protected virtual void Dispose( bool disposing){
			if( disposing)
				Log.remove( Output);
		}

		public void Dispose(){
			Dispose( true);
			GC.SuppressFinalize( this);
		}
	}
} // SolviZa
