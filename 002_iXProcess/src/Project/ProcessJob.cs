using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using Caliburn.Micro;
using iXProcess.Utils;

namespace iXProcess.Project
{
    /// <summary>
    /// A processing or export job: a copy of the recipe and one ImageJob per image. It is stored
    /// with the project (ProjectData.ProcessJobs) and run by ProcessJobManager.
    /// </summary>
    public class ProcessJob : PropertyChangedBase
    {
        public enum JobState
        {
            Ready = 0,
            Running = 1,
            Cancelling = 2,
            Cancelled = 3,
            Interrupted = 4,
            Finished = 5,
            FinishedWithIssues = 6,
        }

        JobState _state = JobState.Ready;
        DateTime? _started;
        DateTime? _ended;
        string _errorStateMessageShort;
        string _errorStateMessageLong;

        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public ProcessRecipe Recipe { get; set; }
        public List<ImageJob> StoredImages { get; set; } = new();
        public bool OverwriteCalibration { get; set; }
        public DateTime Created { get; set; } = DateTime.UtcNow;

        /// <summary>NIR images paired with a colour image; they leave StoredImages while the job runs.</summary>
        [JsonIgnore] public List<ImageJob> TempStoredNIRImages { get; } = new();

        public JobState State
        {
            get => _state;
            set
            {
                Set(ref _state, value);
                NotifyOfPropertyChange(nameof(IsRunning));
            }
        }

        public DateTime? Started
        {
            get => _started;
            set
            {
                Set(ref _started, value);
                NotifyOfPropertyChange(nameof(Duration));
            }
        }

        public DateTime? Ended
        {
            get => _ended;
            set
            {
                Set(ref _ended, value);
                NotifyOfPropertyChange(nameof(Duration));
            }
        }

        public string ErrorStateMessageShort
        {
            get => _errorStateMessageShort;
            set => Set(ref _errorStateMessageShort, value);
        }

        public string ErrorStateMessageLong
        {
            get => _errorStateMessageLong;
            set => Set(ref _errorStateMessageLong, value);
        }

        /// <summary>"Time: " and the run time, or "Time: -" before the job has ended.</summary>
        [JsonIgnore]
        public string Duration => Started.HasValue && Ended.HasValue
            ? "Time: " + (Ended.Value - Started.Value).ToString(@"hh\:mm\:ss")
            : "Time: -";

        [JsonIgnore] public bool IsRunning => State == JobState.Running || State == JobState.Cancelling;

        /// <summary>A job can run when it has images and a recipe and is not already running.</summary>
        public bool IsRunnable() => Recipe != null && StoredImages.Count > 0 && !IsRunning;

        public int ErrorCount() => StoredImages.Count(i => i.HasErrorState);

        public void BeginProcessing()
        {
            ErrorStateMessageShort = null;
            ErrorStateMessageLong = null;
            Ended = null;
            Started = DateTime.Now;
            State = JobState.Running;
        }

        public void EndProcessingWithSuccess()
        {
            State = JobState.Finished;
            Ended = DateTime.Now;
        }

        public void EndProcessingWithError(string shortMessage, string longMessage)
        {
            SetErrorState(shortMessage, longMessage, JobState.FinishedWithIssues);
        }

        public void CancelledProcessing()
        {
            State = JobState.Cancelled;
            Ended = DateTime.Now;
        }

        public void SetErrorState(string shortMessage, string longMessage, JobState state)
        {
            ErrorStateMessageShort = shortMessage;
            ErrorStateMessageLong = longMessage ?? shortMessage;
            State = state;
            Ended = DateTime.Now;
        }

        /// <summary>
        /// Links every image job with its image data and hands it to perImage; stops with
        /// OperationCanceledException when cancelled.
        /// </summary>
        internal void LinkImagesWithData(IDictionary<string, ImageData> images, CancellationToken cancelToken, Action<ImageJob> perImage)
        {
            foreach (var imageJob in StoredImages)
            {
                cancelToken.ThrowIfCancellationRequested();
                imageJob.LinkUpWithData(images, this);
                perImage(imageJob);
            }
        }

        /// <summary>Size of all output images in MB, at 2 bytes a channel for 48-bit output, else 1.</summary>
        public long EstimateTotalDestinationImagesMegaByteSize()
        {
            int channelBytes = Recipe.OutputColorDepth == ProcessRecipe.ColorDepth.ForceRGB48 ? 2 : 1;
            return StoredImages.Sum(i => i.OutputPixelByteSize(channelBytes)) / 1024 / 1024;
        }

        /// <summary>JPEG output is 8 bits a channel; its uncompressed size in MB is the upper bound.</summary>
        public long EstimateTotalJpegMegaByteSize()
        {
            return StoredImages.Sum(i => i.OutputPixelByteSize(1)) / 1024 / 1024;
        }
    }
}
