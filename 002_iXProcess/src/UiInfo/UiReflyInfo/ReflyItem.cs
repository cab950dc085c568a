/*
 * Holds one node of a refly tree: a title, a fixed number, an optional parent and a child
 * collection. The refly mark, the missed and bad image flags and the info text raise change
 * notifications so bound views refresh; Title and Number raise none.
 */
using Caliburn.Micro;
using System.Collections.ObjectModel;

namespace iXProcess.UiInfo.UiReflyInfo
{
    internal class ReflyItem : PropertyChangedBase
    {
        private bool _isMarkedForRefly;
        private ReflyItem _parent;
        private bool _hasMissedImages;
        private bool _hasBadImages;

        public ObservableCollection<ReflyItem> Children { get; } = new ObservableCollection<ReflyItem>();

        private string _info = "";

        /// <summary>
        /// Passing a parent only records it. The new item is not added to the parent's Children, so
        /// callers must add it there themselves.
        /// </summary>
        public ReflyItem(string title, int number, ReflyItem parent = null)
        {
            Title = title;
            _parent = parent;
            Number = number;
        }

        public string Title { get; set; }
        public int Number { get; }
        public bool IsMarkedForRefly { get => _isMarkedForRefly; set => Set(ref _isMarkedForRefly, value, nameof(IsMarkedForRefly)); }

        public ReflyItem Parent => _parent;

        public bool HasMissedImages
        {
            get => _hasMissedImages;
            set => Set(ref _hasMissedImages, value, nameof(HasMissedImages));
        }

        public bool HasBadImages
        {
            get => _hasBadImages;
            set => Set(ref _hasBadImages, value, nameof(HasBadImages));
        }

        public string Info
        {
            get => _info;
            set => Set(ref _info, value, nameof(Info));
        }
    }
}
