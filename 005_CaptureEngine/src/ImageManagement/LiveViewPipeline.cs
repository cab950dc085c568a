/*
 * Runs live-view frames through a TPL Dataflow chain: each frame is wrapped, handed to the
 * delegate's ImageReady when the forwarder is free, and then disposed. Start stops and drains any
 * existing chain before building a new one, and it requires the delegate to be set. Frames posted
 * while stopped are disposed at once. StopAsync clears the running flag, runs the stored stopper
 * once, and returns its task, which finishes after the remaining frames have been disposed.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using CaptureEngine.Contract;
using CaptureEngine.InternalInterfaces;
using P1.CameraSdk;
using CaptureEngine.CameraManagement;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;

namespace CaptureEngine.ImageManagement
{
    internal class LiveViewPipeline : ILiveViewPipeline
    {
        /// <summary>
        /// Head of the current chain; frames and completion reach the other blocks only through its
        /// links.
        /// </summary>
        private TransformBlock<LiveViewImage, ILiveViewImage> _pipeline;
        /// <summary>
        /// Drains and unlinks the current chain. Null means nothing is running, which makes
        /// repeated StopAsync calls no-ops.
        /// </summary>
        private Func<Task> _stopper;
        private bool _isRunning;

        bool ILiveViewPipeline.IsRunning => _isRunning;

        ILiveViewPipelineDelegate ILiveViewPipeline.Delegate { get; set; }

        void ILiveViewPipeline.Start()
        {
            Logger.LogDebug("LV: in LV pipeline Start()");
            // Checked before the old chain is stopped, so a missing delegate leaves a running
            // chain untouched.
            if (((ILiveViewPipeline)this).Delegate == null)
            {
                throw new ArgumentNullException(nameof(ILiveViewPipeline.Delegate), "Live view delegate must be set before pipeline's start.");
            }

            Logger.LogDebug("LV: stopping former pipeline...");
            ((ILiveViewPipeline)this).StopAsync().Wait();
            Logger.LogDebug("LV: former pipeline has stopped");

            var res = CreatePipeline(((ILiveViewPipeline)this).Delegate);
            _pipeline = res.pipeline;
            _stopper = res.stopper;
            Logger.LogDebug("LV: new pipeline created and started");

            // Raised only after the new chain is assigned; until then PostImage disposes incoming
            // frames.
            _isRunning = true;
            ((ILiveViewPipeline)this).Delegate.PipelineStarted();
            Logger.LogDebug("LV: delegate PipelineStarted()");
        }

        void ILiveViewPipeline.PostImage(LiveViewImage image)
        {
            // The caller hands over ownership of every posted frame, so frames arriving while
            // stopped are disposed here.
            if (!_isRunning)
            {
                image.Dispose();
                return;
            }

            // Post is refused once the preparer has been completed; the frame is then disposed
            // rather than dropped undisposed.
            if (!_pipeline.Post(image))
                image.Dispose();
        }

        Task ILiveViewPipeline.StopAsync()
        {
            Logger.LogDebug("LV: in LV pipeline StopAsync()");
            // Cleared first, so PostImage starts discarding frames before completion is signalled.
            _isRunning = false;
            if (_stopper == null)
            {
                Logger.LogDebug("LV: pipeline already stopped");
                return Task.CompletedTask;
            }

            Logger.LogDebug("LV: pipeline stopping...");
            var res = _stopper();
            _stopper = null;

            return res;
        }

        private static (TransformBlock<LiveViewImage, ILiveViewImage> pipeline, Func<Task> stopper) CreatePipeline(ILiveViewPipelineDelegate pipelineDelegate)
        {
            if (pipelineDelegate == null)
                throw new ArgumentNullException(nameof(pipelineDelegate));

            // The preparer's capacity is unbounded, so Post is refused only after completion.
            var preparer = new TransformBlock<LiveViewImage, ILiveViewImage>(
                image => new LiveViewImageWrapper(image),
                new ExecutionDataflowBlockOptions() { SingleProducerConstrained = true }
            );

            // BoundedCapacity 1 makes this block postpone offers while it holds a frame. The
            // preparer then offers the frame to the finalizer through the second link, so it is
            // disposed without being shown rather than queued.
            var forwarder = new TransformBlock<ILiveViewImage, ILiveViewImage>(
                image =>
                {
                    // The finalizer disposes the image right after this call returns, so the
                    // delegate must not use it afterwards.
                    pipelineDelegate.ImageReady(image);
                    return image;
                },
                new ExecutionDataflowBlockOptions { SingleProducerConstrained = true, BoundedCapacity = 1 }
            );

            // Every frame ends here, whether it passed through the forwarder or skipped it.
            var finalizer = new ActionBlock<ILiveViewImage>(
                image => image?.Dispose(),
                new ExecutionDataflowBlockOptions() { SingleProducerConstrained = true }
            );

            // Link order matters: the forwarder is offered each frame first. Completion flows only
            // from the preparer to the forwarder to the finalizer. If the direct link propagated
            // completion, the finalizer could finish while the forwarder still held frames, and
            // those frames would never be disposed.
            var linkers = new IDisposable[]
            {
                preparer.LinkTo(forwarder, new DataflowLinkOptions { PropagateCompletion = true }),
                preparer.LinkTo(finalizer, new DataflowLinkOptions { PropagateCompletion = false }),
                forwarder.LinkTo(finalizer, new DataflowLinkOptions { PropagateCompletion = true })
            };

            // PipelineStopped is raised before draining, so frames still in flight can reach
            // ImageReady after it.
            async Task stopper()
            {
                pipelineDelegate.PipelineStopped();

                preparer.Complete();
                Logger.LogDebug("LV: pipeline.Complete() sent");
                Logger.LogDebug("LV: waiting for finalizer.Completion...");
                try
                {
                    // Completion reaches the finalizer through the forwarder, so awaiting it covers
                    // every frame still in flight.
                    await finalizer.Completion.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Faults are logged and swallowed, so the links are still disposed and the
                    // returned task completes normally.
                    Logger.LogError(ex, "LV: exception on pipeline completion.");
                }
                Logger.LogDebug("LV: after finalizer.Completion.");

                foreach (var linker in linkers)
                    linker.Dispose();
            }

            // Only the preparer is exposed; the other blocks are reachable solely through the
            // stopper closure.
            return (preparer, stopper);
        }

        private class LiveViewImageWrapper : ILiveViewImage, IDisposable
        {
            readonly LiveViewImage _image;

            /// <summary>
            /// Copies the geometry into System.Drawing types up front, while the pixel buffer stays
            /// in the wrapped SDK image.
            /// </summary>
            public LiveViewImageWrapper(LiveViewImage image)
            {
                _image = image;
                var crop = image.RequestedCrop;
                RequestedCrop = new Rectangle(crop.Pos.X, crop.Pos.Y, crop.Size.Width, crop.Size.Height);
                var fullSize = image.FullImageSize;
                FullImageSize = new Size(fullSize.Width, fullSize.Height);
                PixelSize = image.PixelSize;
                Width = image.Width;
                Height = image.Height;
            }

            unsafe public ReadOnlySpan<byte> GetData()
            {
                // The span points directly at the SDK image's native buffer, so it is valid only
                // until the finalizer disposes the wrapper.
                return new ReadOnlySpan<byte>(_image.Data.Pointer.ToPointer(), _image.Data.Size);
            }

            public void Dispose()
            {
                _image.Dispose();
            }

            public Rectangle RequestedCrop { get; }
            public Size FullImageSize { get; }
            public uint PixelSize { get; }
            public uint Width { get; }
            public uint Height { get; }
        }
    }
}
