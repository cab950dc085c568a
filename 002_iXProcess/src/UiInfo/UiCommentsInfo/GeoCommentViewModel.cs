/*
 * Exposes one geo comment to a view. Title and Comment read and write straight through to the
 * comment object. A color picker, seeded with the comment's color, writes each color it reports
 * back to the comment. The delete and show-on-map button actions are passed on as events that
 * carry this view model, and the owner acts on them.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using iXProcess.EventGroups;
using iXProcess.Project;
using iXProcess.Resources.UserControls;
using iXProcess.Resources.UserControls.ColorPicker;

namespace iXProcess.UiInfo.UiCommentsInfo 
{
    internal class GeoCommentViewModel : PropertyChangedBase
    {
        private GeoComment _geoComment;

        public GeoCommentViewModel(
            GeoComment geoComment,
            UiConfigurationEventGroup uiConfigurationEventGroup)
        {
            _geoComment = geoComment;
            ColorPicker = new ColorPickerViewModel(_geoComment.Color, uiConfigurationEventGroup);
            // CurrentColor is also set explicitly after construction, so the picker shows the
            // comment's color from the start.
            ColorPicker.CurrentColor = _geoComment.Color;
            ColorPicker.OnColorChanged += ColorChanged;
        }

        private void ColorChanged(
            System.Windows.Media.Color color)
        {
            _geoComment.Color = color;
        }

        public void OnDelete()
        {
            Delete?.Invoke(this);
            // The picker is unhooked after the Delete handlers have run. After that, color changes
            // no longer reach the removed comment.
            ColorPicker.OnColorChanged -= ColorChanged;
        }

        public void OnShowOneMap()
        {
            ShowOnMap?.Invoke(this);
        }

        /// <summary>
        /// With no comment object held, the getter returns an empty string and the setter does
        /// nothing.
        /// </summary>
        public string Title
        {
            get 
            {
                if (_geoComment != null)
                    return _geoComment.Title;
                else
                    return ""; 
            }
            set
            {
                if (_geoComment != null)
                    _geoComment.Title = value;
            }
        }

        public string Comment
        {
            get 
            { 
                if (_geoComment != null)
                    return _geoComment.Comment; 
                else
                    return ""; 
            }
            set 
            {
                if (_geoComment != null)
                    _geoComment.Comment = value;
            }
        }
        
        /// <summary>
        /// Returns -1 when no comment object is held. Owners look rows up by this value.
        /// </summary>
        public int Id
        {
            get 
            {
                if (_geoComment != null)
                    return _geoComment.Id; 
                else
                    return -1;
            }
        }

        public event Action<GeoCommentViewModel> ShowOnMap;
        public event Action<GeoCommentViewModel> Delete;

        public ColorPickerViewModel ColorPicker { get; }
    }
}
