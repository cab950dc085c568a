/*
 * Checks whether a file can be read as a capture log in the given format and reports which key
 * fields it holds. IsCsvFile reads the file through IgiImageLogReader and looks only at the first
 * CaptureInfo it returns. When GPS week or week-seconds are zero, it fills them in from that
 * record's DateTime. Each field then becomes an InputData through CheckString or CheckDouble, and
 * AddData keeps only the items that passed, so result.Data lists just the fields that carry a
 * value. Any exception from reading is logged and returned as an invalid result instead of being
 * thrown.
 */
using ObvoNo.Model.ImageLog;
using ObvoNo.Model.Readers;
using DalveRix.Logging;
using P1WindowsFoundation.ProjectLog;

namespace ObvoNo.Model.Validators
{
    internal static class CsvFileValidator
    {
        public static ValidationResult IsCsvFile(string fileName, ImageLogFormat format, ProjectLog projectLog)
        {
            var result = new ValidationResult();
            try
            {
                IgiImageLogReader igiReader = new IgiImageLogReader(projectLog);
                List<string> fileNameList = [fileName];
                var imageObservationList = igiReader.ReadLogFiles(fileNameList, format);
                // An empty list means the reader produced no records, so the file is rejected
                // before index 0 is used.
                if (imageObservationList.Count == 0)
                {
                    result.Info = $"Unable to interpret file";
                    result.IsValid = false;
                    return result;
                }
                CaptureInfo imageObservation = imageObservationList[0];
                DateTime dt = imageObservation.DateTime;
                // A zero GPS time is taken as not supplied and is derived from the DateTime so the
                // GPS checks below can still pass; this changes the CaptureInfo object itself.
                if (imageObservation.GPSWeekSeconds == 0)
                {
                    imageObservation.GPSWeekSeconds = ImageMetadataReader.CalculateGPSWeekSeconds(dt);
                }
                if (imageObservation.GPSWeek == 0)
                {
                    imageObservation.GPSWeek = ImageMetadataReader.CalculateGpsWeeks(dt);
                }


                // Items with an empty or zero value are dropped by AddData, so a missing field
                // simply does not appear in result.Data.
                AddData(result.Data, CheckString(InputData.InputType.CameraSerial, null, imageObservation.CameraSerialNo));
                AddData(result.Data, CheckString(InputData.InputType.CameraConfiguration, null, imageObservation.CameraConfigName));
                AddData(result.Data, CheckString(InputData.InputType.RawFilePath, null, imageObservation.RawFilePath));
                AddData(result.Data, CheckDouble(InputData.InputType.Longitude, null, imageObservation.Longitude));
                AddData(result.Data, CheckDouble(InputData.InputType.Latitude, null, imageObservation.Latitude));
                AddData(result.Data, CheckDouble(InputData.InputType.Altitude, null, imageObservation.Altitude));
                AddData(result.Data, CheckDouble(InputData.InputType.Pitch, null, imageObservation.Pitch));
                AddData(result.Data, CheckDouble(InputData.InputType.Yaw, null, imageObservation.Yaw));
                AddData(result.Data, CheckDouble(InputData.InputType.Roll, null, imageObservation.Roll));
                AddData(result.Data, CheckDouble(InputData.InputType.GpsWeekSeconds, "GPSWeekSeconds", imageObservation.GPSWeekSeconds));
                AddData(result.Data, CheckDouble(InputData.InputType.GpsWeeks, null, imageObservation.GPSWeek));

                result.IsValid = true;
                return result;
            }
            catch (Exception ex)
            {
                Logger.LogWarning($"Exception: {ex.Message}");
                result.Info = $"Unable to read file. Exception: {ex.Message}";
                result.IsValid = false;
                return result;
            }
        }

        /// <summary>
        /// Skips null items and items marked invalid.
        /// </summary>
        private static void AddData(List<InputData> list, InputData item)
        {
            if (item != null && item.IsValid)
            {
                list.Add(item);
            }
        }

        private static InputData CheckString(InputData.InputType type, string name, string value)
        {
            InputData data = new(type, name, "", false);
            if (string.IsNullOrEmpty(name))
            {
                data.Name = type.ToString();
            }
            if (!string.IsNullOrEmpty(value))
            {
                data.Info = value;
                data.IsValid = true;
            }
            return data;
        }

        /// <summary>
        /// Zero counts as no value, so a latitude of exactly 0 yields an invalid item with empty
        /// Info. When name is null or empty, the enum name becomes the item name.
        /// </summary>
        private static InputData CheckDouble(InputData.InputType type, string name, double value)
        {
            InputData data = new(type, name, "", false);
            if (string.IsNullOrEmpty(name))
            {
                data.Name = type.ToString();
            }
            if (value != 0)
            {
                data.Info = $"{value}";
                data.IsValid = true;
            }
            return data;
        }
    }
}
