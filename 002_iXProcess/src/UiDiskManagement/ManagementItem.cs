/*
 * Holds the settings for one copy destination: the root folder, starting at the user's Pictures
 * folder, and a token service that builds the folder name. DestinationPathExample joins the two
 * and is rebuilt when the root changes. The folder-name editor is created lazily on first access,
 * and only then is the item subscribed to the service's changes, so token edits update the example
 * only after that first access.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using iXProcess.UiInfo.UiProcessImagesInfo.ImageFilename;
using iXProcess.UiDiskManagement.TokenBuildingService;
using EngineUtils;
using P1WindowsFoundation.FileNameBuilder;

namespace iXProcess.UiDiskManagement
{
    internal class ManagementItem : PropertyChangedBase
    {
        private FileNameBuildingViewModel? _folderNameBuildingViewModel;

        public ManagementItem()
        {
            FolderNameService = new DiskManagementBuildingService();
            // Gives the example a value at once, built from the default root and the service's
            // initial token example.
            UpdateExampleDestination();
        }

        public FileNameBuildingViewModel FolderNameBuildingViewModel
        {
            get
            {
                if (_folderNameBuildingViewModel is null)
                {
                    _folderNameBuildingViewModel = new (FolderNameService, 1);
                    var invalidCharacters = Path.GetInvalidPathChars();
                    // Restricts the editor to characters allowed in a path, since its output
                    // becomes a folder name.
                    _folderNameBuildingViewModel.SetInvalidCharacters(invalidCharacters);

                    SubscribeToFileNameService(FolderNameService);
                }

                return _folderNameBuildingViewModel;
            }
        }

        private string _destinationPathExample = "";
        private string _destinationRootDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

        public string DestinationRootDirectory
        {
            get => _destinationRootDirectory;
            set
            {
                // The example is rebuilt after the root change is raised, so a listener for
                // DestinationRootDirectory may still see the old example.
                _destinationRootDirectory = value;
                NotifyOfPropertyChange(nameof(DestinationRootDirectory));
                UpdateExampleDestination();
            }
        }

        public string DestinationPathExample
        {
            get => _destinationPathExample;
            set => Set(ref _destinationPathExample, value);
        }

        public DiskManagementBuildingService FolderNameService { get; }

        private void SubscribeToFileNameService(IFileNameBuildingService service)
        {
            WeakEventHandler.PropertyChanged(service, this, (_, b, __) => {  b.UpdateExampleDestination();});
        }

        public void UpdateExampleDestination()
        {
            // For example, root "D:\Out" with token example "Flight01" gives "D:\Out\Flight01".
            DestinationPathExample = $"{DestinationRootDirectory}\\{FolderNameService.TokenExample}";
        }
    }
}
