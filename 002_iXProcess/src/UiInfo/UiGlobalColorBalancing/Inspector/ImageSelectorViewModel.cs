/*
 * Shows the inspector's capture points as a read-only grid, with one column per line and one row
 * per image position, and keeps the grid's selected cell in step with the inspector's selected
 * line and image in both directions. Initialize rebuilds the table from LineList and
 * CapturePointTable and exposes its default view for binding; once AttachView has supplied the
 * grid, the inspector's current cell is reselected. When the inspector raises
 * SelectedImageIndexChanged, OnIndexChanged selects the matching cell, and when the user picks a
 * cell, OnSelectedCellChanged sends the column and row back to the inspector. Two flags stop each
 * direction from re-triggering the other. Cells are located by walking the visual tree and
 * scrolling rows or columns into view, so that virtualized containers get created.
 */
using Caliburn.Micro;
using DalveRix.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.Inspector
{
    /// <summary>
    /// Opens a window for interactive image selection
    /// </summary>
    class ImageSelectorViewModel : InspectorWindowContent, IViewAware
    {
        /// <summary>
        /// Set by AttachView; until then OnIndexChanged returns without doing anything.
        /// </summary>
        private ImageSelectorView _view;

        private readonly InspectorViewModel _inspector;
        /// <summary>
        /// Grid taken from the attached view; Initialize selects a cell only once this is set, and
        /// SelectCellByIndex relies on it being set.
        /// </summary>
        DataGrid _dataGrid;
        /// <summary>
        /// True while OnSelectedCellChanged passes the user's pick to the inspector, so that a
        /// SelectedImageIndexChanged callback during that call does not reselect the cell.
        /// </summary>
        bool _selectionChangeInProgress;
        /// <summary>
        /// True while this class selects a cell itself, so that OnSelectedCellChanged ignores the
        /// selection change this causes.
        /// </summary>
        bool _externalSelectionChangeInProgress;

        /// <summary>
        /// ImageSelector constructor.
        /// </summary>
        /// <param name="inspector"></param>
        public ImageSelectorViewModel(InspectorViewModel inspector)
        {
            _inspector = inspector;
            _inspector.SelectedImageIndexChanged += OnIndexChanged;

            // The grid is not attached yet at this point, so only the table is built and no cell
            // is selected.
            Initialize();
        }

           /// <summary>
           /// Replaced by a fresh table on every Initialize call.
           /// </summary>
           DataTable _imageTable = new DataTable("Images");
           /// <summary>
           /// Last cell selected in the grid; SelectCellByIndex skips reselecting this same cell unless
           /// focus is requested.
           /// </summary>
           int _rowIndex = -1;
           /// <summary>
           /// Paired with _rowIndex; both go back to -1 whenever a selection attempt starts, and
           /// are set again only when a cell is actually selected.
           /// </summary>
           int _columnIndex = -1;

        public void Initialize()
        {
            // A new table on each call drops all earlier rows and columns, so calling Initialize
            // again rebuilds the grid from the inspector's current lists.
            _imageTable = new DataTable("Images");

            // One string column per line, headed "Line " plus that LineList entry;
            // CapturePointTable[i] later fills column i, so both lists are indexed in step.
            for (var i = 0; i < _inspector.LineList.Count; i++)
            {
                DataColumn column = new DataColumn();
                column.DataType = typeof(String);
                column.ColumnName = $"Line {_inspector.LineList[i]}";
                // Columns stay writable while the loop below fills the cells, and are locked
                // afterwards.
                column.ReadOnly = false;

                // Add the Column to the DataColumnCollection.
                _imageTable.Columns.Add(column);
            }

            // Rows are shared across columns: a line with more capture points than any line before
            // it appends rows, and shorter lines leave their lower cells empty. For example, lines
            // with 3 and 5 points give 5 rows, and rows 3 and 4 of the first column stay empty.
            for(int i = 0; i < _inspector.LineList.Count;i ++)
            {
                int rowIndex = 0;
                foreach (string s in _inspector.CapturePointTable[i])
                {
                    DataRow row;
                    if (_imageTable.Rows.Count > rowIndex)
                    {
                        row = _imageTable.Rows[rowIndex];
                    }
                    else
                    {
                        row = _imageTable.NewRow();
                        _imageTable.Rows.Add(row);
                    }
                    row[i] = s;
                    rowIndex++;
                }
            }

            // Make all columns read only.
            foreach (DataColumn column in _imageTable.Columns)
            {
                column.ReadOnly = true;
            }

            // Assigning a new view and raising the change notification rebinds the grid to the
            // rebuilt table.
            ImageTableView = _imageTable.DefaultView;
            NotifyOfPropertyChange("ImageTableView");

            if (_dataGrid != null)
            {
                // The image index is used as the row and the line index as the column, which
                // matches the table layout.
                SelectCellByIndex(_inspector.ImageListIndex, _inspector.LineListIndex);
            }
        }

        /// <summary>
        /// Sets focus to the current ImageView image
        /// </summary>
        public void SetFocus()
        {
            // The flag makes OnSelectedCellChanged ignore the resulting selection; passing true
            // reselects even an already remembered cell and moves keyboard focus to it.
            _externalSelectionChangeInProgress = true;
            SelectCellByIndex(_inspector.ImageListIndex, _inspector.LineListIndex, true);
             _externalSelectionChangeInProgress = false;
        }

        public event EventHandler<ViewAttachedEventArgs> ViewAttached;

        /// <inheritdoc/>
        public void AttachView(object view, object context = null)
        {
            // Only an ImageSelectorView is stored; the grid is then read from whichever view is
            // held.
            if (view is ImageSelectorView imageSelector)
                _view = imageSelector;

            _dataGrid = _view.ImageTableGrid;

            ViewAttached?.Invoke(this, null);
        }

        /// <inheritdoc/>
        public object GetView(object context = null)
        {
            return _view;
        }

        public InspectorWindowViewModel WindowModel { get; set; }
        public IEnumerable ImageTableView { get; set; }

        public override void OnPreviewKeyDown(object sender, KeyEventArgs args)
        {
            bool ctrlKeyPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool shiftKeyPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            // We need to do this too so that the window can be closed by pressing Escape.
            if (args.Key == Key.Escape)
            {
                // Marking the key as handled stops further processing before the owning window is
                // asked to close; Escape is the only key acted on.
                args.Handled = true;
                WindowModel.OnClose();
                return;
            }
        }

        void OnIndexChanged(int lineIndex, int imageIndex)
        {
            // The arguments are only logged; the cell to select is read from the inspector's
            // current LineListIndex and ImageListIndex.
            Logger.LogDebug($"OnIndexChanged {lineIndex},{imageIndex}");

            if (_view == null)
            {
                return;
            }

            // Only if I have any images
            try
            {
                // Don't change when the selected cell index changes
                if (_selectionChangeInProgress == false)
                {
                    // A table with no columns (no lines) has no cell to select.
                    if (_imageTable.Columns.Count > 0)
                    {
                        _externalSelectionChangeInProgress = true;
                        SelectCellByIndex(_inspector.ImageListIndex, _inspector.LineListIndex);
                        _externalSelectionChangeInProgress = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // It is not critical to update the image selector
                Logger.LogWarning($"Cannot select image Line {_inspector.LineListIndex} Image {_inspector.ImageListIndex}. Exception: {ex.Message}");
                // The flag is also cleared here, so an exception thrown while it is set cannot
                // leave later user selections ignored.
                _externalSelectionChangeInProgress = false;
            }
        }

        private void InspectorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_inspector.LineListIndex))
            {
                Status = $"Line {_inspector.LineListIndex} Image {_inspector.ImageListIndex}";
            }

            if (e.PropertyName == nameof(_inspector.ImageListIndex))
            {
                Status = $"Line {_inspector.LineListIndex} Image {_inspector.ImageListIndex}";
            }
        }

        // This method is called in case the user selects a different cell on the image selector
        public void OnSelectedCellChanged(object sender)
        {
            // Ignore selection changes made by SelectCellByIndex on behalf of SetFocus or
            // OnIndexChanged.
            if (_externalSelectionChangeInProgress) return;

            if (sender is DataGrid dataGrid)
            {
                // Only a single selected cell is acted on; zero or several selected cells are
                // ignored.
                if (dataGrid.SelectedCells.Count == 1)
                {
                    DataGridCellInfo cellInfo = dataGrid.SelectedCells[0];
                    // The row comes from the current item's position in the grid's item view and
                    // the column from its display position, which matches the table column only
                    // while the columns keep their original order.
                    var rowIndex = ((CollectionView)dataGrid.Items).IndexOf(dataGrid.CurrentItem);
                    var columnIndex = cellInfo.Column.DisplayIndex;

                    // Empty cells below a shorter line hold DBNull, which the as-cast turns into
                    // null, so the check below skips them.
                    string? cellName = _imageTable.Rows[rowIndex][columnIndex] as string;
                    if (string.IsNullOrEmpty(cellName))
                    {
                        // No image ad this cell, ignore the event
                        return;
                    }

                    Status = $"Cell selected {cellName} R={rowIndex} C={columnIndex}";
                    Logger.LogDebug($"OnSelectedCellChanged {columnIndex},{rowIndex}");

                    // Remembering the cell makes a later SelectCellByIndex call for the same
                    // indices a no-op.
                    _rowIndex = rowIndex;
                    _columnIndex = columnIndex;

                    // Set around the call so that OnIndexChanged does not reselect if the
                    // inspector raises SelectedImageIndexChanged in response.
                    _selectionChangeInProgress = true;

                    // The column is passed as the line index and the row as the image index.
                    _inspector.SetSelectedImageIndex(columnIndex, rowIndex);

                    _selectionChangeInProgress = false;
                }
            }
        }

        // reference: https://stackoverflow.com/questions/29106724/datagrid-scroll-to-item-and-select-it/29167353#29167353
        private T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Depth-first search: each child is tested before its own subtree is searched, and the
            // first element of type T found is returned, or null if there is none.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                T result = child as T;
                if (result != null)
                {
                    return result;
                }

                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the cell container at the given column position in the row, or null when the row
        /// is null or its presenter or cell cannot be created.
        /// </summary>
        private DataGridCell GetCell(DataGridRow rowContainer, int column)
        {
            if (rowContainer != null)
            {
                DataGridCellsPresenter presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                if (presenter == null)
                {
                    /* if the row has been virtualized away, call its ApplyTemplate() method 
                     * to build its visual tree in order for the DataGridCellsPresenter
                     * and the DataGridCells to be created */
                    rowContainer.ApplyTemplate();
                    presenter = FindVisualChild<DataGridCellsPresenter>(rowContainer);
                }
                if (presenter != null)
                {
                    DataGridCell cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;

                    if (cell == null)
                    {
                        /* bring the column into view
                         * in case it has been virtualized away */
                        _dataGrid.ScrollIntoView(rowContainer, _dataGrid.Columns[column]);
                        cell = presenter.ItemContainerGenerator.ContainerFromIndex(column) as DataGridCell;
                    }
                    return cell;
                }
            }
            return null;
        }

        /// <summary>
        /// rowIndex is the image position and columnIndex is the line position, the same layout
        /// that Initialize builds.
        /// </summary>
        private void SelectCellByIndex(int rowIndex, int columnIndex, bool setFocus = false)
        {
            try
            {
                // If the same cell is already remembered and no focus is requested, nothing needs
                // to change.
                if (rowIndex == _rowIndex && columnIndex == _columnIndex && !setFocus)
                {
                    return;
                }

                // The selection is cleared and the remembered cell forgotten first, so an invalid
                // or failed attempt leaves nothing selected and does not cause the next call to be
                // skipped.
                _dataGrid.SelectedCells.Clear();
                _rowIndex = -1;
                _columnIndex = -1;

                // Bounds are checked against the grid's items; for example, with 5 rows a rowIndex
                // of 5 is logged and rejected.
                if (rowIndex < 0 || rowIndex > _dataGrid.Items.Count - 1)
                {
                    Logger.LogWarning($"Invalid rowIndex {rowIndex}");
                    return;
                }

                if (columnIndex < 0 || columnIndex > _dataGrid.Columns.Count - 1)
                {
                    Logger.LogWarning($"Invalid columnIndex {columnIndex}");
                    return;
                }

                var item = _dataGrid.Items[rowIndex];
                // The container is null for a virtualized row; scrolling its item into view
                // creates it before the second lookup.
                DataGridRow row = _dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
                if (row == null)
                {
                    if (item != null)
                    {
                        _dataGrid.ScrollIntoView(item);
                        row = _dataGrid.ItemContainerGenerator.ContainerFromIndex(rowIndex) as DataGridRow;
                    }
                }

                if (row != null)
                {
                    DataGridCell cell = GetCell(row, columnIndex);
                    if (cell != null)
                    {
                        var cellInfo = new DataGridCellInfo(cell);
                        // Adding the cell raises a selection change; SetFocus and OnIndexChanged
                        // set _externalSelectionChangeInProgress so that OnSelectedCellChanged
                        // ignores it.
                        _dataGrid.SelectedCells.Add(cellInfo);
                        _rowIndex = rowIndex;
                        _columnIndex = columnIndex;
                        if (setFocus)
                        {
                            cell.Focus();
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, leaving no cell selected.
                Logger.LogWarning($"Unable to select image at ({rowIndex},{columnIndex}).Exception: {ex.Message}");
            }

        }

        /// <summary>
        /// Write-only: it forwards the text to WindowModel.Status, so WindowModel must be assigned
        /// before any status is written.
        /// </summary>
        public string Status { set => WindowModel.Status = value; }
    }
}
