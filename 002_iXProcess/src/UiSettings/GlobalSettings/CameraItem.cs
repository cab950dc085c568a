/*
 * Holds one camera entry for a settings list: display text, name, a checked flag and an
 * orientation picked from a dropdown. The orientation is stored as a CameraOrientation value but
 * exposed to the view as its name string, and Rotations supplies every enum name as the dropdown's
 * choices.
 */
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using VelvaTo.CameraSystem;
using DalveRix.DataEvents;
using P1WindowsFoundation.Window;
using System;
using System.Collections.Generic;
using System.Linq;

namespace iXProcess.UiSettings.GlobalSettings
{
    class CameraItem : PropertyChangedBase
    {
        public string? Text { get; set; }
        public string? Name { get; set; }
        public bool IsChecked { get; set; }

        private CameraOrientation _valueDrop;

        /// <summary>
        /// Builds a new list on each read, in enum declaration order, so raising "Rotations" makes
        /// the view read a fresh copy.
        /// </summary>
        public List<string> Rotations => Enum.GetValues(typeof(CameraOrientation)).Cast<CameraOrientation>().Select((CameraOrientation v) => v.ToString()).ToList();

        public string OnRotationDrop
        {
            get
            {
                return _valueDrop.ToString();

            }
            set
            {
                // Enum.Parse accepts only a CameraOrientation member name (or numeric text); any
                // other string throws and leaves _valueDrop unchanged.
                _valueDrop = (CameraOrientation)Enum.Parse(typeof(CameraOrientation), value);
                NotifyOfPropertyChange("OnRotationDrop");
            }
        }

        public void OnRotationPreviewDrop()
        {
            NotifyOfPropertyChange("Rotations");
        }
    }
}
