/*
 * Holds a named data item's image and EO status codes and derives a combined State from them,
 * recomputed whenever either code is set. State is 1 when at least one code is 1 and -1 otherwise.
 */
using Caliburn.Micro;

namespace iXProcess.UiProject.Info
{
    internal class DataStatusViewModel : PropertyChangedBase
    {
        private int _state;
        private int _imageState;
        private int _eoState;

        public DataStatusViewModel(string dataName)
        {
            this.DataName = dataName;
        }

        /// <summary>
        /// Example: ImageState 0 and EOState 1 gives State 1, while both 0, or both 2, gives -1.
        /// </summary>
        private void Update()
        {
            if (EOState == 1 || ImageState == 1)
            {
                State = 1;
                return;
            }
            State = -1;
            return;
        }

        public string DataName { get; }
        public int State
        {
            get
            {
                return _state;
            }
            set
            {
                Set(ref _state, value);
            }
        }
        public int ImageState
        {
            get
            {
                return _imageState;
            }
            set
            {
                Set(ref _imageState, value);
                Update();
            }
        }
        public int EOState
        {
            get
            {
                return _eoState;
            }
            set
            {
                Set(ref _eoState, value);
                Update();
            }
        }

    }
}
