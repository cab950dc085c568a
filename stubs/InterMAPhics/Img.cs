// Stand-in for the native map engine's style and point helpers reached through IMG: a map style
// holds no labels, colour tables are not exported (nothing is written), and ECEF points are plain
// native objects.
public static unsafe partial class IMG
{
    public static ulong labelVector_size(void* labels)
    {
        return 0;
    }

    public static InterMAPhics.Label** labelVector_at(void* labels, ulong index)
    {
        throw new System.IndexOutOfRangeException("The map style holds no labels.");
    }

    /// <summary>Nothing is written by the stand-in, so the export reports an error.</summary>
    public static InterMAPhics.Error.ErrorType hardcopyUtility_exportS52ColorTables(sbyte* path)
    {
        return InterMAPhics.Error.ErrorType.ErrorTypeExportFailed;
    }

    public static InterMAPhics.ECEFPoint* createECEFPoint()
    {
        return (InterMAPhics.ECEFPoint*)InterMAPhics.Native.Create();
    }

    public static InterMAPhics.ECEFPoint* createECEFPoint(InterMAPhics.ECEFPoint* source)
    {
        InterMAPhics.ECEFPoint* point = createECEFPoint();
        InterMAPhics.Native.Copy(point, source);
        return point;
    }
}

namespace InterMAPhics
{
    public static partial class Error
    {
        public enum ErrorType
        {
            ErrorTypeNone = 0,
            ErrorTypeExportFailed = 1
        }
    }
}
