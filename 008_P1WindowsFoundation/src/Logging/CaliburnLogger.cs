/*
 * Adapts Caliburn.Micro's logging interface to the shared Logger, formatting info and warning
 * messages and prefixing them with "Cal:". The type argument is ignored.
 */
using Caliburn.Micro;
using DalveRix.Logging;
using System;

namespace P1WindowsFoundation.Logging;

public class CaliburnLogger : ILog
{
    public CaliburnLogger(Type type)
    {
    }

    public void Error(Exception exception)
    {
        Logger.LogError("CaliburnException", exception);
    }

    public void Info(string format, params object[] args)
    {
        Logger.LogInformation("Cal:{0}", string.Format(format, args));
    }

    public void Warn(string format, params object[] args)
    {
        Logger.LogWarning("Cal:{0}", string.Format(format, args));
    }
}
