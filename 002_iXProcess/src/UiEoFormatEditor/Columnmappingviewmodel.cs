/*
 * Edits the column layout of an EO import format: each numbered slot holds at most one
 * ColumnDefinition, and defined columns not placed in a slot sit in AvailableColumns. LoadFormat
 * builds slots and available columns from a format's Columns map of key to slot index, and Save
 * writes the slots back into that map and hands the format to ImportFormatManager to add or
 * update. Any change to either collection, to Name or to SlotCount sets IsDirty, and IsDirty or
 * IsNew enables saving. Drag and drop moves columns between AvailableColumns and slots, while the
 * slot-count commands add or remove slots at the end, stopping at 50.
 */
using Caliburn.Micro;
using iXProcess.ImportFormats;
using P1WindowsFoundation.UiMessageBox;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace iXProcess.UiEoFormatEditor
{
    /// <summary>
    /// Key is the name that LoadFormat looks up in, and Save writes to, a format's Columns map.
    /// </summary>
    internal class ColumnDefinition
    {
        public string? Key { get; set; }
        public string? DisplayName { get; set; }
        public string? Description { get; set; }
    }

    internal class ColumnMappingViewModel : PropertyChangedBase
    {
        /// <summary>
        /// Backing value of SlotCount; OnIncrementSlots and OnDecrementSlots write it directly,
        /// which skips the setter's UpdateSlots call.
        /// </summary>
        int _slotCount;
        string _name;
        private ImportFormatManager _importFormatManager;

        public BindableCollection<string> FormatList { get; } = new();
        /// <summary>
        /// LoadFormatList replaces this with the manager's selected name, or with null when that
        /// name is not in FormatList.
        /// </summary>
        private string _selectedFormatName = "Test";

        public ColumnMappingViewModel(ImportFormatManager importFormatManager)
        {
            _importFormatManager = importFormatManager;

            // Fixed set of 13 columns; LoadFormat visits them in this order, so unassigned columns
            // enter AvailableColumns in this order.
            DefinedColumns = new()
            {
                new() {DisplayName = "FileName", Key = "FileName", Description = "Name of IIQ file" },
                new() {DisplayName = "LineNo", Key = "LineNo", Description = "Line number" },
                new() {DisplayName = "NoInLine", Key = "NoInLine", Description = "Number in line" },
                new() {DisplayName = "LineNo_PhotoId", Key = "LineNo_PhotoId", Description = "Line number and photo id combined with an '_'" },
                new() {DisplayName = "WeekNo", Key = "WeekNo", Description = "GPS, Weeks since Jan. 1st 1980" },
                new() {DisplayName = "WeekSeconds", Key = "WeekSeconds", Description = "GPS, Seconds of the week, incl. fraction (e.g. 3456.32456)" },
                new() {DisplayName = "Time", Key = "Time", Description = "Do not use if Week/Week Seconds are present" },
                new() {DisplayName = "Roll", Key = "Roll", Description = "In degrees" },
                new() {DisplayName = "Pitch", Key = "Pitch", Description = "In degrees" },
                new() {DisplayName = "Yaw", Key = "Yaw", Description = "In degrees" },
                new() {DisplayName = "Latitude", Key = "Latitude", Description = "In decimal degrees (DD)" },
                new() {DisplayName = "Longitude", Key = "Longitude", Description = "In decimal degrees (DD)" },
                new() {DisplayName = "Altitude", Key = "Altitude", Description = "In meters (ellipsoid)" },
            };

            AvailableColumns = new BindableCollection<ColumnDefinition>();
            Slots = new BindableCollection<SlotViewModel>();
            // Goes through the setter: _slotCount changes from 0 to 10, UpdateSlots adds ten empty
            // slots, and IsDirty becomes true.
            SlotCount = 10;

            // Hooked after the initial slots exist, so only later adds, removes and clears mark
            // the editor dirty.
            Slots.CollectionChanged += SlotsCollectionChanged;
            AvailableColumns.CollectionChanged += SlotsCollectionChanged;
        }

        void SlotsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }


        /// <summary>
        /// With no argument, loads the manager's selected format. Example: Columns {Roll:0,
        /// LineNo:2} gives three slots (Roll in 0, slot 1 empty, LineNo in 2) and leaves the other
        /// 11 columns available.
        /// </summary>
        public void LoadFormat(EoFormat? format = null)
        {
            if (format == null)
                format = _importFormatManager.SelectedEoFormat;

            Name = format.Name;
            // Clearing fires CollectionChanged and sets IsDirty; the final step of this method
            // resets it.
            AvailableColumns.Clear();
            Slots.Clear();

            foreach (ColumnDefinition column in DefinedColumns)
            {
                string key = column.Key;
                if (format.Columns.TryGetValue(key, out int slotIndex))
                {
                    if (slotIndex > -1)
                    {
                        // New slots are numbered from the current count, so each slot's Index
                        // equals its position in Slots.
                        int sCount = Slots.Count;
                        while (Slots.Count <= slotIndex)
                            Slots.Add(new SlotViewModel(this, sCount++));

                        // If two keys share an index, the later column in DefinedColumns order
                        // replaces the earlier one, which then ends up in neither collection.
                        Slots[slotIndex].AssignedColumn = column;
                    }
                    else
                    {
                        AvailableColumns.Add(column);
                    }
                }
                else
                {
                    AvailableColumns.Add(column);
                }

                // When the value equals Slots.Count, UpdateSlots has nothing to add or remove and
                // only _slotCount and the notification change.
                SlotCount = Slots.Count;
            }

            // Pads Slots up to the number of map entries, so keys that are not defined columns
            // (such as the "Not Used n" keys written by Save) still produce empty slots.
            while (Slots.Count < format.Columns.Count)
            {
                int index = Slots.Count;
                Slots.Add(new SlotViewModel(this, index++));
            }

            SlotCount = Slots.Count;

            // Cancels the dirty flag raised by the clears, adds and the Name setter during
            // loading.
            IsDirty = false;
        }


        /// <summary>
        /// Lists only non-factory formats, so a selected built-in format leaves the selection
        /// empty.
        /// </summary>
        public void LoadFormatList()
        {
            FormatList.Clear();
            foreach (var format in _importFormatManager.EoFormats)
            {
                if (!format.IsFactory)
                    FormatList.Add(format.Name);
            }

            if (FormatList.Contains(_importFormatManager.SelectedEoFormat.Name))
            {
                _selectedFormatName = _importFormatManager.SelectedEoFormat.Name;
            }
            else
            {
                _selectedFormatName = null;
            }
        }

        private bool _isNew = false;
        /// <summary>
        /// The new format is only loaded into the editor; it reaches the manager when Save runs
        /// with IsNew set.
        /// </summary>
        public void OnNewFormat()
        {
            EoFormat newf = new EoFormat(isFactory: false);
            newf.Name = _importFormatManager.GetUniqueName("");

            LoadFormat(newf);

            // Disable the display of the current selected format
            _selectedFormatName = null;
            // Notifies directly because the setter would try to select the null name in the
            // manager.
            NotifyOfPropertyChange(() => SelectedFormatName);

            IsDirty = true;
            IsNew = true;
        }


        /// <summary>
        /// Only the format list is reloaded; the slots still show the deleted format until another
        /// format is loaded.
        /// </summary>
        public void OnDeleteFormat()
        {
            _importFormatManager.DeleteFormat(_importFormatManager.SelectedEoFormat);

            LoadFormatList();
        }


        /// <summary>
        /// Keeps the current slots and changes only the name; IsNew makes Save add a new format
        /// instead of overwriting the selected one.
        /// </summary>
        public void OnCloneFormat()
        {
            string uniqueName = _importFormatManager.GetUniqueName(this.Name);
            Name = uniqueName;

            IsDirty = true;
            IsNew = true;
        }


        /// <summary>
        /// A new format starts empty; otherwise the manager's selected format is overwritten, which
        /// the inner Save refuses for factory formats.
        /// </summary>
        public void Save()
        {
            if (IsNew)
            {
                EoFormat format = new(isFactory: false);
                Save(format);
            }
            else
            {
                EoFormat format = _importFormatManager.SelectedEoFormat;
                Save(format);
            }

            // Runs whether or not the inner Save wrote anything.
            LoadFormatList();

            // If the name has changed the format is new and we must select it
            //  after a reload of the list.
            _importFormatManager.SelectFormatByName(Name);
        }


        /// <summary>
        /// Save the format based on the new column editor. 
        /// </summary>
        private void Save(EoFormat format)
        {
            // A factory format is left untouched, and IsNew and IsDirty keep their values.
            if (format.IsFactory)
            {
                PopupMessage.ShowOK(-1, "EO Format", "Cannot save a built-in format", null);
                return;
            }

            format.Name = this.Name;
            format.Columns.Clear();
            // Every slot is written, and empty slots get numbered placeholder keys so the slot
            // count survives a reload. Example: [Roll, empty, LineNo, empty] becomes Roll:0, "Not
            // Used 1":1, LineNo:2, "Not Used 2":3.
            int unusedCounter = 0;
            foreach (SlotViewModel slot in Slots)
            {
                if (slot.AssignedColumn != null)
                    format.Columns.Add(slot.AssignedColumn.Key, slot.Index);
                else
                    format.Columns.Add($"Not Used {++unusedCounter}", slot.Index);
            }

            // IsNew decides whether the manager gains a format or updates an existing one.
            if (IsNew)
                _importFormatManager.AddFormat(format);
            else
                _importFormatManager.UpdateFormat(format, true);

            IsNew = false;
            IsDirty = false;
        }


        /// <summary>
        /// Grows or shrinks Slots at the end to count, clamped at 0; a column in a removed slot
        /// goes back to AvailableColumns. Example: 5 slots and count 3 removes slots 4 and then 3.
        /// </summary>
        private void UpdateSlots(int count)
        {
            if (count < 0)
                count = 0;

            while (Slots.Count < count)
            {
                int index = Slots.Count;
                Slots.Add(new SlotViewModel(this, index));
            }

            while (Slots.Count > count)
            {
                SlotViewModel slot = Slots[Slots.Count- 1];

                if (slot.AssignedColumn != null)
                    AvailableColumns.Add(slot.AssignedColumn);

                Slots.RemoveAt(Slots.Count - 1);
            }
        }


        /// <summary>
        /// Removes one slot the same way UpdateSlots does; IsDirty is still set through
        /// CollectionChanged.
        /// </summary>
        public void OnDecrementSlots()
        {
            if(Slots.Count == 0) 
                return;

            SlotViewModel slot = Slots[Slots.Count - 1];

            if (slot.AssignedColumn != null)
                AvailableColumns.Add(slot.AssignedColumn);

            Slots.RemoveAt(Slots.Count - 1);

            _slotCount = Slots.Count;
            NotifyOfPropertyChange(() => SlotCount);
        }


        /// <summary>
        /// The limit of 50 matches the clamp in the SlotCount setter.
        /// </summary>
        public void OnIncrementSlots()
        {
            if (Slots.Count >= 50)
                return;

            int index = Slots.Count;
            Slots.Add(new SlotViewModel(this, index));

            _slotCount = Slots.Count;
            NotifyOfPropertyChange(() => SlotCount);
        }


        // This is called from the UI to select a different format
        private bool SelectFormatByName(string name)
        {
            // The editor is reloaded only when the manager accepts the name; writing _isDirty and
            // _isNew directly skips their change notifications.
            if (_importFormatManager.SelectFormatByName(name))
            {
                LoadFormat();
                _isDirty = false;
                _isNew = false;
                return true;
            }
            return false;

        }


        public BindableCollection<ColumnDefinition> AvailableColumns { get; }
        public BindableCollection<SlotViewModel> Slots { get; }

        public List<ColumnDefinition> DefinedColumns { get; }

        /// <summary>
        /// Every assignment marks the editor dirty, even one that does not change the value.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                this.Set(ref _name, value);

                IsDirty = true;
            }
        }

        /// <summary>
        /// Values above 50 are clamped to 50, and UpdateSlots treats a negative value as 0.
        /// </summary>
        public int SlotCount
        {
            get => _slotCount;
            set
            {
                if (value == _slotCount)
                    return;

                if (value > 50)
                    value = 50;

                _slotCount = value;
                NotifyOfPropertyChange();

                UpdateSlots(_slotCount);
                IsDirty = true;
            }
        }


        /// <summary>
        /// The value is stored only after the manager selects that format and the editor reloads;
        /// otherwise the previous name is kept.
        /// </summary>
        public string SelectedFormatName
        {
            get => _selectedFormatName;
            set
            {
                if (SelectFormatByName(value))
                    this.Set(ref _selectedFormatName, value);
            }
        }

        /// <summary>
        /// Recomputed on read; the IsDirty and IsNew setters raise its change notification.
        /// </summary>
        public bool IsSaveEnabled => IsDirty || IsNew;

        private bool _isDirty = false;
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                Set(ref _isDirty, value);
                NotifyOfPropertyChange(() => IsSaveEnabled);
            }
        }

        public bool IsNew
        {
            get => _isNew;
            set
            {
                Set(ref _isNew, value);
                NotifyOfPropertyChange(() => IsSaveEnabled);

            }
        }

    }
}
