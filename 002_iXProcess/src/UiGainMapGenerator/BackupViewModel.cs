/*
 * One backup folder entry under a camera. Left clicks toggle its selection, and each real change
 * is reported through OnSelectedChanged with whether Ctrl was held. Delete and restore are handed
 * to the owning CameraViewModel, which does the file work and drops the entry from its list.
 */
using System;
using System.IO;
using System.Windows.Input;

namespace iXProcess.UiGainMapGenerator
{
    internal class BackupViewModel : Caliburn.Micro.PropertyChangedBase
    {
        private bool _isSelected;
        public event Action<BackupViewModel,bool,bool> OnSelectedChanged;

        public BackupViewModel(CameraViewModel camera, string name, string directory)
        {
            // The folder name gets a display prefix; Directory keeps the full path.
            Name = "Backup: " + name;
            Camera = camera;
            Directory = directory;
        }

        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedMember.Global
        // ReSharper disable once UnusedParameter.Global
        public void OnClick(object sender, MouseButtonEventArgs e)
        {
            // Only a pressed left button toggles selection.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                IsSelected = !IsSelected;
            }
        }

        public void OnOpenFolder()
        {
            // Opens Explorer with the backup folder highlighted in its parent.
            System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + Directory + "\"");
        }

        public void OnDelete()
        {
            Camera.DeleteBackup(this);
        }

        public void OnRestore()
        {
            Camera.RestoreBackup(this);
        }

        public string Name { get; }
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The event fires only on a real change. The Ctrl state read at that moment lets
                // the listener tell a multi-select from a single select.
                if (Set(ref _isSelected, value))
                {
                    bool ctrlKey = Keyboard.IsKeyDown(Key.LeftCtrl) ||
                                   Keyboard.IsKeyDown(Key.RightCtrl);
                    OnSelectedChanged?.Invoke(this, IsSelected, ctrlKey);
                }
            }
        }

        public CameraViewModel Camera { get; }

        public string Directory { get; }
    }
}
