/*
 * Exposes a ProcessJob's name, state, image count and recipe to a Caliburn.Micro view. Each value
 * is read through the wrapped Job on every access.
 */
using Caliburn.Micro;
using iXProcess.Project;
using iXProcess.Utils;

namespace iXProcess.UiInfo.UiProcessImagesInfo
{
    internal class ProcessJobListItemViewModel : PropertyChangedBase
    {
        public ProcessJobListItemViewModel(ProcessJob model)
        {
            Job = model;
        }

        public ProcessJob Job { get; set; }

        /// <summary>
        /// Writes straight through to Job.Name without raising a change notification here.
        /// </summary>
        public string JobName
        {
            get
            {
                return Job.Name;
            }
            set
            {
                Job.Name = value;

            }
        }

        /// <summary>
        /// Gives the enum name of Job.State, recomputed on each read. This class raises no
        /// notification when it changes.
        /// </summary>
        public string State
        {
            get
            {
                return Job.State.ToString();
            }
        }

        public int ImageCount
        {
            get
            {
                return Job.StoredImages.Count;
            }
        }

        public ProcessRecipe Recipe 
        { 
            get 
            { 
                return Job.Recipe; 
            } 
            set
            {
                Job.Recipe = value;
                // Recipe is the only property in this class that raises a change notification.
                NotifyOfPropertyChange(() => Recipe);
            }
        }
    }

}
