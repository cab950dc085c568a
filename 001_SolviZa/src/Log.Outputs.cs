using System;
using System.Collections.Generic;

namespace SolviZa{
	/// <summary>
	/// The outputs registered with the engine's log, and the delivery of its messages to them.
	/// </summary>
	public partial class Log
	{
		private static readonly List<Log.Output> outputs = new List<Log.Output>();

		static Log(){
			InterMAPhics.EngineLog.Handler = deliver;
		}

		/// <summary>
		/// Hands a message of the engine to every output registered.
		/// </summary>
		private static void deliver( uint mask, string text){
			Message msg = new Message{ mask = mask, text = text, type = (Mask)mask & Mask.TypeAny, severity = (Mask)mask & Mask.SeverityAny, source = (Mask)mask & Mask.SourceAny };
			Log.Output[] current;
			lock( outputs)
				current = outputs.ToArray();
			foreach( Log.Output output in current)
				output( msg);
		}

		public partial class Message
		{
			public string toString(){
				return text + Environment.NewLine;
			}
		}

		public static void add( Log.Output output){
			lock( outputs)
				outputs.Add( output);
		}

		public static void add( LogOutput logOutput){
			if( logOutput != null)
				add( logOutput.Output);
		}

		public static void remove( Log.Output output){
			lock( outputs)
				outputs.Remove( output);
		}
	}
} // SolviZa
