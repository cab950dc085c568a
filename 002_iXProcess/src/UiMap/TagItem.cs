/*
 * Represents a checkable entry with a fixed id and an editable name. Each IsChecked assignment
 * raises a property change and then runs the callback supplied at construction, so the owner can
 * react to selection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace iXProcess.UiMap
{
    internal class TagItem : PropertyChangedBase
    {
        private bool _isChecked;
        private string _name;
        private Action _onIsCheckedChanged;

        public TagItem(int id, string name, Action onIsCheckedChanged)
        {
            Id = id;

            _isChecked = false;
            _name = name;

            _onIsCheckedChanged = onIsCheckedChanged;
        }

        public int Id { get; }
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                // The callback runs after Set on every assignment, even when the value is
                // unchanged.
                Set(ref _isChecked, value);
                _onIsCheckedChanged.Invoke();
            }
        }

        public string Name
        {
            get => _name;
            set => Set(ref _name, value);
        }
    }
}
