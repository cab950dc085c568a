/*
 * Base wrapper for native web services: subclasses attach their pointer after the protected
 * constructor, the public one attaches a given pointer directly, and two converters map the
 * Protocol enum between managed and native.
 */
using System;

namespace SolviZa
{
	public class WebService : Container
	{
		public enum Protocol
		{
			HTTP = 80
		}

		public static InterMAPhics.WebService.Protocol ProtocolToNative(Protocol inType)
		{
			// Both converters ignore their argument and return HTTP, the only protocol defined,
			// with value 80.
			return (InterMAPhics.WebService.Protocol) Protocol.HTTP;
		}

		public static WebService.Protocol ProtocolToManaged(InterMAPhics.WebService.Protocol inType)
		{
			return WebService.Protocol.HTTP;
		}

		public unsafe InterMAPhics.WebService* getNativeObject()
		{
			return (InterMAPhics.WebService*)base.getNativeObject();
		}

		protected WebService()
		{
		}
				
		public unsafe WebService(InterMAPhics.WebService* source)
		{
			bool isSuccess = false;

			try
			{
				base.setNativeObject((InterMAPhics.Object*)source);
				isSuccess = true;
			}
			finally
			{
				if (!isSuccess)
				{
					base.Dispose(true);
				}
			}
		}
	}
}
