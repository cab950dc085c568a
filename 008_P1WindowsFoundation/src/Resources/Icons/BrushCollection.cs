using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Media;

namespace P1WindowsFoundation.Resources.Icons
{
    /// <summary>
    /// Brush collection that refreshes the Images using it. It holds them through weak references
    /// so the collection does not keep them alive.
    /// </summary>
    public class BrushCollection : ObservableCollection<Brush>
    {
        /// <summary>
        /// Parent weak reference
        /// </summary>
        public System.WeakReference Parent;

        /// <summary>
        /// A list of WeakReference
        /// </summary>
        private List<System.WeakReference> _parents;

        /// <summary>
        /// A list of weak references
        /// </summary>
        private List<System.WeakReference> Parents
        {
            get
            {
                // create list if it doesn't exist
                if (_parents == null)
                    _parents = new List<System.WeakReference>();

                return _parents;
            }
        }

        /// <summary>
        /// Add a visual parent to this class
        /// </summary>
        /// <param name="visual"></param>
        public void AddParent(Visual visual)
        {
            // Null is ignored. The same visual can be added more than once, giving separate
            // entries.
            if (visual == null)
                return;

            // add a weak reference to this visual
            Parents.Add(new System.WeakReference(visual));
        }

        /// <summary>
        /// Remove a visual parent
        /// </summary>
        /// <param name="visual"></param>
        public void RemoveParent(Visual visual)
        {
            if (visual == null)
                return;

            // Compares by reference and removes only the first match, so a visual added twice is
            // still tracked once.
            int index = Parents.FindIndex(wr => wr.Target == visual);

            if (index >= 0)
                Parents.RemoveAt(index);
        }

        /// <summary>
        /// Called when the collection is changed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // run base method
            base.OnCollectionChanged(e);

            // loop through all the parents
            foreach (System.WeakReference wr in Parents)
            {
                // skip dead references
                if (false == wr.IsAlive)
                    continue;

                // get a reference to this image
                var image = wr.Target as Image;

                // make sure its an image
                if (image == null)
                    continue;

                // Call the ImageSource property setter on the image
                //      This this will notify all listening routines that 
                //      the source has been changed. This will cause the 
                //      brush data to be set and the brushes to be updated.
                ImageSource source = image.Source;
                // Runs after every change kind, including Clear, so each live Image is refreshed
                // once per change. Parents that are not an Image are skipped.
                Props.SetBrushesToClonedImageSource(image, source, this);
            }
        }
    }
}
