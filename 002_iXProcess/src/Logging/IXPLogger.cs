/*
 * Adapts three external logging interfaces to the application's DalveRix logger, so that messages
 * from the image engine, the licence component and the Terralens library all reach one sink. Each
 * method passes its message, its arguments and any exception unchanged to the DalveRix method for
 * the same level.
 */
using EngineUtils;
using DalveRix.Logging;
using System;

namespace iXProcess.Logging
{
	class ImageEngineLogger : EngineUtils.ILogger
	{
		public void LogError(Exception exception, string message, params object[] args)
		{
			DalveRix.Logging.Logger.LogError(exception, message, args);
		}

		public void LogError(string message, params object[] args)
		{
			DalveRix.Logging.Logger.LogError(message, args);
		}

		public void LogInformation(string message, params object[] args)
		{
			DalveRix.Logging.Logger.LogInformation(message, args);
		}

		public void LogDebug(string message, params object[] args)
		{
			DalveRix.Logging.Logger.LogDebug(message, args);
		}

		public void LogWarning(string message, params object[] args)
		{
			DalveRix.Logging.Logger.LogWarning(message, args);
		}

		public void LogDebug(Exception exception, string message, object[] args)
		{
			DalveRix.Logging.Logger.LogDebug(exception, message, args);
		}
	}

	/// <summary>
	/// Does the same forwarding as ImageEngineLogger, but for the P1License logging interface.
	/// </summary>
	class P1LicenseLogger : P1License.ILogger
	{
		public void LogError(Exception exception, string message, params object[] args)
		{
			DalveRix.Logging.Logger.LogError(exception, message, args);
		}

		public void LogError(string message, params object[] args)
		{
			DalveRix.Logging.Logger.LogError(message, args);
		}

		public void LogInformation(string message, params object[] args)
		{
			DalveRix.Logging.Logger.LogInformation(message, args);
		}

		public void LogDebug(string message, params object[] args)
		{
			DalveRix.Logging.Logger.LogDebug(message, args);
		}

		public void LogWarning(string message, params object[] args)
		{
			DalveRix.Logging.Logger.LogWarning(message, args);
		}

		public void LogDebug(Exception exception, string message, object[] args)
		{
			DalveRix.Logging.Logger.LogDebug(exception, message, args);
		}

	}

	class TerralensLogger : SolviZa.LogOutput
	{
		public override void onMessage(SolviZa.Log.Message msg)
		{
			// Every Terralens message is logged at information level, whatever its own severity,
			// and gets a prefix naming its source; only msg.text is passed on.
			DalveRix.Logging.Logger.LogInformation($"Terralens: {msg.text}");
		}
	}
}
