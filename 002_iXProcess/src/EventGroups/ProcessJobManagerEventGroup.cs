/*
 * Publishes the state of processing jobs as named data events. This covers whether a job runs, its
 * id, image counts, a status string, per-stage throughput in MB/s, elapsed time, ETA and the job
 * creation mode. ResetStats returns only the speed and timing values to zero. The running flag,
 * id, counts, status and settings keep whatever they last held.
 */
using System;
using DalveRix.DataEvents;

#nullable enable
namespace iXProcess.EventGroups
{


    internal class ProcessJobManagerEventGroup
    {
        public DataEvent<bool> IsJobRunning { get; set; } = new("IsJobRunning", false);

   
        /// <summary>
        /// The id is nullable and starts null.
        /// </summary>
        public DataEvent<Guid?> CurrentJobId { get; set; } = new("CurrentJobId", null);
        
        /// <summary>
        /// Typed as unsigned, so it cannot go negative; it starts at 10.
        /// </summary>
        public DataEvent<uint> MaxPreCheckErrors { get; set; } = new("MaxPreCheckErrors",10);

        /// <summary>
        /// The total and remaining image counts both start at 0.
        /// </summary>
        public DataEvent<int> TotalImagesToProcess { get; set; } = new("TotalImagesToProcess",0);
        public DataEvent<int> RemainingImagesToProcess { get; set; } = new("RemainingImagesToProcess",0);

   
        /// <summary>
        /// The status starts as the text "Idle".
        /// </summary>
        public DataEvent<string> CurrentProcessStatus { get; set; } = new("CurrentProcessStatus", "Idle");
        
        
        public DataEvent<double> ProcessSpeedMBPerSec { get; set; } = new("ProcessSpeedMBPerSec", 0);

        public DataEvent<double> ImageReadSpeedMBPerSec { get; set; } = new("ImageReadSpeedMBPerSec", 0);
        public DataEvent<double> ImageConvertSpeedMBPerSec { get; set; } = new("ImageConvertSpeedMBPerSec", 0);
        public DataEvent<double> ImageWriteSpeedMBPerSec { get; set; } = new("ImageWriteSpeedMBPerSec", 0);

        public DataEvent<double> ImageStitchingSpeedMBPerSec { get; set; } = new("ImageStitchingSpeedMBPerSec", 0);
        
        /// <summary>
        /// Elapsed time and the calculated ETA start at TimeSpan.Zero. The readable ETA starts as
        /// an empty string.
        /// </summary>
        public DataEvent<TimeSpan> ElapsedExportTime { get; set; } = new("ElapsedExportTime", TimeSpan.Zero);
        public DataEvent<TimeSpan> CalculatedEta { get; set; } = new("CalculatedEta", TimeSpan.Zero);
        
        
        public DataEvent<string> HumanReadableCalculatedEta { get; set; } = new("HumanReadableCalculatedEta", "");
        
        
        /// <summary>
        /// Sets the five speed events to 0, both times to TimeSpan.Zero and the readable ETA to "".
        /// It leaves IsJobRunning, CurrentJobId, the image counts, CurrentProcessStatus,
        /// MaxPreCheckErrors and JobCreationTable as they are.
        /// </summary>
        public void ResetStats()
        {
            ProcessSpeedMBPerSec.Data = 0;
            ImageReadSpeedMBPerSec.Data = 0;
            ImageConvertSpeedMBPerSec.Data = 0; 
            ImageWriteSpeedMBPerSec.Data = 0;
            ImageStitchingSpeedMBPerSec.Data = 0;
            ElapsedExportTime.Data = TimeSpan.Zero;
            CalculatedEta.Data = TimeSpan.Zero;
            HumanReadableCalculatedEta.Data = "";
        }
        
        /// <summary>
        /// The creation mode starts at kCreateFromWorkingSet.
        /// </summary>
        public DataEvent<JobCreationType> JobCreationTable { get; set; } = new("JobCreationTable", JobCreationType.kCreateFromWorkingSet);
    }
}
