/*
 * Wraps one CameraConfiguration for display and editing. The view model tracks whether the camera
 * is selected, shows a selection border, and offers a displayed name that switches between a
 * derived geographical name and the configuration's own name depending on a shared orientation
 * flag. Property changes of the configuration are re-raised on this view model, which is how
 * PositionLayoutViewModel sees "ColorType" and "Position" changes. Static lists supply the choices
 * for position, colour type and orientation, and two brushes are resolved once from application
 * resources.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using VelvaTo.CameraSystem;
using System.Windows;
using System.Windows.Media;
using DalveRix.DataEvents;
using DalveRix.Logging;
using P1WindowsFoundation.UiMessageBox;

namespace iXProcess.UiCameraSelector
{
    class CameraConfigViewModel : PropertyChangedBase
    {
        public event Action<CameraConfigViewModel> SelectedChanged;

        public static List<CameraPosition> Positions { get; }
        public static List<CameraColor> ColorTypes { get; }
        public static List<CameraOrientation> Orientations { get; }
        
        private bool _isSelected;
        private CameraConfiguration _cameraConfiguration;
        /// <summary>
        /// Resolved in the static constructor; it stays null if the resource is missing or is not a
        /// SolidColorBrush.
        /// </summary>
        private static Brush _normalBrush;
        private static Brush _selectedBrush;
        /// <summary>
        /// Shared flag that decides which name the Name property returns.
        /// </summary>
        private readonly DataEvent<bool> _usePhysicalCameraOrientation;
       
        static CameraConfigViewModel()
        {
            Positions = new List<CameraPosition>
            {
                CameraPosition.Center, CameraPosition.Front, CameraPosition.Right,
                CameraPosition.Back, CameraPosition.Left
            };
            ColorTypes = new List<CameraColor> { CameraColor.RGB, CameraColor.NIR };
            Orientations = new List<CameraOrientation>
            { 
                CameraOrientation.Rotate0, CameraOrientation.Rotate90,
                CameraOrientation.Rotate180, CameraOrientation.Rotate270
            };

            // Resolved once for all instances, so the application resources must exist before the
            // first CameraConfigViewModel is created.
            _normalBrush = Application.Current.TryFindResource("FrameBrush") as SolidColorBrush;
            _selectedBrush = Application.Current.TryFindResource("SelectionBrush") as SolidColorBrush;
        }

        public CameraConfigViewModel(CameraConfiguration cameraConfiguration,string geoName, DataEvent<bool> usePhysicalCameraOrientation, List<string> serialNumbers)
        {
            CameraConfiguration = cameraConfiguration;
            OuterBorderBrush = _normalBrush;
            GeographicalName = geoName;
            // The list reference is kept as given; CameraSystemConfigViewModel passes its own list
            // here, so the cameras share it.
            SerialNumbers = serialNumbers;

            _usePhysicalCameraOrientation = usePhysicalCameraOrientation;

            // The handler forwards each PropertyChanged args object of the configuration to this
            // view model's OnPropertyChanged, keeping the same property names.
            EngineUtils.WeakEventHandler.PropertyChanged(CameraConfiguration, this, (configuration, a, args) => a.OnPropertyChanged(args));
        }

        public void OnSelected()
        {
            IsSelected = true;
        }

        public void UpdateName()
        {
            // The Name getter depends on a flag from outside, so the change has to be announced by
            // hand when that flag changes.
            NotifyOfPropertyChange(nameof(Name));
        }
        
        //This is needed to avoid updates of the name while the user is typing.
        public void TextBoxEnterUpdate(ActionExecutionContext context)
        {
            {
                // Any event other than a key event is ignored, as is any key other than Enter.
                if (!(context.EventArgs is System.Windows.Input.KeyEventArgs evArg))
                    return;
                var sender = context.Source as System.Windows.Controls.TextBox;
                if (sender == null)
                    return;
                if (evArg.Key == System.Windows.Input.Key.Enter)
                {
                    var prop = System.Windows.Controls.TextBox.TextProperty;
                    var binding = System.Windows.Data.BindingOperations.GetBindingExpression(
                        sender, prop);
                    if (binding != null)
                    {
                        // Pushes the typed text into the bound source now. This also runs the Name
                        // setter and its validation.
                        binding.UpdateSource();
                        System.Windows.Input.Keyboard.ClearFocus();
                    }

                    // The walk starts at the TextBox's logical Parent, then climbs the visual tree
                    // and moves focus to the first focusable UIElement, so the TextBox loses
                    // keyboard focus.
                    for (var parent = sender.Parent; parent != null; parent = System.Windows.Media.VisualTreeHelper.GetParent(parent))
                    {
                        if (parent is System.Windows.UIElement uiParent && uiParent.Focusable)
                        {
                            uiParent.Focus();
                            break;
                        }
                    }
                }
            }
        }

        public CameraConfiguration CameraConfiguration
        {
            get => _cameraConfiguration;
            set => Set(ref _cameraConfiguration, value);
        }

        public string Name
        {
            get
            {
                // When the flag is false, the geographical name is shown and the configuration's
                // Name is not used.
                if (!_usePhysicalCameraOrientation.Data)
                {
                    return GeographicalName;
                }
                return _cameraConfiguration.Name;
            }
            set
            {
                // An invalid name leaves the configuration unchanged, logs a warning, and shows
                // the validation message in a popup.
                if (_cameraConfiguration.IsValidName(value, out string err))
                {
                    _cameraConfiguration.Name = value;
                }
                else
                {
                    Logger.LogWarning($"CameraConfigViewModel: Id={_cameraConfiguration.Id}. tried to se invalid name");
                    PopupMessage.Show(-1, "Error", err, null, true);
                }
            }
        }

        public string GeographicalName { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Set returns true only when the value actually changes, so the brush swap and
                // SelectedChanged run only on a real toggle.
                if (Set(ref _isSelected, value))
                {
                    OuterBorderBrush = _isSelected ? _selectedBrush : _normalBrush;
                    NotifyOfPropertyChange(() => OuterBorderBrush);
                    SelectedChanged?.Invoke(this);
                }
            }
        }

        public Brush OuterBorderBrush { get; set; }

        private List<string> _sn = new List<string>();
        /// <summary>
        /// Replaced as a whole by CameraSystemConfigViewModel.UpdateSerialNumbers; the setter
        /// raises a change only when a different reference is assigned.
        /// </summary>
        public List<string> SerialNumbers { get => _sn; set => Set(ref _sn, value); }
    }
}
