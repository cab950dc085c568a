/*
 * Opens one image file, reads its metadata and turns it into a ValidationResult: one InputData
 * entry per checked field, the serial numbers found, and a text note that starts with the file
 * name. The overall flag is the AND of every entry's flag, and a failure to load or read the file
 * makes the result invalid instead of throwing.
 */
using System.Text;

using ImageEngine.Contract;

using DalveRix.Logging;


namespace ObvoNo.Model.Validators;

internal static class ImageMetaDataValidator
{
    public static ValidationResult ValidateImage( string fileName )
    {
        ValidationResult result = new();

        string serialNo;

        StringBuilder sb = new();

        _ = Path.GetDirectoryName( fileName );
        string fileNamePart = Path.GetFileName( fileName );

        sb.AppendLine( fileNamePart );

        try
        {
            IRawImage img = EntryPoint.CreateImage( fileName );
            if ( img == null )
            {
                result.Info = $"Could not load metadata from image {fileName}";
                result.IsValid = false;
                Logger.LogWarning( result.Info );
                return result;
            }

            ImageMetadata meta = img.Metadata;
            img.Dispose();

            // Captures with a positive SensorUnitNumber are identified by the system serial number
            // and others by the camera's own serial. An empty serial is left out of SerialNoList,
            // and its entry is marked invalid.
            serialNo = meta.SensorUnitNumber > 0 ? meta.SystemSerialNumber : meta.CameraSerialNo;
            if ( !string.IsNullOrEmpty( serialNo ) )
            {
                result.SerialNoList.Add( serialNo );
            }

            result.IsValid = true;
            result.Data.Add( CheckStringProperty( "SerialNo", InputData.InputType.CameraSerial, serialNo ) );
            result.Data.Add( CheckDoubleProperty( "Longitude", InputData.InputType.Longitude, meta.Longitude ) );
            result.Data.Add( CheckDoubleProperty( "Latitude", InputData.InputType.Latitude, meta.Latitude ) );
            result.Data.Add( CheckDoubleProperty( "Altitude", InputData.InputType.Altitude, meta.Altitude ) );
            result.Data.Add( CheckDoubleProperty( "Pitch", InputData.InputType.Pitch, meta.Pitch ) );
            result.Data.Add( CheckDoubleProperty( "Roll", InputData.InputType.Roll, meta.Roll ) );
            result.Data.Add( CheckDoubleProperty( "Yaw", InputData.InputType.Yaw, meta.Yaw ) );

            InputData dateAndTimeData = new( InputData.InputType.Time, "Date/Time", "" );

            // When no timestamp source is usable, the Date/Time entry is marked invalid but never
            // added to Data, so only result.IsValid records the failure.
            DateTimeExtensions.TimestampSource source = meta.GetValidTimestampSource();
            if ( source == DateTimeExtensions.TimestampSource.None )
            {
                dateAndTimeData.IsValid = false;
                result.IsValid = false;
            }
            else
            {
                var timesourceStatus = DateTimeExtensions.GetTimestampSourceStatus( source );
                var dt = meta.GetDateTimeFromTimestampSource( source );
                // That year is taken to mean a camera clock that was never set. The entry is kept
                // with its time text but counts as invalid, and the explanation goes into Info.
                if ( dt.Year == 1970 )
                {
                    sb.AppendLine( "Time was not set on the camera, so exact time is wrong," );
                    sb.AppendLine( "this means, that e.g. sun angle compensation will be wrong" );
                    dateAndTimeData.Info = $"{source.ToString()}: {dt:g}";
                    dateAndTimeData.IsValid = false;
                    result.Data.Add( dateAndTimeData );
                }
                else
                {
                    dateAndTimeData.Info = $"{source.ToString()}: {dt:g}";
                    dateAndTimeData.IsValid = true;
                    result.Data.Add( dateAndTimeData );
                }
            }

            // result.IsValid was set to true before the checks, so this AND leaves it true only if
            // every entry passed; one zero coordinate is enough to fail it.
            foreach ( InputData d in result.Data )
            {
                result.IsValid &= d.IsValid;
            }

            result.Info = sb.ToString();

            return result;
        }
        catch ( Exception e )
        {
            // On an exception, Info stays unset and SerialNoList may already hold the serial.
            Logger.LogWarning( $"Unable to validate metadata for file {fileName}. Exception: {e.Message}" );
            result.IsValid = false;
            return result;
        }
    }

    private static InputData CheckDoubleProperty( string name, InputData.InputType type, double value )
    {
        InputData data = new( type, name, "" );
        // Exactly zero counts as missing, so a real coordinate or angle of 0 is reported invalid.
        // Any other value, negatives included, is valid and becomes the entry's Info.
        if ( value == 0 )
        {
            data.IsValid = false;
        }
        else
        {
            data.IsValid = true;
            data.Info = $"{value}";
        }

        return data;
    }

    private static InputData CheckStringProperty( string name, InputData.InputType type, string value )
    {
        InputData data = new( type, name, "" );
        if ( String.IsNullOrEmpty( value ) )
        {
            data.IsValid = false;
        }
        else
        {
            data.IsValid = true;
            data.Info = value ?? "";
        }

        return data;
    }

    /// <summary>
    /// Appends "name = value" or "name - Missing" to msg and returns whether the value was present.
    /// </summary>
    private static bool HasStringProperty( string name, string value, ref StringBuilder msg )
    {
        if ( string.IsNullOrEmpty( value ) )
        {
            msg.AppendLine( $"{name} - Missing" );
            return false;
        }

        msg.AppendLine( $"{name} = {value}" );
        return true;
    }
}
