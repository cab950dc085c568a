/*
 * Models one numbered slot in a column mapping that can hold one column taken from the parent's
 * pool of available columns. Assigning moves the column out of the pool and returns any previous
 * column to it; clearing returns it as well. Each change marks the parent dirty. A null column is
 * ignored by AssignColumn, so Clear is the way to empty a slot.
 */
using System.ComponentModel.DataAnnotations;
using Caliburn.Micro;

namespace iXProcess.UiEoFormatEditor
{
    internal class SlotViewModel : PropertyChangedBase
    {
        private readonly ColumnMappingViewModel _parent;
        private ColumnDefinition? _assignedColumn;

        public SlotViewModel(ColumnMappingViewModel parent, int index)
        {
            _parent = parent;
            Index = index;
        }

        public void AssignColumn(ColumnDefinition? column)
        {
            if (column is null) return;

            if (AssignedColumn != null)
            {
                _parent.AvailableColumns.Add(AssignedColumn);
                _parent.IsDirty = true;
            }

            AssignedColumn = column;
            _parent.AvailableColumns.Remove(column);
            _parent.IsDirty = true;
        }

        public void Clear()
        {
            if (AssignedColumn != null)
            {
                _parent.AvailableColumns.Add(AssignedColumn);
                AssignedColumn = null;
                _parent.IsDirty = true;
            }
        }

        public int Index { get; }
        /// <summary>
        /// A one-based number for display, so slot 0 is shown as 1.
        /// </summary>
        public int DisplayIndex => Index + 1;

        public ColumnDefinition? AssignedColumn
        {
            get => _assignedColumn;
            set
            {
                if (Equals(value, _assignedColumn)) return;
                _assignedColumn = value;
                _parent.IsDirty = true;
                NotifyOfPropertyChange();
            }
        }

        public ColumnMappingViewModel Parent => _parent;
    }
}
