/*
 * Observable brush collection that tracks the visuals using it through weak references. After each
 * change, every tracked visual that is still alive and is an Image is passed to
 * Props.SetBrushesToClonedImageSource, together with its current source and this collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Media;

namespace iXProcess.Resources.Icons
{
    public class BrushCollection : ObservableCollection<Brush>
    {
        public System.WeakReference Parent;


        private List<System.WeakReference> _parents;
        /// <summary>
        /// Creates the list the first time it is used.
        /// </summary>
        private List<System.WeakReference> Parents
        {
            get
            {
                if (_parents == null)
                {
                    _parents = new List<System.WeakReference>();
                }

                return _parents;
            }
        }

        public void AddParent(Visual visual)
        {
            if (visual == null)
            {
                return;
            }

            Parents.Add(new System.WeakReference(visual));
        }

        /// <summary>
        /// Removes only the first entry whose target is this visual, so a visual added twice needs
        /// two removals.
        /// </summary>
        public void RemoveParent(Visual visual)
        {
            if (visual == null)
            {
                return;
            }

            var i = Parents.FindIndex(wr => wr.Target == visual);

            if (i >= 0)
            {
                Parents.RemoveAt(i);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            // Entries whose targets are gone stay in the list, and visuals that are not Images are
            // skipped.
            foreach (var parent in Parents)
            {
                if (
                parent.IsAlive)
                {
                    var image = parent.Target as System.Windows.Controls.Image;

                    if (image != null)
                    {
                        var source = image.Source;
                        Props.SetBrushesToClonedImageSource(image, source, this);
                    }
                }
            }
        }
    }
}
