/*
 * Runs a self-feeding capture loop: it pulls images from an image source, copies each into a
 * writer buffer, and sends the copy down two parallel branches. One branch hands a raw image view
 * over that buffer to the delegate for processing; the other writes the same bytes to a random
 * temp file in the capture folder. A join block pairs the two results for each image, and the
 * finalizer cancels processing, asks the delegate for a file name, moves the temp file there,
 * waits briefly for processing to end, then disposes everything. Start builds the blocks, the
 * stopper and the free-space callback, and StopAsync tears them down.
 */
using CaptureEngine.CameraManagement;
using CaptureEngine.Contract;
using CaptureEngine.InternalInterfaces;
using EngineUtils;
using ImageEngine.Contract;
using P1.CameraSdk;
using P1.ImageSdk;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace CaptureEngine.ImageManagement
{
	internal sealed class CapturePipeline : ICapturePipeline
	{
		// pipeline + finalizer + stopper
		private ITargetBlock<Task<IIQImageFile>> _pipeline;
		/// <summary>
		/// Starts as a no-op, so StopAsync before Start, or a second StopAsync, completes at once
		/// without touching any block.
		/// </summary>
		private Func<Task> _stopper = () => System.Threading.Tasks.Task.CompletedTask;

		/// <summary>
		/// Set by Start and cleared by the stopper, so free-space reports only reach the image
		/// source while a pipeline is running.
		/// </summary>
		private Action<String> _updateDiskFreeSpace;

		string ICapturePipeline.CaptureFolder
		{
			get => _captureFolder;
			// Repeating the current value does nothing. A null or empty value is stored but
			// creates no directory. Any other value creates the folder and reports its free space
			// to the image source if a pipeline is running.
			set
			{
				if (_captureFolder == value)
				{
					return;
				}
				_captureFolder = value;
				if (string.IsNullOrEmpty(_captureFolder))
				{
					return;
				}
				Directory.CreateDirectory(_captureFolder);
				_updateDiskFreeSpace?.Invoke(_captureFolder);
			}
		}
		private String _captureFolder = DefaultImagesDirectory.Value;

		/// <summary>
		/// Capture pipeline delegate.
		/// Weak referenced to prevent SDK engine memory leaks.
		/// </summary>
		public ICapturePipelineDelegate Delegate 
		{ 
			// Returns null when no delegate was ever set, when it was set to null, or when its
			// target has been collected.
			get => _delegate != null && _delegate.TryGetTarget(out var d) ? d : null;
			set => _delegate = new System.WeakReference<ICapturePipelineDelegate>(value);
		}
		private WeakReference<ICapturePipelineDelegate> _delegate;

		/// <summary>
		/// Per-Start number taken from the static base counter; it only tags debug log lines as
		/// "CCP[n]" so concurrent pipelines can be told apart.
		/// </summary>
		private int _debugPipelineIndex;
		/// <summary>
		/// Static, so RawImage construction over a buffer pointer is serialized across all pipeline
		/// instances, not just within one.
		/// </summary>
		private static readonly object ImageSdkLocker = new object();
		private static readonly Lazy<String> DefaultImagesDirectory = new Lazy<string>(() =>
		{
			// Falls back to the temp directory when the Pictures folder is unavailable, then uses
			// a fixed subfolder beneath whichever base was chosen.
			var basefolder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			if (string.IsNullOrEmpty(basefolder))
			{
				basefolder = System.IO.Path.GetTempPath();
			}
			return Path.Combine(basefolder, "iXFlight");
		});

		void ICapturePipeline.Start(IImageSource imageSource)
		{
			this._debugPipelineIndex = Interlocked.Add(ref _debugPipelineIndexBase, 1);
			// Captured by the first block only; TransformBlock runs one item at a time by default,
			// so the increment in the lambda is sequential and numbers entries 1, 2, 3 in arrival
			// order.
			int pipelineEntriesCounter = 1;

			// Input block: each file task yields one (buffer, entry) pair, or (null, null) on
			// failure so downstream blocks still receive one item per receive cycle.
			var pipeline = new TransformBlock<Task<IIQImageFile>, (FastFileWriterWin.IBuffer input, DataOfPipelineEntry input2)>(async fileTask =>
			{
				var nextPosted = false;
				try
				{
					this.DebugPipelineLog("_pipeline start");
					using var file = await fileTask;
					var data = (pointer: file.Data.Pointer, size: file.Data.Size);
					this.DebugPipelineLog("_pipeline got the file");
					// Posting the next receive before the copy lets the wait for the next image
					// overlap the copy of this one. Exactly one follow-up is posted per item, so
					// only one receive is pending at a time.
					_pipeline.Post(ReceiveImage(imageSource, this._debugPipelineIndex));
					nextPosted = true;
					var buffer = FastFileWriterWin.Shared.Allocate(data.size);
					CopyBufferDataToIBuffer(data, buffer);
					var pipelineEntry = new DataOfPipelineEntry(pipelineEntriesCounter++);
					this.Delegate?.IterationStarted(pipelineEntry.Counter);
					this.DebugPipelineLog("_pipeline end");
					return (buffer, pipelineEntry);
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, "Capture Pipeline: exception during image receiving.");
					// A null image from the source makes the file.Data access above throw, and
					// this path keeps the loop alive by posting the next receive. After the
					// stopper has set _pipeline to null, the null-conditional post does nothing
					// and the loop ends.
					if (!nextPosted)
					{
						_pipeline?.Post(ReceiveImage(imageSource, this._debugPipelineIndex));
					}
					return (null, null);
				}
			}); // pipeline input
			// Identity clone: both branches get the same tuple, so processor and saver share one
			// buffer, and it is disposed only once, in the finalizer.
			Func<(FastFileWriterWin.IBuffer input, DataOfPipelineEntry input2), (FastFileWriterWin.IBuffer, DataOfPipelineEntry)> ff = (t) => t;
			var pipelineOutput = new BroadcastBlock<(FastFileWriterWin.IBuffer input, DataOfPipelineEntry input2)>(ff,
				new ExecutionDataflowBlockOptions { SingleProducerConstrained = true });

			var processorTransform = new TransformBlock<(FastFileWriterWin.IBuffer input, DataOfPipelineEntry input2), DataOfImageProcessing>(input =>
			{
				this.DebugPipelineLog("notifyDelegate started");
				var (buffer, pipelineEntry) = input;
				if (buffer is null)
				{
					Logger.LogInformation("Capture Pipeline: delegate notifier got no input => return null.");
					return null;
				}
				var result = ProcessImage(buffer, pipelineEntry);
				this.DebugPipelineLog("notifyDelegate end.");
				return result;
			}, new ExecutionDataflowBlockOptions { SingleProducerConstrained = true });

			var saverTransform = new TransformBlock<(FastFileWriterWin.IBuffer input, DataOfPipelineEntry input2), DataOfImageSaving>(input =>
			{
				this.DebugPipelineLog("saver start.");
				var (buffer, pipelineEntry) = input;
				if (buffer is null)
				{
					Logger.LogInformation("Capture Pipeline: saver got no input => return null.");
					return null;
				}
				var result = SaveFile(buffer, pipelineEntry);
				this.DebugPipelineLog("saver end.");
				return result;
			}, new ExecutionDataflowBlockOptions { SingleProducerConstrained = true });

			// Both transforms keep their input order and each receives every broadcast item, so
			// the join pairs the processing and saving results of the same entry.
			var combiner = new JoinBlock<DataOfImageProcessing, DataOfImageSaving>();

			async Task FinalizeImage(DataOfImageProcessing processorData, DataOfImageSaving saverData)
			{
				if (processorData is null || saverData is null)
				{
					Logger.LogInformation($"Capture Pipeline: finalizer got no input ({processorData is not null} && {saverData is not null}) => return null.");
					return;
				}
				var iRawImage = processorData.ImageToProcess;
				// Cancels the delegate's processing token before renaming; the delegate is
				// expected to stop using the image data once this is signalled.
				processorData.ImageProcessingTaskStopper.Cancel();
				var path = await this.BuildImageFileName(processorData.PipelineEntry, iRawImage);
				await RenameImageTempFile(processorData.PipelineEntry, iRawImage, saverData, path);
				// Waits up to 500 ms after the rename for processing to finish; on timeout the
				// image is still disposed by the finalizer.
				if (!processorData.ImageProcessingTask.Wait(500))
				{
					Logger.LogInformation("Capture Pipeline: delegate is using an image data outside of allowed time slot. Image will be disposed anyway!");
				}
			}

			var finalizer = new ActionBlock<Tuple<DataOfImageProcessing, DataOfImageSaving>>(
				async result =>
				{
					this.DebugPipelineLog("finalizer start.");
					var (processorData, saverData) = result;
					try
					{
						this.DebugPipelineLog("finalizer stopper canceled. Waiting for processing task...");
						await FinalizeImage(processorData, saverData);
						// Null inputs from a failed receive skip IterationDone, so only entries
						// that produced both results are reported as done.
						if (processorData is not null && (processorData.PipelineEntry ?? saverData.PipelineEntry) is DataOfPipelineEntry entry)
						{
							this.Delegate?.IterationDone(entry.Counter);
						}
					}
					catch (Exception ex)
					{
						Logger.LogError(ex, "Capture Pipeline: exception during image renaming.");
					}
					finally
					{
						// Image wrappers are disposed before the buffer, because the native image
						// points into that buffer's memory.
						processorData?.Dispose();
						saverData?.Buffer?.Dispose();
					}
					this.DebugPipelineLog("finalizer end.");
				},
				new ExecutionDataflowBlockOptions { SingleProducerConstrained = true });

			var linkers = new IDisposable[]
			{
				pipeline.LinkTo(pipelineOutput, new DataflowLinkOptions { PropagateCompletion = true }),
				pipelineOutput.LinkTo(processorTransform, new DataflowLinkOptions { PropagateCompletion = true }),
				pipelineOutput.LinkTo(saverTransform, new DataflowLinkOptions { PropagateCompletion = true }),
				processorTransform.LinkTo(combiner.Target1, new DataflowLinkOptions { PropagateCompletion = true }),
				saverTransform.LinkTo(combiner.Target2, new DataflowLinkOptions { PropagateCompletion = true }),
				combiner.LinkTo(finalizer, new DataflowLinkOptions { PropagateCompletion = true }),
			};

			this._pipeline = pipeline;
			var lastBlock = finalizer;
			// Order matters: the delegate is told first, then the input block is completed and
			// _pipeline cleared so no further receives are posted, then the source's blocked wait
			// is woken so the pending receive task can finish and drain through the blocks.
			this._stopper = async () =>
			{
				if (this.Delegate != null)
				{
					await this.Delegate.NotifyPipelineClosing().ConfigureAwait(false);
				}
				_pipeline!.Complete();
				this.DebugPipelineLog("Capture Pipeline: pipeline.Complete() sent");
				this._pipeline = null;
				WakeUpWaitingImageThread(imageSource);
				this.DebugPipelineLog("Capture Pipeline: waiting for finalizer.Completion...");
				await lastBlock.Completion.ConfigureAwait(false);
				this.DebugPipelineLog("Capture Pipeline: after finalizer.Completion.");
				foreach (var l in linkers)
				{
					l.Dispose();
				}
				this._updateDiskFreeSpace = null;
			};
			this._updateDiskFreeSpace = captureFolder =>
			{
				// Reports 0 free space when no delegate is set.
				var freeSpace = (ulong?)this.Delegate?.GetDiskFreeSpace(captureFolder) ?? 0;
				imageSource.SetHostStorageCapacity(freeSpace);
			};
			this._updateDiskFreeSpace(this._captureFolder);
			// we put the first entry after full initialization
			_pipeline.Post(ReceiveImage(imageSource, this._debugPipelineIndex)); // start first cycle
			imageSource.EnableImageReceiving(true);
		}

		/// <summary>
		/// Takes the current stopper and replaces it with a no-op, so only the first call after a
		/// Start runs the shutdown.
		/// </summary>
		Task ICapturePipeline.StopAsync()
		{
			var stopTask =  this._stopper();
			this._stopper = () => Task.CompletedTask;
			return stopTask;
		}

		internal static Task<IIQImageFile> ReceiveImage(IImageSource source, int debugPipelineIndex)
			// we're getting auto-task by 'Task.Run'
			=> Task.Run(() =>
				{
					Logger.LogDebug($"CCP[{debugPipelineIndex}]: Waiting for images from SDK...");
					// Blocks a thread-pool thread until the source yields an image or is woken;
					// the result may be null.
					var image = source.WaitForImage(0);
					Logger.LogDebug($"CCP[{debugPipelineIndex}]: ... got image from SDK ({image?.FileName}). ");
					return image;
				});

		internal static void WakeUpWaitingImageThread(IImageSource imageSource)
		{
			try
			{
				// Errors are logged rather than thrown so the stopper still waits for the pipeline
				// to finish.
				imageSource.WakeUpWaitingImageThread();
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Capture Pipeline: WakeUpWaitingImageThread() exception.");
			}
		}

		private async Task<String> BuildImageFileName(DataOfPipelineEntry pipelineEntry, IRawImage iRawImage)
		{
			String path = null;
			try
			{
				if (this.Delegate != null)
				{
					this.DebugPipelineLog("filenameBuilder calling Delegate.GetImageFileName() ...");
					path = await Delegate.GetImageFileName(pipelineEntry.Counter, iRawImage);
				}
				// On any exception the method returns whatever path held at that moment, which is
				// null if the delegate call failed.
				path = BuildFilePath(path);
				this.DebugPipelineLog($"filenameBuilder file path is {path}.");
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Capture Pipeline: exception in filename builder block.");
			}
			return path;
		}

		private async Task RenameImageTempFile(DataOfPipelineEntry pipelineEntry, IHaveAuxAndMetaDataOfImage iRawImage, DataOfImageSaving saverResult, string path)
		{
			iRawImage.IsSavedToDisk = false;
			// The first MakeUniqPath call picks a free name up front; the loop below only retries
			// if the target appears between that check and the move.
			if (path != null && File.Exists(path))
			{
				path = MakeUniqPath(path);
				Logger.LogDebug($"Image file already exists, try with new filename {Path.GetFileName(path)}");
			}
			bool pathAlreadyExists = false;
			do
			{
				var tempPath = saverResult.TempFileName;
				try
				{
					// If nothing can be moved, the delegate is still told of the temp path of a
					// completed write, and it counts as saved when that path is not empty.
					var savedPath = saverResult.IsSaved ? tempPath : null;
					if (saverResult.IsSaved && tempPath is not null && path is not null)
					{
						Logger.LogDebug($"Move {Path.GetFileName(tempPath)} => {Path.GetFileName(path)} ");
						File.Move(tempPath, path);
						savedPath = path;
						iRawImage.IsSavedToDisk = true;
					}
					else
					{
						Logger.LogError($"Capture Pipeline: either source or destination path is null. Can't move ({path ?? "NULL"} && {savedPath ?? "NULL"}");
					}
					this.DebugPipelineLog("finalizer calling  Delegate.NotifyImageSaved()...");
					await (Delegate?.NotifyImageSaved(pipelineEntry.Counter, iRawImage, savedPath, !string.IsNullOrEmpty(savedPath)) ?? Task.CompletedTask);
					this.DebugPipelineLog("finalizer Delegate.NotifyImageSaved() done.");
					break;
				}
				catch (IOException ex)
				{
					// Only a target that now exists triggers another pass with a fresh unique
					// name. Any other IO failure notifies the delegate once with an empty path and
					// ends the loop.
					pathAlreadyExists = path is not null && File.Exists(path);
					if (pathAlreadyExists)
					{
						Logger.LogDebug($"Failed to rename {Path.GetFileName(tempPath)} to {Path.GetFileName(path)}.");
						path = MakeUniqPath(path);
						Logger.LogDebug($"Try with new filename {Path.GetFileName(path)}");
					}
					else
					{
						Logger.LogError(ex, "Capture Pipeline: IO exception in finalizer block.");
						await (Delegate?.NotifyImageSaved(pipelineEntry.Counter, iRawImage, "", false) ?? Task.CompletedTask);
					}
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, "Capture Pipeline: exception in finalizer block.");
					await (Delegate?.NotifyImageSaved(pipelineEntry.Counter, iRawImage, "", false) ?? Task.CompletedTask);
				}
			}
			while (pathAlreadyExists);
		}

		void ICapturePipeline.SendDiskFreeSpace() => this._updateDiskFreeSpace?.Invoke(this._captureFolder);

		private string BuildFilePath(string fileName)
		{
			// With no name from the delegate, a 12-hour timestamp is used, e.g. 14:15:30.12345
			// gives "02-15-30-12345.IIQ". Identical names are later made unique by MakeUniqPath.
			var name = String.IsNullOrEmpty(fileName) ? DateTime.Now.ToString("hh-mm-ss-fffff") : fileName;
			return Path.Combine(((ICapturePipeline)this).CaptureFolder, name) + ".IIQ";
		}

		private static String MakeUniqPath(String path)
		{
			if (String.IsNullOrEmpty(path))
			{
				return path;
			}
			int counter = 0;
			var fileExtension = Path.GetExtension(path);
			var fileName = Path.GetFileNameWithoutExtension(path);
			var directoryName = Path.GetDirectoryName(path) ?? string.Empty;
			while (File.Exists(path))
			{
				// The suffix is always built from the original base name, so "a.IIQ" tries "a
				// (1).IIQ", then "a (2).IIQ", and never "a (1) (1).IIQ".
				path = Path.Combine(directoryName, $"{fileName} ({++counter})" + fileExtension);
			}
			return path;
		}

		private sealed class DataOfPipelineEntry
		{
			public DataOfPipelineEntry(Int32 counter)
			{
				this.Counter = counter;
			}

			public Int32 Counter { get; }
		}

		private sealed class DataOfImageProcessing : EngineUtils.Disposable
		{
			public DataOfImageProcessing(DataOfPipelineEntry pipelineEntry)
			{
				this.PipelineEntry = pipelineEntry;
			}

			public DataOfPipelineEntry PipelineEntry { get; }

			public Task ImageProcessingTask { get; set; }
			public System.Threading.CancellationTokenSource ImageProcessingTaskStopper { get; set; }
			public IRawImage ImageToProcess { get; set; }
			public RawImage NativeImage { get; set; }
			protected override void DisposeManagedResources()
			{
				ImageToProcess?.Dispose();
				NativeImage?.Dispose();
			}
			protected override void DisposeUnmanagedResources() { }
		}

		private sealed class DataOfImageSaving
		{
			public DataOfImageSaving(DataOfPipelineEntry pipelineEntry)
			{
				this.PipelineEntry = pipelineEntry;
			}

			public DataOfPipelineEntry PipelineEntry { get; }
			public FastFileWriterWin.IBuffer Buffer { get; set; }
			public string TempFileName { get; set; }
			public bool IsSaved { get; set; }
		}

		private DataOfImageProcessing ProcessImage(FastFileWriterWin.IBuffer buffer, DataOfPipelineEntry pipelineEntry)
		{
			var memory = buffer.Memory.Span;
			// the next block fixes the pointer in memory to read from and makes unsafe call 
			// to initialize wrapping structure around raw memory chunk.
			var stopper = new System.Threading.CancellationTokenSource();
			RawImage nativeImage;
			lock (ImageSdkLocker)
			{
				unsafe
				{
					fixed (byte* inputMemoryPtr = &memory.GetPinnableReference())
					{
						// The RawImage keeps the pointer after the fixed scope ends, so it depends
						// on the buffer staying alive until the finalizer disposes the processing
						// data.
						nativeImage = new RawImage((IntPtr)inputMemoryPtr, memory.Length);
					}
				}
			}

			IRawImage imageToProcess = null;
			var delegateReturnTask = Task.CompletedTask;
			try
			{
				if (this.Delegate == null)
				{
					// Without a delegate the result carries a completed task and a null
					// ImageToProcess, so the finalizer has nothing to wait on.
					throw new ArgumentException("notifyDelegate no Delegate");
				}
				this.DebugPipelineLog("notifyDelegate creating iRawImage ...");
				imageToProcess = EntryPoint.CreateImage(nativeImage);
				this.DebugPipelineLog("notifyDelegate iRawImage created");
				delegateReturnTask = this.Delegate.ProcessImageAsync(pipelineEntry.Counter, imageToProcess, stopper.Token);
				this.DebugPipelineLog("notifyDelegate delegate notified.");
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Capture Pipeline: exception on 'Delegate.ProcessImageAsync' block.");
			}

			var result = new DataOfImageProcessing(pipelineEntry)
			{
				ImageProcessingTask = delegateReturnTask,
				ImageProcessingTaskStopper = stopper,
				ImageToProcess = imageToProcess,
				NativeImage = nativeImage,
			};
			return result;
		}
		private DataOfImageSaving SaveFile(FastFileWriterWin.IBuffer fileDataOwner, DataOfPipelineEntry pipelineEntry)
		{
			var result = false;
			String tempPath = null;
			try
			{
				var directoryPath = ((ICapturePipeline)this).CaptureFolder;
				var wasGenerated = false;
				this.DebugPipelineLog("saver generating temp path...");
				do
				{
					// Random names avoid clashes between images still in flight; the loop repeats
					// until a name that does not exist yet is found.
					tempPath = Path.Combine(directoryPath, Path.GetRandomFileName() + ".IIQ");
					if (!File.Exists(tempPath))
					{
						try
						{
							wasGenerated = true;
						}
						catch (Exception ex)
						{
							Logger.LogError(ex, $"Capture Pipeline: failed to create temp file at {tempPath}.");
						}
					}
				}
				while (!wasGenerated);
				this.DebugPipelineLog($"saver temp file been created at {tempPath}. Saving...");
				var sw = Stopwatch.StartNew();
				FastFileWriterWin.Shared.WriteToFile(tempPath, fileDataOwner);
				sw.Stop();
				this.DebugPipelineLog($"saver saved in {sw.ElapsedMilliseconds} ms.");
				// Set before the free-space update, so a failure there is logged but the file
				// still counts as saved.
				result = true;

				((CapturePipeline)this)._updateDiskFreeSpace(directoryPath);
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Capture Pipeline: exception during image saving.");
			}
			// Built even after a failed write, so the join always gets a saving result; IsSaved
			// false makes the rename step report the image as not saved.
			var saverResult = new DataOfImageSaving(pipelineEntry)
			{
				Buffer = fileDataOwner,
				TempFileName = tempPath,
				IsSaved = result,
			};
			return saverResult;
		}

		/// <summary>
		/// Shared across instances and advanced atomically in Start, so each pipeline gets a
		/// distinct log index.
		/// </summary>
		private static System.Int32 _debugPipelineIndexBase = 0;
		private void DebugPipelineLog(String line) => Logger.LogDebug($"CCP[{this._debugPipelineIndex}]: {line}");

		internal static unsafe void CopyBufferDataToIBuffer((IntPtr pointer, Int32 size) from, FastFileWriterWin.IBuffer to)
		{
			var source = new Span<byte>(from.pointer.ToPointer(), from.size);
			// Copies exactly size bytes from native memory; Span.CopyTo throws if the destination
			// buffer is shorter.
			source.CopyTo(to.Memory.Span);
		}
	}
}
