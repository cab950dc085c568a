/*
 * Manages preview image sets for a project. A sets database in the project's Previews folder
 * registers each persistent set, and each set's own folder holds a database of per-image records
 * with high- and low-resolution JPEG paths stored relative to the project path. Previews arrive
 * from the thumbnail generator's OnPreviewCreated event or from direct OnUpdatePreviewInSet calls.
 * They are written to disk, recorded through AddOrUpdateImagePreview and applied to the ImageData.
 * Switching sets runs a cancellable parallel pass on a background task, and each new pass cancels
 * the previous one through the shared _cancellationTokenSource. All database work goes through two
 * helpers that lock, open a fresh context, run the action, save, and log any exception instead of
 * throwing it.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

using P1.ImageSdk;

using DalveRix.DataEvents;
using DalveRix.Logging;

using P1WindowsFoundation.UiProgressBar;

using iXProcess.Database;
using iXProcess.EventGroups;
using iXProcess.MapManagement.MapThumbnails;
using iXProcess.Project;
using iXProcess.ThumbnailBatchEngine;

using System.IO;

using ImageData = iXProcess.Project.ImageData;
using Path = System.IO.Path;

using System.Drawing;
using System.Drawing.Imaging;

using System.Windows.Media.Imaging;

#endregion

namespace iXProcess.PreviewsManagement
{
    /// <summary>
    /// Implements IDataEventHandler so the dispatcher built in SubscribeToDataEvents can route
    /// AdjustmentsOpen and ImageViewerOpen changes to HandleDataEvent.
    /// </summary>
    internal class PreviewsManager : IDataEventHandler
    {
        private readonly ProjectManager _projectManager;
        private readonly ThumbnailGenerator _thumbnailGenerator;
        private readonly ProjectEventGroup _projectEventGroup;
        private DataEventDispatcher _dataEventDispatcher;

        /// <summary>
        /// Source for the set-switch pass currently running. CancelAndCreateCancellationToken
        /// replaces it, ClearCancellationToken may reset it to null, and IsCanceled reads it from
        /// worker threads.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        
        public PreviewsManager(ProjectManager projectManager,
            ThumbnailGenerator thumbnailGenerator, ProjectEventGroup projectEventGroup)
        {
            _projectManager = projectManager;
            _thumbnailGenerator = thumbnailGenerator;
            _projectEventGroup = projectEventGroup;

            // These factories are declared in the Databases region, and every Perform helper
            // depends on them, so they must be assigned before any database call.
            _previewSetsDbContextFactory = new PreviewSetsDbContextFactory();
            _imagePreviewDbContextFactory = new ImagePreviewDbContextFactory();

            // Every finished generator job, whether it produced a bitmap or not, comes back
            // through OnPreviewCreated.
            _thumbnailGenerator.OnPreviewCreated += OnPreviewCreated;
            
            // SubscribeToDataEvents captures Dispatcher.CurrentDispatcher, so the thread that runs
            // this constructor is the one whose dispatcher is handed to the data event dispatcher.
            SubscribeToDataEvents();
        }

        /// <summary>
        /// Returns PreviewPath.Empty when the set id is null, the set is not registered, or the
        /// image has no record in that set. Otherwise both stored paths are resolved against the
        /// project path.
        /// </summary>
        public PreviewPath GetPreviewPath(string imageUniqueId, string previewSetId)
        {
            PreviewPath path = PreviewPath.Empty;
            bool doesSetExist = false;
            if (previewSetId == null)
                return path;

            // Registration is checked first because PerformOnPreviewSetDatabase would otherwise
            // create a folder for an unknown id through GetPreviewsSetFolderPath.
            PerformOnSetsDatabase(db =>
            {
                if (db.PreviewSets.Find(previewSetId) != null)
                    doesSetExist = true;
            });

            if (!doesSetExist)
                return path;

            PerformOnPreviewSetDatabase(previewSetId, db =>
            {
                // Records are keyed by the image's unique id, which gives at most one preview per
                // image in each set.
                ImagePreview rec = db.ImagePreviews.Find(imageUniqueId);
                if (rec != null)
                {
                    path = new PreviewPath(GetFullPath(rec.HighResPreviewPath),GetFullPath(rec.LowResPreviewPath));
                }
            });

            return path;
        }

        /// <summary>
        /// "Original" is a reserved id that needs no database: each image goes back to its default
        /// config. Any other id loads all of that set's records and applies each record's stored
        /// config to its image on a background task.
        /// </summary>
        public void SetPreviewSet(string setId, IProgressBar progress = null)
        {
            if (setId == "Original")
            {
                ShowOriginalPreviews(_projectManager.FullSet.Images.Values.ToList(), progress);
            }
            else
            {
                // The records are loaded before the task starts, so the progress maximum is known
                // and the task never touches the database context.
                var images = GetImagesOfSet(setId);
                progress?.SetMax(images.Count);
                // The database action only schedules the task and returns at once. The task works
                // on the loaded images list, so it is unaffected when the context is disposed.
                PerformOnPreviewSetDatabase(setId, db =>
                {
                    // Cancels a pass still running from an earlier call. The local copy of the
                    // source lets the continuation dispose this pass's source even after the field
                    // has been replaced.
                    var options = CancelAndCreateCancellationToken();
                    var source = _cancellationTokenSource;

                    // Task.Run gets the pass's token, so a pass cancelled before it starts never
                    // runs its body. The two continuations still run in that case, clearing the
                    // source and then closing the progress bar.
                    Task.Run(() =>
                    {
                        try
                        {
                            // Parallel.ForEach watches options.CancellationToken and throws
                            // OperationCanceledException once it is cancelled; that exception is
                            // caught below. IsCanceled lets items that have already been
                            // dispatched skip their work.
                            Parallel.ForEach(images, options, imagePreview =>
                            {
                                if (IsCanceled())
                                    return;

                                try
                                {
                                    // The indexer throws when the image is no longer in the
                                    // project. The catch logs that one image and lets the others
                                    // continue.
                                    ImageData imageData = _projectManager.FullSet.Images[imagePreview.ImageUniqueId];
                                    imageData.SetConvertConfig(imagePreview.SerializedConvertConfig);
                                    imageData.SetPreviewSetId(setId);
                                    progress?.UpdateProgress(1, $"Update {imageData.NiceName}");
                                    // PreviewSetToImage is raised on a thread-pool thread, not on
                                    // the UI thread.
                                    PreviewSetToImage?.Invoke(setId, imageData.UniqueID);
                                }
                                catch (Exception e)
                                {
                                    Logger.LogWarning($"ProjectManager: failed updating preview for image {imagePreview.ImageUniqueId}. {e.Message}");
                                }
                            });
                        }
                        catch (OperationCanceledException)
                        {
                            Logger.LogDebug($"PreviewsManager: Show {setId} previews canceled");
                        }
                    }, source.Token).ContinueWith(t => ClearCancellationToken(t, source)).ContinueWith(_ => progress?.Close());
                });
            }
        }

        /// <summary>
        /// Resets every given image to the "Original" set and its default config. Unlike
        /// SetPreviewSet, the progress bar is closed inside the task body, after the loop has
        /// finished or been cancelled.
        /// </summary>
        public void ShowOriginalPreviews(List<ImageData> images, IProgressBar progress = null)
        {
            ParallelOptions options = CancelAndCreateCancellationToken();
            var source = _cancellationTokenSource;

            Task.Run(() =>
            {
                progress?.SetMax(images.Count);

                    try
                    {
                        Parallel.ForEach(images, options, imageData =>
                        {
                            if (IsCanceled())
                                return;

                            imageData.SetPreviewSetId("Original");
                            // The default config is serialized so it is passed in the same string
                            // form as a record's SerializedConvertConfig.
                            imageData.SetConvertConfig(imageData.DefaultConfig.Serialize());
                            progress?.UpdateProgress(1, $"Update {imageData.NiceName}");
                            PreviewSetToImage?.Invoke("Original", imageData.UniqueID);
                        });
                    }
                    catch (OperationCanceledException)
                    {
                        Logger.LogDebug("PreviewsManager: Show original previews canceled");
                    }

                    progress?.Close();
            }, source.Token).ContinueWith(t => ClearCancellationToken(t, source));

        }

        /// <summary>
        /// Cancels the previous source without disposing it; that pass's ClearCancellationToken
        /// continuation disposes it. Parallelism is capped at the processor count.
        /// </summary>
        private ParallelOptions CancelAndCreateCancellationToken()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource = new CancellationTokenSource();
            return new ParallelOptions()
            {
                CancellationToken = _cancellationTokenSource.Token,
                MaxDegreeOfParallelism = Environment.ProcessorCount
            };
        }

        /// <summary>
        /// A null field counts as cancelled, because the current pass's ClearCancellationToken
        /// continuation sets it to null when the pass ends.
        /// </summary>
        private bool IsCanceled()
        {
            return _cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested;
        }

        /// <summary>
        /// Runs as a continuation when a run finishes. The field is cleared only while it still
        /// holds that run's source, and that run's source is disposed.
        /// </summary>
        private void ClearCancellationToken(Task _, CancellationTokenSource source)
        {
            // For example, when pass A's continuation runs after pass B has started, the field
            // holds B's source, the exchange leaves it in place, and only A's source is disposed.
            Interlocked.CompareExchange(ref _cancellationTokenSource, null, source);
            source?.Dispose();
        }

        /// <summary>
        /// Loads every record of the set into memory. The list stays empty if the database call
        /// fails, because that failure is only logged.
        /// </summary>
        public List<ImagePreview> GetImagesOfSet(string setId)
        {
            var images = new List<ImagePreview>();
            PerformOnPreviewSetDatabase(setId, db =>
            {
                images.AddRange(db.ImagePreviews.AsEnumerable());
            });
            return images;
        }

        /// <summary>
        /// True only when the set's database has at least one record. It is false for an empty set
        /// and also when the database call fails.
        /// </summary>
        public bool IsNotSetEmpty(string setId)
        {
            bool result = false;
            PerformOnPreviewSetDatabase(setId, db =>
            {
                
                result = db.ImagePreviews.AsEnumerable().Any();
            });
            return result;
        }

        /// <summary>
        /// Returns an empty string when the id is not registered or the lookup fails.
        /// </summary>
        public string GetNameOfSet(string setId)
        {
            string name = string.Empty;
            IPreviewSet set = null;
            PerformOnSetsDatabase(db =>
            {
                set = db.PreviewSets.Find(setId);
                if (set != null)
                    name = set.Name;
            });
            return name;
        }

        /// <summary>
        /// doesSetExist is reused here: it becomes true when the set is registered, then false
        /// again when the set has no record for this image.
        /// </summary>
        public bool HasPreview(string imageUniqueId, string previewSetId)
        {
            bool doesSetExist = false;
            if (previewSetId == null)
                return false;

            PerformOnSetsDatabase(db =>
            {
                if (db.PreviewSets.Find(previewSetId) != null)
                    doesSetExist = true;
            });
            
            if(!doesSetExist)
                return false;

            PerformOnPreviewSetDatabase(previewSetId, db =>
            {
                var set = db.ImagePreviews.Find(imageUniqueId);
                if (set == null)
                    doesSetExist = false;
            });

            return doesSetExist;
        }

        /// <summary>
        /// Returns null for a null set id, an unregistered set, a missing record, an empty stored
        /// config, or a config that fails to deserialize (that last case is logged).
        /// </summary>
        public ConvertConfig GetConvertConfig(string imageUniqueId, string previewSetId)
        {
            ConvertConfig config = null;
            bool doesSetExist = false;
            if (previewSetId == null)
                return null;

            PerformOnSetsDatabase(db =>
            {
                if (db.PreviewSets.Find(previewSetId) != null)
                    doesSetExist = true;
            });

            if (!doesSetExist)
                return null;

            PerformOnPreviewSetDatabase(previewSetId, db =>
            {
                var rec = db.ImagePreviews.Find(imageUniqueId);
                if (rec != null)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(rec.SerializedConvertConfig))
                            config = ConvertConfig.Deserialize(rec.SerializedConvertConfig);

                    }
                    catch (Exception e)
                    {
                        Logger.LogWarning($"Unable to deserialize convertConfig: {e.Message}");
                    }
                }
            });
            return config;
        }

        /// <summary>
        /// Set ids start from the count: with 2 registered sets the new id is "P3", or the next
        /// free number when that id is already taken. The set folder
        /// is created here and stored relative to the project path.
        /// </summary>
        public string CreateNewPersistentSet(string name = null)
        {
            string setId="";
            PerformOnSetsDatabase(db =>
            {
                try
                {
                    // The existing sets are counted on the client side. With sets P1 and P3
                    // stored, the count gives 3; P3 is taken, so the loop settles on P4.
                    int setNumber = db.PreviewSets.AsEnumerable().Count() + 1;
                    while (db.PreviewSets.Find($"P{setNumber}") != null)
                        setNumber++;
                    setId = $"P{setNumber}";
                    // Having more than four existing sets is only logged at debug level; the set
                    // is still created.
                    if(db.PreviewSets.AsEnumerable().Count()>4)
                        Logger.LogDebug($"Trying to create preview set {setId}, name: {name} - should never happen");
                    // The set folder is created on disk here, inside the action, before
                    // SaveChanges stores the record.
                    string setFolderPath = GetPreviewsSetFolderPath(setId);
                    string pathRelativeToProject= GetRelativePathToProject(setFolderPath);
                    PersistentPreviewSet set = new (setId, pathRelativeToProject);
                    // Callers that pass "" (GetOrCreateSet's default) give the set an empty name.
                    // Only null keeps the name the constructor sets.
                    if (name != null)
                        set.Name = name;
                    db.PreviewSets.Add(set);
                }
                catch (Exception e)
                {
                        Logger.LogError("PreviewsManager: failed creating new persistent set in db. " + setId + ". " + e.Message);
                }
            });
            // Raised whatever the outcome of the database call. After a failure the id may name no
            // stored set, or be empty if the failure came before the id was chosen.
            SetCreated?.Invoke(setId);

            return setId;
        }

        /// <summary>
        /// Takes the sets lock, then the previews lock. The Perform helpers re-enter these same
        /// locks on this thread, since C# locks are re-entrant. The progress maximum is the record
        /// count plus one; for example, 3 records give a maximum of 4, and the last increment marks
        /// the set step.
        /// </summary>
        public void RemoveSet(string setId, bool deleteSetFromDb = true, IProgressBar progress = null)
        {
            lock (_setsDbLock)
            {
                lock (_previewsDbLock)
                {
                    PerformOnPreviewSetDatabase(setId, db =>
                    {
                        // Only records whose SetId equals the id being removed are cleared and
                        // deleted.
                        var imagePreviews = db.ImagePreviews.Where(i => i.SetId == setId).ToList();
                        progress?.SetMax(imagePreviews.Count + 1);
                        foreach (ImagePreview imagePreview in imagePreviews)
                        {
                            // An image missing from the project is logged, its preview files are
                            // not deleted, and its record is still removed below.
                            _projectManager.FullSet.Images.TryGetValue(imagePreview.ImageUniqueId, out var imageData);
                            if (imageData != null)
                            {
                                ClearImagePreview(imageData, imagePreview);
                            }
                            else
                            {
                                Logger.LogError("ProjectManager: couldn't find image " + imagePreview.ImageUniqueId);
                            }

                            progress?.IncrementProgress();
                        }

                        // The records are removed only after every image has been cleared and its
                        // files deleted; SaveChanges then commits the removal.
                        db.ImagePreviews.RemoveRange(imagePreviews);
                    });

                    if (deleteSetFromDb)
                    {
                        string path = "";
                        PerformOnSetsDatabase(db =>
                        {
                            var set = db.PreviewSets.Find(setId);
                            if (set != null)
                            {
                                // The folder path is read in the same action, so the folder can be
                                // deleted after SaveChanges has committed the removal.
                                db.PreviewSets.RemoveRange(set);
                                path = set.FolderPath;
                            }
                        });
                        
                        if (!string.IsNullOrEmpty(path))
                        {
                            // FolderPath is stored relative to the project, so it is resolved
                            // before the recursive delete.
                            path = GetFullPath(path);
                            DeleteFolder(path);
                        }
                        
                        // Raised whenever deleteSetFromDb is true, even when the set was not found
                        // in the sets database.
                        SetRemoved?.Invoke(setId);
                    }
                    
                    progress?.IncrementProgress();
                }
            }
        }

        /// <summary>
        /// Removes one image's record and files from a set, then restores the image's config from
        /// its LastPreviewSetId. When LastPreviewSetId is the set just cleared, that record is
        /// already gone, so the config is left unchanged.
        /// </summary>
        public void RemoveImagePreview(ImageData imageData, string setId)
        {
            PerformOnPreviewSetDatabase(setId, (db) =>
            {
                var imagePreview = db.ImagePreviews.Find(imageData.UniqueID);
                if (imagePreview != null)
                {
                    ClearImagePreview(imageData, imagePreview);
                    db.ImagePreviews.Remove(imagePreview);
                }
            });
            if (imageData.LastPreviewSetId == "Original")
            {
                imageData.SetConvertConfig(imageData.DefaultConfig.Serialize());
            }
            else
            {
                PerformOnPreviewSetDatabase(imageData.LastPreviewSetId, (db) =>
                {
                    var imagePreview = db.ImagePreviews.Find(imageData.UniqueID);
                    if (imagePreview != null)
                    {
                        imageData.SetConvertConfig(imagePreview.SerializedConvertConfig);
                    }
                });
            }

            // AdjustmentsUpdated is signalled only when the project's adjustments set is the one
            // affected.
            if (setId == _projectManager.AdjustmentsPreviewSetId)
                _projectEventGroup.AdjustmentsUpdated.Signal();
        }

        /// <summary>
        /// Detaches the set from the image and deletes both preview files. Removing the record is
        /// left to the caller.
        /// </summary>
        private void ClearImagePreview(ImageData imageData, ImagePreview imagePreview)
        {
            imageData.RemovePreviewSetId(imagePreview.SetId);
            DeletePreviewFiles(imagePreview);
        }

        private void DeletePreviewFiles(ImagePreview imagePreview)
        {
            DeleteFile(imagePreview.LowResPreviewPath);
            DeleteFile(imagePreview.HighResPreviewPath);
        }

        /// <summary>
        /// Stored paths may be relative and are resolved against the project path. An empty path
        /// resolves to "", File.Exists is false for it, and nothing happens. A failed delete is
        /// logged, not thrown.
        /// </summary>
        private void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(GetFullPath(path)))
                {
                    File.Delete(GetFullPath(path));
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning($"PreviewsManager: Failed deleting {path}. " + e.Message);
            }
        }

        /// <summary>
        /// Expects an already resolved full path. The delete is recursive, and a failure is only
        /// logged.
        /// </summary>
        private void DeleteFolder(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning($"PreviewsManager: Failed deleting {path}. " + e.Message);
            }
        }       

        /// <summary>
        /// A relative ProjectFolder is combined with ProjectPath; for example, ProjectFolder "data"
        /// gives ProjectPath/data/Previews. The folder is checked, and created if missing, on every
        /// call, which includes every database call.
        /// </summary>
        private string GetPreviewsFolderPath()
        {
            string projectFolderPath;
            if (!_projectManager.IsFullyQualifiedAndRooted(_projectManager.ProjectFolder))
                projectFolderPath = Path.Combine(_projectManager.ProjectPath, _projectManager.ProjectFolder);
            else
                projectFolderPath = _projectManager.ProjectFolder;
            string previewsPath = Path.Combine(projectFolderPath, "Previews");
            EnsureFolderCreation(previewsPath);
            return previewsPath;
        }

        private string GetPreviewsSetFolderPath(string setId)
        {
            // A null set id resolves to the Previews folder itself.
            string folderPath = Path.Combine(GetPreviewsFolderPath(), setId ?? "");
            EnsureFolderCreation(folderPath);
            return folderPath;
        }

        /// <summary>
        /// A failure to create the folder is only logged, and callers go on to use the path.
        /// </summary>
        private void EnsureFolderCreation(string folderPath)
        {
            try
            {
                if (!Directory.Exists(folderPath))
                    Directory.CreateDirectory(folderPath);
            }
            catch (Exception e)
            {
                Logger.LogError("PreviewsManager: failed creating project folder at " + folderPath + ". " + e.Message);
            }
        }

        /// <summary>
        /// The files are "&lt;setId&gt;_&lt;UniqueKey&gt;.jpeg" and
        /// "&lt;setId&gt;_&lt;UniqueKey&gt;_low.jpeg" in the set folder. set.SetId is used rather
        /// than the requested id, because GetOrCreateSet can create a set under a new P-number. If
        /// the lookup yields null, dereferencing it throws, and the catch below logs that.
        /// </summary>
        public void OnUpdatePreviewInSet(Bitmap bitmap, PreviewJobDescriptor previewJobDescriptor, bool updateLowRes = true, bool notifyImage = true)
        {
            try
            {
                var set = GetOrCreateSet(previewJobDescriptor.SetId, "") as PersistentPreviewSet;
                string filename = set.SetId + "_" + previewJobDescriptor.ImageData.UniqueKey + ".jpeg";
                string lowResFilename = set.SetId + "_" + previewJobDescriptor.ImageData.UniqueKey + "_low.jpeg";
                string path = GetPreviewsSetFolderPath(set.SetId);
                string imagePath = Path.Combine(path, filename);
                string lowResImagePath = Path.Combine(path, lowResFilename);
                
                // If the high-resolution save fails, neither a low-resolution file nor a record is
                // written.
                if (!SavePreview(bitmap, imagePath))
                    return;

                if(updateLowRes)
                    GenerateThumbnail.SaveLowResPreview(bitmap, lowResImagePath, GenerateThumbnail.LowResScale);
                
                AddOrUpdateImagePreview(set, previewJobDescriptor, imagePath, updateLowRes? lowResImagePath : "", notifyImage);
            }
            catch (Exception e)
            {
                Logger.LogError($"PreviewsManager: failed updating preview in set {previewJobDescriptor.SetId}. {e.Message}");
            }
        }

        /// <summary>
        /// This overload always writes both files in one SavePreview call, so it has no
        /// updateLowRes switch.
        /// </summary>
        public void OnUpdatePreviewInSet(BitmapSource bitmapSource, PreviewJobDescriptor previewJobDescriptor, bool notifyImage)
        {
            try
            {
                var set = GetOrCreateSet(previewJobDescriptor.SetId, "") as PersistentPreviewSet;
                string filename = set.SetId + "_" + previewJobDescriptor.ImageData.UniqueKey + ".jpeg";
                string lowResFilename = set.SetId + "_" + previewJobDescriptor.ImageData.UniqueKey + "_low.jpeg";
                string path = GetPreviewsSetFolderPath(set.SetId);
                string highResImagePath = Path.Combine(path, filename);
                string lowResImagePath = Path.Combine(path, lowResFilename);
                
                if (!SavePreview(bitmapSource, highResImagePath, lowResImagePath))
                    return;

                AddOrUpdateImagePreview(set, previewJobDescriptor, highResImagePath, lowResImagePath, notifyImage);
            }
            catch (Exception e)
            {
                Logger.LogError($"PreviewsManager: failed updating preview in set {previewJobDescriptor.SetId}. {e.Message}");
            }
        }

        /// <summary>
        /// Jobs with ExtractOriginal set are written to the image's own logged preview paths and
        /// create no set record. All other jobs are written into the set folder, as
        /// OnUpdatePreviewInSet does.
        /// </summary>
        private void OnNewPreviewCreated(BitmapSource bitmapSource, PreviewJobDescriptor previewJobDescriptor)
        {
            PersistentPreviewSet set = null;
            try
            {
                string highResImagePath = "";
                string lowResImagePath = "";
                if (previewJobDescriptor.ExtractOriginal)
                {
                    highResImagePath = previewJobDescriptor.ImageData.LoggedImage.PreviewPath;
                    lowResImagePath = previewJobDescriptor.ImageData.LoggedImage.LowResPreviewPath;
                }
                else
                {
                    set = GetOrCreateSet(previewJobDescriptor.SetId, "") as PersistentPreviewSet;
                    string filename = set.SetId + "_" + previewJobDescriptor.ImageData.UniqueKey + ".jpeg";
                    string lowResFilename = set.SetId + "_" + previewJobDescriptor.ImageData.UniqueKey + "_low.jpeg";
                    string path = GetPreviewsSetFolderPath(set.SetId);
                    highResImagePath = Path.Combine(path, filename);
                    lowResImagePath = Path.Combine(path, lowResFilename);
                }
                
                if (!SavePreview(bitmapSource, highResImagePath, lowResImagePath))
                    return;

                // set stays null for ExtractOriginal jobs, so the record step must not run for
                // them.
                if (!previewJobDescriptor.ExtractOriginal)
                    AddOrUpdateImagePreview(set, previewJobDescriptor, highResImagePath, lowResImagePath, true);
            }
            catch (Exception e)
            {
                Logger.LogError($"PreviewsManager: failed updating preview in set {previewJobDescriptor.SetId}. {e.Message}");
            }
        }

        /// <summary>
        /// Returns an empty list when the database call fails.
        /// </summary>
        public List<PersistentPreviewSet> GetAllSets()
        {
            List<PersistentPreviewSet> sets = new ();
            PerformOnSetsDatabase(db =>
            {
                sets =  db.PreviewSets.AsEnumerable().ToList();
            });
            return sets;
        }

        /// <summary>
        /// When the id is unknown, CreateNewPersistentSet opens a nested sets context on this same
        /// thread and saves the new set under a P-number. The outer Find then looks up the id that
        /// call returned, so the set returned can have a different id from the one requested.
        /// </summary>
        public IPreviewSet GetOrCreateSet(string setId, string name = "")
        {
            IPreviewSet set = null;
            PerformOnSetsDatabase(db =>
            {
                set = db.PreviewSets.Find(setId);
                if (set == null)
                {
                    setId = CreateNewPersistentSet(name);
                    set = db.PreviewSets.Find(setId);
                }
            });
            return set;
        }

        /// <summary>
        /// Inserts a record, or overwrites the existing one, keyed by the image's unique id, then
        /// updates the ImageData and raises notifications. The adjustments check uses the id
        /// requested in the descriptor, while the record and PreviewCreated use set.SetId; the two
        /// differ when a set had to be created.
        /// </summary>
        private void AddOrUpdateImagePreview(PersistentPreviewSet set, PreviewJobDescriptor previewJobDescriptor, string highResPath, string lowResPath, bool notifyImage)
        {
            PerformOnPreviewSetDatabase(set.SetId, db =>
            {
                var imagePreview = db.ImagePreviews.Find(previewJobDescriptor.ImageData.UniqueID);
                // Paths are stored relative to the project path, so previews still resolve after
                // GetFullPath combines them with ProjectPath again.
                highResPath = GetRelativePathToProject(highResPath);
                lowResPath = GetRelativePathToProject(lowResPath);
                if (imagePreview != null)
                {
                    imagePreview.SetId = set.SetId;
                    imagePreview.HighResPreviewPath = highResPath;
                    imagePreview.LowResPreviewPath = lowResPath;
                    imagePreview.SerializedConvertConfig = previewJobDescriptor.ConvertConfig;
                    imagePreview.CreationTime = DateTime.Now;
                }
                else 
                {
                    imagePreview = new(previewJobDescriptor.ImageData.UniqueID, set.SetId, highResPath, lowResPath,
                        previewJobDescriptor.ConvertConfig, DateTime.Now);
                    db.ImagePreviews.Add(imagePreview);
                }
            });
            // Runs after the database call returns, even when that call failed and only logged the
            // error.
            previewJobDescriptor.ImageData.SetConvertConfig(previewJobDescriptor.ConvertConfig);
            previewJobDescriptor.ImageData.AddPreviewSetId(set.SetId, notifyImage);

            if (previewJobDescriptor.SetId == _projectManager.AdjustmentsPreviewSetId)
                _projectEventGroup.AdjustmentsUpdated.Signal();
            
            PreviewCreated?.Invoke(set.SetId, previewJobDescriptor.ImageData.UniqueID);
        }

        /// <summary>
        /// For example, ProjectPath/Previews/P3/P3_k.jpeg becomes Previews/P3/P3_k.jpeg. An empty
        /// path, or one that throws, is returned as given.
        /// </summary>
        private string GetRelativePathToProject(string path)
        {
            try
            {
                if(path!="")
                    return Path.GetRelativePath(_projectManager.ProjectPath, path);
            }
            catch (Exception e)
            {
                Logger.LogDebug($"PreviewsManager: failed getting relative paths. {path}, error: {e.Message}");
            }

            return path;
        }

        /// <summary>
        /// Absolute paths and "" are returned unchanged, so previews saved at absolute locations
        /// and missing low-resolution paths both pass through.
        /// </summary>
        private string GetFullPath(string filePath)
        {
            if (_projectManager.IsFullyQualifiedAndRooted(filePath) || filePath=="")
                return filePath;

            return Path.Combine(_projectManager.ProjectPath, filePath);
        }

        /// <summary>
        /// The old files are deleted first, so if Save fails neither path still holds the previous
        /// preview. The return value of Save decides whether the caller writes the record.
        /// </summary>
        private bool SavePreview(BitmapSource bitmapSource, string filename, string lowResFilename)
        {
            DeleteFile(filename);
            DeleteFile(lowResFilename);
            
            GenerateThumbnail.Load(GenerateThumbnail.ConvertBitmapSourceToBitmapImage(bitmapSource), out var imageBytes, out var width, out var height);
            return GenerateThumbnail.Save(imageBytes, width, height, filename,
                lowResFilename, 85, true);
        }

        /// <summary>
        /// Writes a JPEG using System.Drawing's default encoder settings and returns false after
        /// logging any exception.
        /// </summary>
        private bool SavePreview(Bitmap bitmap, string filename)
        {
            DeleteFile(filename);
            try
            {
                bitmap.Save(filename, ImageFormat.Jpeg);
            }
            catch (Exception e)
            {
                Logger.LogError($"PreviewsManager: failed saving bitmap to {filename}. " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The progress bar is handed straight to the generator, which owns its updates.
        /// </summary>
        public void SetIProgressBarForPreviewsGeneration(IProgressBar progressBar)
        {
            _thumbnailGenerator.Progress = progressBar;
        }

        /// <summary>
        /// Create a new preview in a fast operation, preview will be eventually saved in db and as file
        /// </summary>
        public void CreateNewPreview(ImageData imageData, ConvertConfig convertConfig, string setId)
        {
            _thumbnailGenerator.CreateThumbnail(new PreviewJobDescriptor(imageData, setId, convertConfig, false));
        }

        /// <summary>
        /// Request a new preview, will be added to queue for a slow/normal operation
        /// </summary>
        public void RequestNewPreview(ImageData imageData, ConvertConfig convertConfig, string setId)
        {
            _thumbnailGenerator.AddToQueue(new PreviewJobDescriptor(imageData, setId, convertConfig, false));
        }

        /// <summary>
        /// Cancel a request to create a new preview that's in the queue
        /// </summary>
        public void CancelRequestForNewPreview(ImageData imageData)
        {
            _thumbnailGenerator.RemoveFromQueue(imageData);
        }

        /// <summary>
        /// An empty list returns at once. A running generator task is flagged to stop and reset
        /// before the new jobs are queued.
        /// </summary>
        public void RequestPreviewsForImagesWithoutPreviews(List<ImageData> images)
        {
            if (images.Count<1)
                return;
            if (_thumbnailGenerator.IsTaskRunning)
            {
                _thumbnailGenerator.IsTaskRunning = false;
                _thumbnailGenerator.ResetBlock();
            }

            // Each distinct folder is checked only once; for example, 100 images sharing one
            // preview folder and one low-resolution folder cause two folder checks.
            List<string> checkedFolder = new List<string>();
            void FollowedEnsureFolderCreation(string path)
            {
                if (checkedFolder.Contains(path))
                    return;
                EnsureFolderCreation(path);
                checkedFolder.Add(path);
            }
            
            foreach (var imageData in images)
            {
                var folder = Path.GetDirectoryName(imageData.LoggedImage.PreviewPath);
                var folderLowRes = Path.GetDirectoryName(imageData.LoggedImage.LowResPreviewPath);
                FollowedEnsureFolderCreation(folder);
                FollowedEnsureFolderCreation(folderLowRes);
                _thumbnailGenerator.AddToQueue(new PreviewJobDescriptor(imageData, "", null, true));
            }
        }

        /// <summary>
        /// The flag is true when the generator returned a bitmap. It does not report whether saving
        /// that bitmap succeeded.
        /// </summary>
        public event Action<ImageData,bool> OnPreviewCreatedEvent;
        /// <summary>
        /// A null bitmap skips saving, but subscribers are still notified with false.
        /// </summary>
        private void OnPreviewCreated(BitmapSource bitmapSource, PreviewJobDescriptor previewJobDescriptor)
        {
            if (bitmapSource != null)
            {
                OnNewPreviewCreated(bitmapSource, previewJobDescriptor);
            }
            
            OnPreviewCreatedEvent?.Invoke(previewJobDescriptor.ImageData, bitmapSource!=null);
        }
        
        #region Databases management
        
        private readonly PreviewSetsDbContextFactory _previewSetsDbContextFactory;
        private readonly ImagePreviewDbContextFactory _imagePreviewDbContextFactory;
        /// <summary>
        /// The sets database and the per-set databases have separate locks, so operations on each
        /// can overlap, except in RemoveSet, which holds both.
        /// </summary>
        private readonly object _setsDbLock = new ();
        private readonly object _previewsDbLock = new ();
       
        
        /// <summary>
        /// The folder is resolved, and created, outside the lock. Each call opens a new context,
        /// runs the action, saves once, and disposes the context while still holding the lock. Any
        /// exception, including one thrown by the action, is logged and swallowed, so callers see
        /// their default results.
        /// </summary>
        private void PerformOnSetsDatabase(Action<PreviewSetsDbContext> action)
        {
            string folderPath = GetPreviewsFolderPath();
            try
            {
                lock (_setsDbLock)
                {
                    using var db = _previewSetsDbContextFactory.CreateDbContext(new[] { folderPath });
                    action.Invoke(db);
                    db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("PreviewManager: failed interaction with database at "+folderPath+". "+e.Message);
            }
        }

        /// <summary>
        /// Each set folder has its own database. The folder is created if missing before the lock
        /// is taken, and errors are logged and swallowed as in the sets helper.
        /// </summary>
        private void PerformOnPreviewSetDatabase(string setId, Action<ImagePreviewDbContext> action)
        {
            string path = GetPreviewsSetFolderPath(setId);
            try
            {
                lock (_previewsDbLock)
                {
                    using var db = _imagePreviewDbContextFactory.CreateDbContext(new[] { path });
                    action.Invoke(db);
                    db.SaveChanges();
                }
            }
            catch (Exception e)
            {
                Logger.LogError("PreviewManager: failed interaction with database at "+path+". "+e.Message);
            }
        }

        #endregion
        
        #region Events
        
        public event Action<string> SetCreated;
        public event Action<string> SetRemoved;
        public event Action<string, string> PreviewCreated;
        public event Action<string, string> PreviewSetToImage;

        /// <summary>
        /// The enum values are the client ids passed to Subscribe and switched on in
        /// HandleDataEvent.
        /// </summary>
        enum EventId : int
        {
            kAdjustmentOpen,
            kImageViewerOpen
        }
        
        private void SubscribeToDataEvents()
        {
            // Events are delivered through the captured dispatcher at Normal priority.
            _dataEventDispatcher = new (this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
            _projectEventGroup.AdjustmentsOpen.Subscribe(_dataEventDispatcher, (int)EventId.kAdjustmentOpen);
            _projectEventGroup.ImageViewerOpen.Subscribe(_dataEventDispatcher, (int)EventId.kImageViewerOpen);
        }

        /// <summary>
        /// Both events follow the same rule: opening the view pauses a Running generator, and
        /// closing it resumes a Paused one. Other generator states and unknown client ids are left
        /// alone.
        /// </summary>
        public void HandleDataEvent(int clientId, DataEventBase dataEvent)
        {
            switch ((EventId) clientId)
            {
                case EventId.kAdjustmentOpen:
                    if (_projectEventGroup.AdjustmentsOpen.Data)
                    {
                        if (_projectEventGroup.ThumbnailProcessingState.Data ==
                            ThumbnailGeneratorState.Running)
                        {
                            _thumbnailGenerator.Pause();
                        }
                    }
                    else
                    {
                        if (_projectEventGroup.ThumbnailProcessingState.Data ==
                            ThumbnailGeneratorState.Paused)
                        {
                            _thumbnailGenerator.Resume();
                        }
                    }

                    break;
                case EventId.kImageViewerOpen:
                    if (_projectEventGroup.ImageViewerOpen.Data)
                    {
                        if (_projectEventGroup.ThumbnailProcessingState.Data ==
                            ThumbnailGeneratorState.Running)
                        {
                            _thumbnailGenerator.Pause();
                        }
                    }
                    else
                    {
                        if (_projectEventGroup.ThumbnailProcessingState.Data ==
                            ThumbnailGeneratorState.Paused)
                        {
                            _thumbnailGenerator.Resume();
                        }
                    }
                    break;
            }
        }
        
        #endregion
    }
}
