/*
 * Serializes SDK conversions and luma calculations through one static priority queue. Each Enqueue
 * method wraps its request in a ConvertTask with its own TaskCompletionSource, adds it under
 * mutex, and starts the executor if none is active. priorityExecuter removes the task with the
 * lowest priority value, runs it outside the lock, completes or faults the matching completion
 * source, then schedules itself again. When the queue is empty it clears isRunning under the lock,
 * so at most one task runs at a time and a later enqueue restarts the chain.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using P1.ImageSdk;
using System;
using ImageEngine.Contract;
using IBitmapImage = P1.ImageSdk.IBitmapImage;

namespace ImageEngine
{
    public static class RawImagePriorityExtensions
    {
        /// <summary>
        /// Read when a convert request is enqueued, so changing it affects only later requests;
        /// luma requests never carry one.
        /// </summary>
        public static IConvertConfigPreprocessor ConvertConfigPreprocessor = null;

        /// <summary>
        /// Only the completion source that matches type is set; the other two stay null.
        /// </summary>
        public class ConvertTask {
            public ConversionPriority priority { get; set; }

            public TaskCompletionSource<IBitmapImage> completeSrc { get; set; }
            public TaskCompletionSource<ValueTuple<IBitmapImage, double>> completeCorrectedSrc { get; set; }
            public TaskCompletionSource<int> lumaCompleteSrc { get; set; }

            public P1.ImageSdk.RawImage rawImage { get; set; }
            public Stitching stitcher { get; set; }
            public ConvertConfig config { get; set; }
            public IConvertConfigPreprocessor preprocessor { get; set; }
            public ConversionTaskType type { get; set; }
            public bool UseNativeMemory { get; set; }
        }

        private class TaskComparer : IComparer<ConvertTask> {
            public int Compare ( ConvertTask x, ConvertTask y ) {
                // Smaller priority values sort first, since the executor takes the set's first
                // element. Equal priorities are ordered by hash code, not by arrival. Two tasks
                // with equal priority and equal hash codes compare as equal, so the set keeps only
                // the first.
                var priorityDiff = (int) x.priority - (int) y.priority;
                if (priorityDiff == 0) {
                    return x.GetHashCode().CompareTo(y.GetHashCode());
                }

                return priorityDiff;
            }
        }

        private static SortedSet<ConvertTask> priorityQueue = new SortedSet<ConvertTask>(new TaskComparer ());
        private static object mutex = new object ();
        /// <summary>
        /// True from the moment an executor is scheduled until one finds the queue empty; it is
        /// read and written only under mutex.
        /// </summary>
        private static bool isRunning = false;

        static void priorityExecuter()
        {
            ConvertTask task = null;
            lock(mutex)
            {
                task = priorityQueue.FirstOrDefault();
                if(task == null)
                {
                    isRunning = false;
                    return;
                }
                // Removed while the lock is still held, so no other executor can take the same
                // task.
                priorityQueue.Remove(task);
            }

            try
            {
                var config = task.config;
                if (task.preprocessor != null)
                {
                    // Preprocessing happens at execution time, so it works on the configuration as
                    // it stands then, not as it was at enqueue.
                    config = task.preprocessor.GetPreprocessedConvertConfig(task.rawImage, task.config);
                }
                
                IBitmapImage image = null;
                if (task.type == ConversionTaskType.CONVERT)
                {
                    image = task.rawImage.Convert(config, null, task.UseNativeMemory);
                    task.completeSrc.SetResult(image);
                }
                else if (task.type == ConversionTaskType.CONVERT_CORRECTED)
                {
                    var correctionValue = 0.0;
                    // correctionValue starts at 0.0 and is filled by the SDK through ref; it is
                    // returned alongside the image.
                    image = task.rawImage.Convert(config, ref correctionValue, null, task.UseNativeMemory);
                    task.completeCorrectedSrc.SetResult((image, correctionValue));
                }
                else if (task.type == ConversionTaskType.LUMA)
                {
                    var luma = task.stitcher.CalculateAverageLumaForOverlap(task.rawImage);
                    task.lumaCompleteSrc.SetResult(luma);
                }
                else
                {
                    // Caught just below, where unknown types are routed to completeSrc.
                    throw new Exception ("Unhandled ConvertTask type!");
                }
            }
            catch (System.Exception e)
            {
                // Each exception from preprocessing or conversion faults the source that matches
                // the task type, so awaiting callers receive it instead of waiting forever.
                if (task.type == ConversionTaskType.CONVERT)
                {
                    task.completeSrc.SetException(e);
                }
                else if (task.type == ConversionTaskType.CONVERT_CORRECTED)
                {
                    task.completeCorrectedSrc.SetException(e);
                }
                else if (task.type == ConversionTaskType.LUMA)
                {
                    task.lumaCompleteSrc.SetException(e);
                }
                else
                {
                    task.completeSrc.SetException(e);
                }
            }

            // Chains the next step as a new task instead of looping. isRunning stays true in
            // between, so enqueuers do not start a second executor.
            Task.Factory.StartNew(priorityExecuter);
        }

        public static Task<ValueTuple<IBitmapImage, double>> EnqeueConvertCorrectedAsync(
            this P1.ImageSdk.RawImage self, ConvertConfig config, 
            ConversionPriority priority = ConversionPriority.Low,
            bool useNativeMemory = false)
        {
            var request = new ConvertTask()
            {
                priority = priority,
                completeCorrectedSrc = new TaskCompletionSource<ValueTuple<IBitmapImage, double>>(),
                rawImage = self,
                config = config,
                UseNativeMemory = useNativeMemory,
                type = ConversionTaskType.CONVERT_CORRECTED,
                preprocessor = ConvertConfigPreprocessor
            };

            lock(mutex)
            {
                priorityQueue.Add(request);
                NotifyExecutorUnsafe();
            }
            
            return request.completeCorrectedSrc.Task;
        }
        

        public static Task<IBitmapImage> EnqeueConvertAsync(
            this P1.ImageSdk.RawImage self, ConvertConfig config, 
            ConversionPriority priority = ConversionPriority.Low, 
            bool useNativeMemory = false)
        {

            var request = new ConvertTask()
            {
                priority = priority,
                completeSrc = new TaskCompletionSource<IBitmapImage>(),
                rawImage = self,
                config = config,
                UseNativeMemory = useNativeMemory,
                type = ConversionTaskType.CONVERT,
                preprocessor = ConvertConfigPreprocessor
            };

            lock(mutex)
            {
                priorityQueue.Add(request);
                NotifyExecutorUnsafe();
            }
            
            return request.completeSrc.Task;
        }

        public static Task<int> EnqueueCalculateAverageLumaForOverlapAsync(this Stitching self, P1.ImageSdk.RawImage image, ConversionPriority priority = ConversionPriority.Low)
        {

            var request = new ConvertTask()
            {
                priority = priority,
                lumaCompleteSrc = new TaskCompletionSource<int> (),
                rawImage = image,
                stitcher = self,
                type = ConversionTaskType.LUMA
            };

            lock( mutex ) {
                priorityQueue.Add(request);
                NotifyExecutorUnsafe();
            }

            return request.lumaCompleteSrc.Task;
        }

        /// <summary>
        /// Reads and writes isRunning without locking; every caller holds mutex when calling it.
        /// </summary>
        private static void NotifyExecutorUnsafe()
        {
            if(!isRunning)
            {
                isRunning = true;
                Task.Factory.StartNew(priorityExecuter);
            }
        }

        /// <summary>
        /// Selects which work priorityExecuter runs and which completion source it sets.
        /// </summary>
        public enum ConversionTaskType {
            CONVERT,
            CONVERT_CORRECTED,
            LUMA
        }
    }
}
