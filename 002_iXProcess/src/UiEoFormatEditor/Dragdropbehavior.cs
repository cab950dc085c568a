/*
 * Attached properties that let ItemsControls and slot elements exchange ColumnDefinition items by
 * drag and drop. Turning on IsDragSource hooks mouse movement: from an ItemsControl it drags the
 * column under the pointer, and from an element whose DataContext is a SlotViewModel it drags that
 * slot's column together with the slot. Turning on IsDropTarget enables dropping and keeps
 * IsValidDragOver true while a ColumnDefinition hovers over the element. A drop on an ItemsControl
 * bound to a ColumnMappingViewModel returns a slot's column to AvailableColumns, and a drop on a
 * slot assigns the column there, sending any displaced column back to AvailableColumns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace iXProcess.UiEoFormatEditor
{
    public static class DragDropBehavior
    {
        // 1. Drag Source Logic
        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsColumnDragSource", typeof(bool), typeof(DragDropBehavior), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static bool GetIsDragSource(DependencyObject obj) => (bool)obj.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(DependencyObject obj, bool value) => obj.SetValue(IsDragSourceProperty, value);

        /// <summary>
        /// Static, so all drag sources share one start point and one pressed flag.
        /// </summary>
        private static Point _dragStartPoint;
        private static bool _isDown;

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                if ((bool)e.NewValue)
                    element.PreviewMouseMove += DragSource_PreviewMouseMove;
                else
                    element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            }
        }

        /// <summary>
        /// The start point is taken on the first move with the left button down, relative to the
        /// element. A drag begins only after the pointer passes the system minimum in either axis;
        /// for example, with a minimum of 4, moving 2 across and 5 down starts one.
        /// </summary>
        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (sender is not UIElement element) return;

            // Track initial click
            if (e.LeftButton == MouseButtonState.Pressed && !_isDown)
            {
                _dragStartPoint = e.GetPosition(element);
                _isDown = true;
            }
            else if (e.LeftButton == MouseButtonState.Released)
            {
                _isDown = false;
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed) return;

            Point currentPos = e.GetPosition(element);

            if (Math.Abs(currentPos.X - _dragStartPoint.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(currentPos.Y - _dragStartPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            // Checked before the slot case, so an ItemsControl is always treated as a list of
            // columns.
            if (sender is ItemsControl itemsControl)
            {
                var clickedElement = itemsControl.InputHitTest(e.GetPosition(itemsControl)) as DependencyObject;
                // Walks up from the hit element to a ListBoxItem or to a ContentPresenter that
                // this control reports as an item container; reaching the control itself or the
                // root means no item is under the pointer.
                while (clickedElement != null && clickedElement != itemsControl && !(clickedElement is ListBoxItem) && !(clickedElement is ContentPresenter && itemsControl.ItemContainerGenerator.ItemFromContainer(clickedElement) != DependencyProperty.UnsetValue))
                    clickedElement = VisualTreeHelper.GetParent(clickedElement);

                if (clickedElement == null || clickedElement == itemsControl) return;

                // Items that are not ColumnDefinition start no drag.
                if (itemsControl.ItemContainerGenerator.ItemFromContainer(clickedElement) is ColumnDefinition colDef)
                {
                    DataObject data = new DataObject();
                    data.SetData(typeof(ColumnDefinition), colDef);
                    // DoDragDrop returns only when the drag operation ends.
                    DragDrop.DoDragDrop(itemsControl, data, DragDropEffects.Move);
                    e.Handled = true;
                }
            }
            else if (sender is FrameworkElement fe && fe.DataContext is SlotViewModel slot && slot.AssignedColumn != null)
            {
                // Carrying the source slot lets OnDrop tell a move out of a slot from a drag that
                // started in the list.
                DataObject data = new DataObject();
                data.SetData(typeof(ColumnDefinition), slot.AssignedColumn);
                data.SetData(typeof(SlotViewModel), slot);
                DragDrop.DoDragDrop(fe, data, DragDropEffects.Move);
                e.Handled = true;
            }
        }

        // 2. Drop Target Logic
        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsColumnDropTarget", typeof(bool), typeof(DragDropBehavior),
            new PropertyMetadata(false, OnIsDropTargetChanged));

        public static bool GetIsDropTarget(DependencyObject obj) => (bool)obj.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(DependencyObject obj, bool value) => obj.SetValue(IsDropTargetProperty, value);

        /// <summary>
        /// Enabling sets AllowDrop and hooks all four drag events; disabling undoes both.
        /// </summary>
        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UIElement element)
            {
                if ((bool)e.NewValue)
                {
                    element.AllowDrop = true;
                    element.DragEnter += OnDragEnter;
                    element.DragOver += OnDragOver;
                    element.DragLeave += OnDragLeave;
                    element.Drop += OnDrop;
                }
                else
                {
                    element.AllowDrop = false;
                    element.DragEnter -= OnDragEnter;
                    element.DragOver -= OnDragOver;
                    element.DragLeave -= OnDragLeave;
                    element.Drop -= OnDrop;
                }
            }
        }

        /// <summary>
        /// Drags without a ColumnDefinition are ignored.
        /// </summary>
        private static void OnDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(typeof(ColumnDefinition)))
            {
                return;
            }

            var draggedCol = e.Data.GetData(typeof(ColumnDefinition)) as ColumnDefinition;
            if (draggedCol == null) return;

            // Null when the drag started from the list rather than from a slot.
            var dragSourceSlot = e.Data.GetData(typeof(SlotViewModel)) as SlotViewModel;

            // A drop on the list changes data only for a slot drag: the slot is emptied if it
            // still holds the column, and the column is added if it is missing. A drag from the
            // list back to the list only clears the hover flag.
            if (sender is ItemsControl itemsControl)
            {
                // Unassignment
                var parentVM = itemsControl.DataContext as ColumnMappingViewModel;
                if (parentVM != null)
                {
                    if (dragSourceSlot != null)
                    {
                        if (dragSourceSlot.AssignedColumn == draggedCol)
                            dragSourceSlot.AssignedColumn = null;

                        if (!parentVM.AvailableColumns.Contains(draggedCol))
                            parentVM.AvailableColumns.Add(draggedCol);
                    }

                    DragDropBehavior.SetIsValidDragOver(sender as DependencyObject, false);
                    e.Handled = true;
                    return;
                }
            }

            if (sender is FrameworkElement fe && fe.DataContext is SlotViewModel targetSlot)
            {
                var parentVM = targetSlot.Parent;
                if (parentVM == null) return;

                // From the list to a slot: the column leaves AvailableColumns, any column already
                // in the slot goes back to it, and the slot takes the dragged column.
                if (dragSourceSlot == null)
                {
                    if (parentVM.AvailableColumns.Contains(draggedCol))
                        parentVM.AvailableColumns.Remove(draggedCol);

                    if (targetSlot.AssignedColumn != null)
                    {
                        if (!parentVM.AvailableColumns.Contains(targetSlot.AssignedColumn))
                            parentVM.AvailableColumns.Add(targetSlot.AssignedColumn);
                    }
                    targetSlot.AssignedColumn = draggedCol;
                }
                else if (dragSourceSlot != targetSlot)
                {
                    // From one slot to another: the displaced column goes to AvailableColumns
                    // rather than to the source slot. Example: slot 1 holds Roll and slot 3 holds
                    // Pitch; dropping Roll on slot 3 leaves Roll in 3, slot 1 empty and Pitch
                    // available. Dropping on the same slot changes nothing.
                    var temp = targetSlot.AssignedColumn;
                    targetSlot.AssignedColumn = draggedCol;

                    if (dragSourceSlot.AssignedColumn == draggedCol)
                        dragSourceSlot.AssignedColumn = null;

                    if (parentVM.AvailableColumns.Contains(draggedCol))
                        parentVM.AvailableColumns.Remove(draggedCol);

                    if (temp != null && !parentVM.AvailableColumns.Contains(temp))
                        parentVM.AvailableColumns.Add(temp);
                }
                // Clears the hover flag, since the drop ends the hover over this target.
                DragDropBehavior.SetIsValidDragOver(sender as DependencyObject, false);
                e.Handled = true;
            }
        }

        // 3. Hover Sensor Logic
        public static readonly DependencyProperty IsValidDragOverProperty =
            DependencyProperty.RegisterAttached("IsValidDragOver", typeof(bool), typeof(DragDropBehavior),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Written only by this class: true while a ColumnDefinition is over a drop target, false
        /// after DragLeave or a drop.
        /// </summary>
        public static bool GetIsValidDragOver(DependencyObject obj) => (bool)obj.GetValue(IsValidDragOverProperty);
        public static void SetIsValidDragOver(DependencyObject obj, bool value) => obj.SetValue(IsValidDragOverProperty, value);

        /// <summary>
        /// Sets the same property as SetIsValidDragOver.
        /// </summary>
        public static void SetIsValidDragOver1(DependencyObject obj, bool value) => obj.SetValue(IsValidDragOverProperty, value);

        /// <summary>
        /// DragEnter and DragOver both re-evaluate, so the flag and the effect stay current while
        /// the pointer moves.
        /// </summary>
        private static void OnDragEnter(object sender, DragEventArgs e) => UpdateDragOverState(sender as DependencyObject, e);

        private static void OnDragOver(object sender, DragEventArgs e) => UpdateDragOverState(sender as DependencyObject, e);

        private static void OnDragLeave(object sender, DragEventArgs e)
        {
            SetIsValidDragOver(sender as DependencyObject, false);
            e.Handled = true;
        }

        /// <summary>
        /// Valid only when the data holds a retrievable ColumnDefinition; returning Effects None
        /// refuses the drop.
        /// </summary>
        private static void UpdateDragOverState(DependencyObject target, DragEventArgs e)
        {
            bool isValid = e.Data.GetDataPresent(typeof(ColumnDefinition));

            if (!(e.Data.GetData(typeof(ColumnDefinition)) is ColumnDefinition))
                isValid = false;

            SetIsValidDragOver(target, isValid);
            e.Effects = isValid ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }
    }
}
