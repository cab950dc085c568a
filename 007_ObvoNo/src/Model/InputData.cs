/*
 * Describes one input item: its kind, a name, extra info text and whether it passed validation.
 */
using System;

namespace ObvoNo.Model
{
    public class InputData
    {
        #region CTors
        /// <summary>
        /// isValid defaults to false, so an item is not valid unless the caller says so.
        /// </summary>
        public InputData( InputType type, string name, string info = "", bool isValid = false) 
        { 
            Type = type;
            Name = name;
            Info = info;
            IsValid = isValid;
        }
        /// <summary>
        /// This parameterless constructor leaves Type as NotSet, which is the enum's first value.
        /// </summary>
        public InputData() { }
        #endregion
        /// <summary>
        /// Values number from 0 in declaration order, so NotSet is the default value of a fresh
        /// InputType.
        /// </summary>
        public enum InputType
        { 
            NotSet,
            EoFile,
            Generic, 
            CameraSerial,
            Longitude,
            Latitude,
            Altitude,
            Pitch,
            Yaw,
            Roll,
            Time,
            CameraConfiguration,
            RawFilePath,
            GpsWeekSeconds,
            GpsWeeks
        }
        public InputType Type { get; set; }
        public bool IsValid { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Info { get; set; } = string.Empty;
    }
}
