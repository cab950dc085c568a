/*
 * Wraps either a ProcessJob or one of its ImageJobs as a tree node for a WPF view. For a process
 * job, Children holds one node per stored image. Each node subscribes to its job's PropertyChanged
 * event, turns the job's state into an integer IconColor from the private IndicatorColor scale,
 * and may mark itself visible. The IsVisible setter shows a busy cursor and closes it once the
 * dispatcher reaches application-idle priority. It raises its own change notification only when
 * the supplied auto-scroll callback returns true.
 */
using iXProcess.Project;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ProcessState = iXProcess.Project.ProcessJob.JobState;
using ImageState = iXProcess.Project.ImageJob.ProcessState;
using Caliburn.Micro;

namespace iXProcess.UiInfo.UiProcessImagesInfo
{
    internal class JobItem : PropertyChangedBase
    {
        public string Name { get; set; } = "?";
        public string ToolTip { get; set; } = "";
        /// <summary>
        /// The constructor that runs decides this value: true for process-job nodes and false for
        /// image nodes, and IsImageJob always holds the opposite.
        /// </summary>
        public bool IsProcessJob { get; private set; } = true;
        public ObservableCollection<JobItem> Children { get; } = new ObservableCollection<JobItem>();

        /// <summary>
        /// Builds a process node with one child per entry of job.StoredImages. Each child's name is
        /// looked up in projectManager.FullSet.Images by the image's unique id, and the tooltip
        /// counts the images, so three stored images give "3 Images".
        /// </summary>
        public JobItem(ProjectManager projectManager, ProcessJob job, Func<bool> isAutoScrollEnabled)
        {
            Job = job;
            IsProcessJob = true;
            IsImageJob = false;
            _isAutoScrollEnabled = isAutoScrollEnabled;
            foreach (var imageJob in job.StoredImages)
            {
                Children.Add(new JobItem(projectManager, imageJob, isAutoScrollEnabled) { Name = projectManager.FullSet.Images[imageJob.ImageUniqueId].GeographicNiceName });
            }
            ToolTip = $"{job.StoredImages.Count} Images";
            job.PropertyChanged += ProcessJobPropertyChanged;
        }

        /// <summary>
        /// Builds an image node with Job left null. Name stays "?" unless the caller sets it, as
        /// the process constructor does through an object initializer.
        /// </summary>
        public JobItem(ProjectManager projectManager, ImageJob imageJob, Func<bool> isAutoScrollEnabled)
        {
            Job = null;
            ImageJob = imageJob;
            _isAutoScrollEnabled = isAutoScrollEnabled;
            IsProcessJob = false;
            IsImageJob = true;
           imageJob.PropertyChanged += ImageJobPropertyChanged;

        }
        /// <summary>
        /// Only valid on image nodes, because ImageJob is null on process nodes. Name has a plain
        /// setter, so the change is raised here explicitly.
        /// </summary>
        public void UpdateName()
        {
             Name = ImageJob.ImageData.GeographicNiceName;
            NotifyOfPropertyChange(() => Name);
        }

        /// <summary>
        /// Only a State change recolours the icon; for example, Processed gives IconColor 3. Any
        /// property change, whether State or not, sets IsVisible to true.
        /// </summary>
        private void ImageJobPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ImageJob.State))
            {
                switch (ImageJob.State)
                {
                    case ImageState.Failed:
                        IconColor = (int)IndicatorColor.kFailedColor;
                        break;
                    case ImageState.InProcess:
                        IconColor = (int)IndicatorColor.kRunningColor;
                        break;
                    case ImageState.Processed:
                        IconColor = (int)IndicatorColor.kCompletedColor;
                        break;
                    case ImageState.Pending:
                        IconColor = (int)IndicatorColor.kReadyColor;
                        break;
                    case ImageState.ProcessedWarning:
                        IconColor = (int)IndicatorColor.kWarningColor;
                        break;
                    default:
                        IconColor = (int)IndicatorColor.kNoColor;
                        break;
                }
            }
            IsVisible = true;
        }

        /// <summary>
        /// Reads Job.State on every property change, no matter which property changed. Only the
        /// failed-type states and Finished force the node visible, while Running and Ready only
        /// recolour it.
        /// </summary>
        private void ProcessJobPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
            switch (Job.State)
            {
                case ProcessState.Interrupted:
                case ProcessState.FinishedWithIssues:
                case ProcessState.Cancelled:
                    IconColor = (int)IndicatorColor.kFailedColor;
                    IsVisible = true;
                    break;
                case ProcessState.Running:
                    IconColor = (int)IndicatorColor.kRunningColor;
                    break;
                case ProcessState.Finished:
                    IconColor = (int)IndicatorColor.kCompletedColor;
                    IsVisible = true;
                    break;
                case ProcessState.Ready:
                    IconColor = (int)IndicatorColor.kReadyColor;
                    break;
                default:
                    IconColor = (int)IndicatorColor.kNoColor;
                    break;
            }
         }

        public ProcessJob Job { get; }
        public ImageJob ImageJob { get; }
        private bool _isHighLighted;
        private bool _isInFocus;
        private bool _isVisible;
        private Func<bool> _isAutoScrollEnabled;
        /// <summary>
        /// Values are cast to int before they are stored in IconColor; -1 marks failure and 0 means
        /// no colour.
        /// </summary>
        private enum IndicatorColor
        {
            kFailedColor = -1,
            kNoColor = 0,
            kReadyColor = 1,
            kRunningColor = 2,
            kCompletedColor = 3,
            kWarningColor = 4,
        };

        public bool IsInFocus { get => _isInFocus; set => Set(ref _isInFocus, value); }

        public bool IsVisible
        {
            get => _isVisible;
            // Each set closes any open busy cursor, opens a new one, and stores the value even
            // when the notification is skipped. Closing is queued at ApplicationIdle, so the
            // cursor stays up until the dispatcher has no higher-priority work queued.
            set
            {
                if (_busyCursor != null)
                {
                    _busyCursor.Close();
                    _busyCursor = null;
                }
                _busyCursor = new P1WindowsFoundation.Window.UiBusyCursor();
                
                _isVisible = value;
                // When auto-scroll is off, bindings are not told of the change, so the view keeps
                // showing the old value until a later notification.
                if (this._isAutoScrollEnabled())
                {
                    NotifyOfPropertyChange(nameof(IsVisible));
                }

                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    if (_busyCursor != null)
                    {
                        _busyCursor.Close();
                        _busyCursor = null;
                    }                    
                }));
            }
        }

        public bool IsHighLighted
        {
            get => _isHighLighted;
            set
            {
                Set(ref _isHighLighted, value);
            }
            
        }

        public bool IsOK { get; set; }

        /// <summary>
        /// Starts at kReadyColor (1) until the first state event arrives.
        /// </summary>
        private int _iconColor = (int)IndicatorColor.kReadyColor;
        public int IconColor { get => _iconColor; set => Set(ref _iconColor, value); }

        public bool IsImageJob { get; private set; }

        private P1WindowsFoundation.Window.UiBusyCursor _busyCursor;
    }
}
