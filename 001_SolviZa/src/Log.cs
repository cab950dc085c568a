/*
 * Declares the flag mask that classifies log messages, the message record, and the delegate type
 * that outputs receive. The private constructor stops outside code from creating a Log.
 */
using System;

namespace SolviZa{
	public partial class Log : BaseObject
	{
		/// <summary>
		/// The bits pack three fields: type in the low byte, severity in the next byte, and source
		/// in the upper 16 bits. For example, TypeWarning | SeverityHigh | SourceAPI is 0x00010402.
		/// </summary>
		[Flags]
		public enum Mask : uint
		{
			TypeAny = 0x000000FF,
			TypeDiagnostic = 0x00000001,
			TypeWarning = 0x00000002,
			TypeError = 0x00000004,
			TypeDeprecated = 0x00000008,
			SeverityAny = 0x0000FF00,
			SeverityNotice = 0x00000100,
			SeverityLow = 0x00000200,
			SeverityHigh = 0x00000400,
			SourceAny = 0xFFFF0000,
			SourceAPI = 0x00010000,
			SourceInternal = 0x00020000,
			SourceRenderer = 0x00040000,
			SourceServer = 0x00080000,
			SourceThirdParty = 0x00100000,
			SourceUser = 0x00200000
		}

		public partial class Message
		{
			public uint mask;
			public string text;
			public Log.Mask type;
			public Log.Mask severity;
			public Log.Mask source;
		}

		public delegate void Output( Log.Message msg);

		private Log(){ }

		public static void remove( LogOutput logOutput){
			if( logOutput != null)
				remove( logOutput.Output);
		}
	}
} // SolviZa
