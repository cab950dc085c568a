/*
 * Shows a bound collection as one editable string. Each item's display text, taken from
 * DisplayMemberPath or ToString, sits in an ItemWrapper that records its start offset in the
 * joined Text and a caret offset local to that item. GenerateWrappers rebuilds the wrappers and
 * Text whenever the source, its collection or the display path changes. User edits in
 * OnTextChanged are split into per-item ItemTextChange records and raised as the bubbling
 * ItemTextChanged event, after which the text is rebuilt from ItemsSource. Caret moves set
 * ActiveIndex, which raises ActiveItemChanged. The _stopEvents and _updateMode flags keep the
 * control from reacting to its own text and collection updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DalveRix;
using JetBrains.Annotations;

namespace iXProcess.Resources.CustomControls;

/// <summary>
/// Carries the newly active index to handlers, which may set SelectBlock or CaretCorrection;
/// ActiveIndexChanged reads both back after RaiseEvent returns to decide how to place the selection
/// or caret.
/// </summary>
public sealed class ActiveItemChangedRoutedEventArgs : RoutedEventArgs
{
    public ActiveItemChangedRoutedEventArgs()
    {
    }

    public ActiveItemChangedRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
    {
    }

    public ActiveItemChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
    {
    }

    public int ActiveIndex { get; set; }

    public bool SelectBlock { get; set; }

    bool _caretCorrection;
    /// <summary>
    /// When the caret enters an item moving backwards, true puts it one character before the item's
    /// end, but only if the item is non-empty.
    /// </summary>
    public bool CaretCorrection { get => _caretCorrection; [UsedImplicitly] set => _caretCorrection = value; }
}

/// <summary>
/// Describes one edit confined to one item. ActiveIndex is the item's position and LocalOffset is
/// relative to the item's start. AddChanges fills either AddedText or RemovedLength on each record,
/// not both.
/// </summary>
public sealed class ItemTextChange
{
    public int ActiveIndex { get; set; }
    public int LocalOffset { get; set; }
    public string AddedText { get; set; }
    public int RemovedLength { get; set; }
}

public sealed class ItemTextChangedRoutedEventArgs : RoutedEventArgs
{
    public ItemTextChangedRoutedEventArgs()
    {
    }

    public ItemTextChangedRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
    {
    }

    public ItemTextChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
    {
    }

    /// <summary>
    /// For each TextBox change, removal records come before insertion records, and the changes stay
    /// in the order the TextBox reported them.
    /// </summary>
    public ItemTextChange[] Changes { get; internal set; }
}

public delegate void ActiveItemChangedRoutedHandler(object sender, ActiveItemChangedRoutedEventArgs e);

public delegate void ItemTextChangedRoutedHandler(object sender, ItemTextChangedRoutedEventArgs e);

public class ItemsTextBox : TextBox
{
    public static readonly RoutedEvent ActiveItemChangedEvent;
    public static readonly RoutedEvent ItemTextChangedEvent;

    public static readonly DependencyProperty ItemsSourceProperty;
    public static readonly DependencyProperty DisplayMemberPathProperty;
    public static readonly DependencyProperty ActiveIndexProperty;
    public static readonly DependencyProperty GetItemCaretIndexFuncProperty;
    public static readonly DependencyProperty GenerateTextActionProperty;
    public static readonly DependencyProperty EditingItemIndexProperty;
    /// <summary>
    /// Suppresses OnTextChanged and the active-item logic in OnSelectionChanged while the control
    /// itself moves the caret or rewrites Text.
    /// </summary>
    bool _stopEvents;
    /// <summary>
    /// Makes ItemsChanged ignore collection notifications while ItemTextChanged handlers run,
    /// because OnTextChanged rebuilds everything right afterwards.
    /// </summary>
    bool _updateMode;
    readonly ToolTip _toolTip;
    /// <summary>
    /// Holds the wrappers in display order; CorrectIndices keeps their ranges end to end, so
    /// together they cover the joined Text.
    /// </summary>
    readonly List<ItemWrapper> _itemWrappers = new List<ItemWrapper>();

    static ItemsTextBox()
    {
        ActiveItemChangedEvent = EventManager.RegisterRoutedEvent("ActiveItemChanged", RoutingStrategy.Bubble,
            typeof(ActiveItemChangedRoutedHandler), typeof(ItemsTextBox));
        ItemTextChangedEvent = EventManager.RegisterRoutedEvent("ItemTextChanged", RoutingStrategy.Bubble,
            typeof(ItemTextChangedRoutedHandler), typeof(ItemsTextBox));
        // ItemsSource and DisplayMemberPath reuse the ItemsControl properties, and a change to
        // either one rebuilds the wrappers and the text.
        ItemsSourceProperty = ItemsControl.ItemsSourceProperty.AddOwner(typeof(ItemsTextBox),
            new PropertyMetadata(ItemsSourcePropertyChanged));
        DisplayMemberPathProperty = ItemsControl.DisplayMemberPathProperty.AddOwner(typeof(ItemsTextBox),
            new PropertyMetadata(DisplayMemberPathPropertyChanged));
        // -1 means no active item; EditingItemIndex also uses -1 to mean item edit mode is off.
        ActiveIndexProperty = DependencyProperty.Register(nameof(ActiveIndex), typeof(int), typeof(ItemsTextBox),
            new PropertyMetadata(-1, ActiveIndexPropertyChanged));
        GetItemCaretIndexFuncProperty = DependencyProperty.Register(nameof(GetItemCaretIndexFunc),
            typeof(Func<int, int>), typeof(ItemsTextBox), new PropertyMetadata(null));
        GenerateTextActionProperty = DependencyProperty.Register(nameof(GenerateTextAction), typeof(Action),
            typeof(ItemsTextBox), new PropertyMetadata(null));
        EditingItemIndexProperty = DependencyProperty.Register(nameof(EditingItemIndex), typeof(int),
            typeof(ItemsTextBox), new PropertyMetadata(-1));
        DefaultStyleKeyProperty.OverrideMetadata(typeof(ItemsTextBox),
            new FrameworkPropertyMetadata(typeof(ItemsTextBox)));
    }

    public ItemsTextBox()
    {
        Loaded += ItemsTextBox_Loaded;
        _toolTip = new ToolTip();
        ToolTip = _toolTip;
    }

    public event RoutedEventHandler ActiveItemChanged
    {
        add { AddHandler(ActiveItemChangedEvent, value); }
        remove { RemoveHandler(ActiveItemChangedEvent, value); }
    }

    void RaiseActiveItemChanged(ActiveItemChangedRoutedEventArgs eventArgs)
    {
        RaiseEvent(eventArgs);
    }

    public event RoutedEventHandler ItemTextChanged
    {
        add { AddHandler(ItemTextChangedEvent, value); }
        remove { RemoveHandler(ItemTextChangedEvent, value); }
    }

    void RaiseItemTextChanged(ItemTextChangedRoutedEventArgs eventArgs)
    {
        RaiseEvent(eventArgs);
    }

    static void ItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ItemsTextBox)d).ItemsSourceChanged(e.OldValue as INotifyCollectionChanged,
            e.NewValue as INotifyCollectionChanged);
    }

    public object ItemsSource
    {
        get { return GetValue(ItemsSourceProperty); }
        set { SetValue(ItemsSourceProperty, value); }
    }

    static void DisplayMemberPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ItemsTextBox)d).GenerateWrappers();
    }

    public string DisplayMemberPath
    {
        get { return (string)GetValue(DisplayMemberPathProperty); }
        set { SetValue(DisplayMemberPathProperty, value); }
    }

    static void ActiveIndexPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((ItemsTextBox)d).ActiveIndexChanged((int)e.OldValue, (int)e.NewValue);
    }

    public int ActiveIndex
    {
        get => (int)GetValue(ActiveIndexProperty);
        set => SetValue(ActiveIndexProperty, value);
    }

    public Func<int, int> GetItemCaretIndexFunc
    {
        get { return (Func<int, int>)GetValue(GetItemCaretIndexFuncProperty); }
        set { SetValue(GetItemCaretIndexFuncProperty, value); }
    }

    public Action GenerateTextAction
    {
        get { return (Action)GetValue(GenerateTextActionProperty); }
        set { SetValue(GenerateTextActionProperty, value); }
    }

    public int EditingItemIndex
    {
        get { return (int)GetValue(EditingItemIndexProperty); }
        set { SetValue(EditingItemIndexProperty, value); }
    }

    public bool ItemEditMode
    {
        get { return EditingItemIndex >= 0; }
    }

    /// <summary>
    /// Runs once and unsubscribes itself. It publishes two callbacks through dependency properties:
    /// one returns an item's local caret offset, or -1 for an index out of range; the other
    /// rebuilds the text synchronously on the control's dispatcher thread.
    /// </summary>
    void ItemsTextBox_Loaded(object sender, RoutedEventArgs e)
    {
        Loaded -= ItemsTextBox_Loaded;
        GetItemCaretIndexFunc = activeIndex =>
            activeIndex >= 0 && activeIndex < _itemWrappers.Count
                ? _itemWrappers[activeIndex].CaretIndex
                : -1;
        GenerateTextAction = () => Dispatcher.Invoke(() => GenerateWrappers());
    }

    void SetCaretIndex(int newCaretIndex)
    {
        CaretIndex = newCaretIndex;
    }

    /// <summary>
    /// Ignores indices out of range, raises ActiveItemChanged, then places the caret from the
    /// handler's answer. SelectBlock selects the whole item; otherwise a forward move puts the
    /// caret at the item's start and a backward move puts it at the item's end. OnSelectionChanged
    /// calls this with equal old and new values so handlers still fire; then only SelectBlock has
    /// an effect.
    /// </summary>
    void ActiveIndexChanged(int oldValue, int newValue)
    {
        if (newValue < 0 || newValue >= _itemWrappers.Count)
            return;
        var routedEventArgs = new ActiveItemChangedRoutedEventArgs(ActiveItemChangedEvent);
        routedEventArgs.ActiveIndex = ActiveIndex;
        RaiseActiveItemChanged(routedEventArgs);
        // This is set before the selection changes, so the SelectionChanged that follows only
        // records the caret and does not re-enter active-item handling.
        _stopEvents = true;
        try
        {
            var item = _itemWrappers[newValue];
            if (routedEventArgs.SelectBlock)
            {
                SelectionStart = item.StartIndex;
                SelectionLength = item.Length;
            }
            else if (oldValue != newValue)
            {
                SelectionLength = 0;
                if (oldValue < newValue)
                    SetCaretIndex(item.StartIndex);
                else
                {
                    // Example: an item at StartIndex 5 with Length 3 gives endIndex 8, or 7 when
                    // CaretCorrection is set.
                    var endIndex = item.StartIndex + item.Length;
                    if (routedEventArgs.CaretCorrection && item.Length > 0)
                        endIndex--;
                    SetCaretIndex(endIndex);
                }
            }
        }
        finally
        {
            _stopEvents = false;
        }
    }

    /// <summary>
    /// Moves the CollectionChanged subscription from the old collection to the new one. A source
    /// that does not raise notifications is still shown, but later changes to it are not tracked.
    /// </summary>
    void ItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
    {
        if (oldItems != null)
            oldItems.CollectionChanged -= ItemsChanged;
        if (newItems != null)
            newItems.CollectionChanged += ItemsChanged;
        GenerateWrappers();
    }

    /// <summary>
    /// Every change kind rebuilds all wrappers. Add and Remove also move the active item and the
    /// caret next to the changed position.
    /// </summary>
    void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (_updateMode)
            return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                GenerateWrappers();
                SetActiveAfterAdding(e.NewStartingIndex, e.NewItems.Count);
                break;
            case NotifyCollectionChangedAction.Remove:
                {
                    // The old wrappers and caret are captured first because GenerateWrappers
                    // clears the list, and the removal logic needs the layout from before the
                    // removal.
                    var array = _itemWrappers.ToArray();
                    var caretIndex = CaretIndex;
                    GenerateWrappers();
                    SetActiveAfterRemoving(array, caretIndex, e.OldStartingIndex, e.OldItems.Count);
                    break;
                }
            case NotifyCollectionChangedAction.Replace:
            case NotifyCollectionChangedAction.Move:
                GenerateWrappers();
                break;
            case NotifyCollectionChangedAction.Reset:
                GenerateWrappers();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Places the caret using the layout from before the removal. A caret inside the first removed
    /// item, or on its edge, moves to the end of the item before it, or to 0 if there is none; a
    /// caret after that item shifts left by its length. Example: "ab","cd","ef" at 0,2,4 with "cd"
    /// removed and the caret at 5 gives 5-2=3, inside "ef", which now starts at 2.
    /// </summary>
    void SetActiveAfterRemoving(ItemWrapper[] oldItems, int oldCaretIndex, int oldStartingIndex, int oldItemsCount)
    {
        var caretIndex = oldCaretIndex;
        var oldItem = oldItems[oldStartingIndex];
        if (caretIndex >= oldItem.StartIndex)
            if (caretIndex <= oldItem.StartIndex + oldItem.Length)
            {
                var previousIndex = oldStartingIndex - 1;
                if (previousIndex < 0)
                {
                    caretIndex = 0;
                }
                else
                {
                    oldItem = oldItems[previousIndex];
                    oldItem.CaretIndex = oldItem.Length;
                    caretIndex = oldItem.CaretIndex + oldItem.StartIndex;
                }
            }
            else
            {
                caretIndex -= oldItem.Length;
            }

        var item = FindItemAtCursor(caretIndex);
        ActiveIndex = _itemWrappers.IndexOf(item);
        SetCaretIndex(caretIndex);
    }

    /// <summary>
    /// Activates the item just after the inserted block, or the last item if the block went at the
    /// end, and puts the caret at that item's start. Example: inserting 2 items at index 1 into a
    /// list now 5 long activates index 3.
    /// </summary>
    void SetActiveAfterAdding(int newStartingIndex, int count)
    {
        var index = newStartingIndex + count;
        if (index >= _itemWrappers.Count)
            index = _itemWrappers.Count - 1;
        _itemWrappers[index].CaretIndex = 0;
        ActiveIndex = index;
        SetCaretIndex(GetCaretIndex(ActiveIndex));
    }

    ItemWrapper CreateItemWrapper(object item, int startIndex)
    {
        return new ItemWrapper(item, GetItemText(item), startIndex);
    }

    /// <summary>
    /// With no items argument it clears the wrappers and re-reads ItemsSource; if there is no
    /// enumerable source it returns with the wrappers empty and Text unchanged. With items it
    /// inserts them at itemIndex, clamped to 0..Count. The wrapper that lands on the old active
    /// index takes over the old caret offset. The old ActiveIndex is kept if it is still in range;
    /// otherwise the last inserted position becomes active.
    /// </summary>
    void GenerateWrappers(IEnumerable items = null, int itemIndex = -1)
    {
        var activeIndex = ActiveIndex;
        var activeCaretIndex = -1;
        if (activeIndex >= 0 && activeIndex < _itemWrappers.Count)
            activeCaretIndex = _itemWrappers[activeIndex].CaretIndex;
        if (items == null)
        {
            _itemWrappers.Clear();
            items = ItemsSource as IEnumerable;
        }

        if (items == null)
            return;
        var newActiveIndex = 0;
        if (itemIndex < 0)
            itemIndex = 0;
        else if (itemIndex > _itemWrappers.Count)
            itemIndex = _itemWrappers.Count;
        var insertIndex = itemIndex;
        foreach (var item in items)
        {
            var itemWrapper = CreateItemWrapper(item, 0);
            newActiveIndex = insertIndex;
            if (insertIndex == activeIndex)
                itemWrapper.CaretIndex = activeCaretIndex;
            _itemWrappers.Insert(insertIndex, itemWrapper);
            insertIndex++;
        }

        // Wrappers are created with StartIndex 0, so offsets are only correct after this pass.
        CorrectIndices();
        if (activeIndex >= 0 && activeIndex < _itemWrappers.Count)
            newActiveIndex = activeIndex;
        ActiveIndex = newActiveIndex;
        GenerateText();
    }

    /// <summary>
    /// Lays the wrappers end to end: lengths 3, 0 and 2 give start indices 0, 3 and 3.
    /// </summary>
    void CorrectIndices()
    {
        var startIndex = 0;
        foreach (var item in _itemWrappers)
        {
            item.StartIndex = startIndex;
            startIndex += item.Length;
        }
    }

    /// <summary>
    /// Rewrites Text with _stopEvents set, so OnTextChanged does not treat it as a user edit, then
    /// puts back the caret position read beforehand.
    /// </summary>
    void GenerateText()
    {
        var value = new StringBuilder();
        foreach (var item in _itemWrappers)
            value.Append(item.Text);
        _stopEvents = true;
        try
        {
            var caretIndex = CaretIndex;
            Text = value.ToString();
            SetCaretIndex(caretIndex);
        }
        finally
        {
            _stopEvents = false;
        }
    }

    /// <summary>
    /// Gives an item's absolute caret position as its start offset plus its stored local caret; the
    /// index is not range-checked.
    /// </summary>
    int GetCaretIndex(int itemIndex)
    {
        var itemWrapper = _itemWrappers[itemIndex];
        return itemWrapper.StartIndex + itemWrapper.CaretIndex;
    }

    /// <summary>
    /// Uses ToString when no DisplayMemberPath is set. Otherwise it evaluates the path through a
    /// temporary binding on a new ValueObject, reads the string and clears the binding. A null item
    /// gives null text, which ItemWrapper.Length counts as 0.
    /// </summary>
    string GetItemText(object item)
    {
        if (item == null)
            return null;
        if (string.IsNullOrWhiteSpace(DisplayMemberPath))
            return item.ToString();
        var binding = new Binding(DisplayMemberPath) { Source = item };
        var valueObject = new ValueObject();
        BindingOperations.SetBinding(valueObject, ValueObject.ValueProperty, binding);
        var value = valueObject.Value;
        BindingOperations.ClearBinding(valueObject, ValueObject.ValueProperty);
        return value;
    }

    /// <summary>
    /// In item edit mode, the editing item wins whenever the caret is inside it or on either edge.
    /// Otherwise items at even positions claim both edges and odd positions claim only their start,
    /// so a caret on a boundary resolves to the even neighbour. Example: "ab" at 0 and "cd" at 2,
    /// caret 2 gives "ab". If nothing matches, a caret at or below 0 maps to the first wrapper and
    /// anything else to the last; an empty list gives null.
    /// </summary>
    ItemWrapper FindItemAtCursor(int caretIndex)
    {
        if (ItemEditMode)
        {
            var itemWrapper = _itemWrappers[EditingItemIndex];
            if (caretIndex >= itemWrapper.StartIndex && caretIndex <= itemWrapper.StartIndex + itemWrapper.Length)
                return itemWrapper;
        }

        for (var i = 0; i < _itemWrappers.Count; i++)
        {
            var candidate = _itemWrappers[i];
            if (i % 2 == 0)
            {
                if (caretIndex >= candidate.StartIndex && caretIndex <= candidate.StartIndex + candidate.Length)
                    return candidate;
            }
            else if (caretIndex >= candidate.StartIndex && caretIndex < candidate.StartIndex + candidate.Length)
                return candidate;
        }

        if (caretIndex <= 0)
            return _itemWrappers.FirstOrDefault();
        return _itemWrappers.LastOrDefault();
    }

    /// <summary>
    /// Probes positions from startIndex to startIndex + length inclusive. At each step it adds the
    /// item under the caret and jumps by that item's length, shortened when the range starts inside
    /// the item, with a minimum step of 1. Example: "ab" at 0 and "cd" at 2 with start 1 and length
    /// 1 probe 1 ("ab"), step 2-1+1=2, then stop at 3 past the end 2.
    /// </summary>
    ItemWrapper[] FindItems(int startIndex, int length)
    {
        var list = new List<ItemWrapper>();
        var endIndex = startIndex + length;
        var i = startIndex;
        while (i <= endIndex)
        {
            ItemWrapper itemWrapper = FindItemAtCursor(i);
            if (itemWrapper == null)
                break;
            list.Add(itemWrapper);
            int step = itemWrapper.Length;
            if (startIndex > itemWrapper.StartIndex)
            {
                step -= startIndex - itemWrapper.StartIndex;
                step++;
            }
            i += System.Math.Max(step, 1);
        }

        return list.ToArray();
    }

    /// <summary>
    /// Records the caret's offset within the item under it every time, even while _stopEvents is
    /// set, so each wrapper remembers its caret. For user moves in item edit mode it clamps the
    /// caret and selection into the editing item. Otherwise a caret move with no selection makes
    /// the item under it active.
    /// </summary>
    void OnSelectionChanged()
    {
        var caretIndex = CaretIndex;
        var item = FindItemAtCursor(caretIndex);
        if (item == null)
            return;
        var activeIndex = _itemWrappers.IndexOf(item);
        item.CaretIndex = caretIndex - item.StartIndex;
        if (_stopEvents)
            return;
        if (ItemEditMode)
        {
            var itemWrapper = _itemWrappers[EditingItemIndex];
            // A caret that landed in an earlier item snaps to the editing item's start, and one in
            // a later item snaps to its end.
            if (activeIndex < EditingItemIndex)
                caretIndex = itemWrapper.StartIndex;
            else if (activeIndex > EditingItemIndex)
                caretIndex = itemWrapper.StartIndex + itemWrapper.Length;
            if (CaretIndex != caretIndex)
                CaretIndex = caretIndex;
            if (SelectionLength > 0)
            {
                if (SelectionStart < itemWrapper.StartIndex)
                    SelectionStart = itemWrapper.StartIndex;
                // A selection that runs past the editing item's end is dropped, and the caret is
                // placed at that end.
                if (SelectionStart + SelectionLength > itemWrapper.StartIndex + itemWrapper.Length)
                {
                    SelectionLength = 0;
                    SelectionStart = itemWrapper.StartIndex + itemWrapper.Length;
                }
            }

            return;
        }

        if (SelectionLength > 0)
            return;
        if (activeIndex == ActiveIndex)
            ActiveIndexChanged(activeIndex, activeIndex);
        else
            ActiveIndex = activeIndex;
    }

    /// <summary>
    /// Splits one contiguous edit across the given items, adding one ItemTextChange per item and
    /// using up offset and length as it goes; each item's stored caret moves by its share. For
    /// removals each share is capped by what lies past the local offset. Example: removing 4 at
    /// offset 1 over "abc"(0) and "de"(3) gives 2 then 2. For insertions the first item takes the
    /// whole text, read from the already-updated Text.
    /// </summary>
    void AddChanges(IEnumerable<ItemWrapper> items, List<ItemTextChange> changes, int offset, int length,
        bool remove)
    {
        foreach (var item in items)
        {
            var localOffset = offset - item.StartIndex;
            if (localOffset < 0)
                localOffset = 0;
            var changeLength = length;
            var itemTextChange = new ItemTextChange();
            itemTextChange.ActiveIndex = _itemWrappers.IndexOf(item);
            itemTextChange.LocalOffset = localOffset;
            if (remove)
            {
                if (localOffset > 0)
                {
                    var remaining = item.Length - localOffset;
                    if (changeLength > remaining)
                        changeLength = remaining;
                }
                else if (changeLength > item.Length)
                    changeLength = item.Length;

                itemTextChange.RemovedLength = changeLength;
                item.CaretIndex -= changeLength;
            }
            else
            {
                itemTextChange.AddedText = Text.Substring(offset, changeLength);
                item.CaretIndex += changeLength;
            }

            changes.Add(itemTextChange);
            offset += changeLength;
            length -= changeLength;
        }
    }

    /// <summary>
    /// Splits the removal first, then the insertion, both found with FindItems against wrappers
    /// that still describe the text before the edit.
    /// </summary>
    void AddChanges(List<ItemTextChange> changes, TextChange textChange)
    {
        if (textChange.RemovedLength > 0)
        {
            var removedItems = FindItems(textChange.Offset, textChange.RemovedLength);
            AddChanges(removedItems, changes, textChange.Offset, textChange.RemovedLength, true);
        }

        if (textChange.AddedLength > 0)
        {
            var addedItems = FindItems(textChange.Offset, textChange.AddedLength);
            AddChanges(addedItems, changes, textChange.Offset, textChange.AddedLength, false);
        }
    }

    bool UpdateTooltip()
    {
        return true;
    }

    /// <summary>
    /// Skips changes the control made itself. For user edits it raises ItemTextChanged with
    /// _updateMode set, so collection changes made by handlers do not trigger partial rebuilds.
    /// Afterwards it rebuilds the wrappers and Text from ItemsSource in a single pass.
    /// </summary>
    protected override void OnTextChanged(TextChangedEventArgs e)
    {
        if (_stopEvents)
            return;
        base.OnTextChanged(e);
        _updateMode = true;
        try
        {
            var changes = new List<ItemTextChange>();
            foreach (var change in e.Changes)
                AddChanges(changes, change);
            var routedEventArgs = new ItemTextChangedRoutedEventArgs(ItemTextChangedEvent);
            routedEventArgs.Changes = changes.ToArray();
            RaiseItemTextChanged(routedEventArgs);
        }
        finally
        {
            _updateMode = false;
        }

        GenerateWrappers();
        // When the last change inserted more than one character, such as a paste, the inserted
        // span is selected after the rebuild.
        var textChange = e.Changes.Last();
        if (textChange.AddedLength > 1)
        {
            SelectionStart = textChange.Offset;
            SelectionLength = textChange.AddedLength;
        }
    }

    protected override void OnSelectionChanged(RoutedEventArgs e)
    {
        base.OnSelectionChanged(e);
        OnSelectionChanged();
    }

    protected override void OnToolTipOpening(ToolTipEventArgs e)
    {
        base.OnToolTipOpening(e);
        // Marking the event handled when UpdateTooltip returns false keeps the tooltip from
        // opening.
        e.Handled = !UpdateTooltip();
    }

    /// <summary>
    /// Holds one item's data: Text is fixed at creation, StartIndex is the absolute offset set by
    /// CorrectIndices, and CaretIndex is a caret offset relative to StartIndex. CaretIndex is
    /// carried across rebuilds for the item at the active position.
    /// </summary>
    sealed class ItemWrapper
    {
        public ItemWrapper(object value, string text, int startIndex)
        {
            Value = value;
            Text = text;
            StartIndex = startIndex;
        }

        public object Value { get; private set; }
        public string Text { get; private set; }
        public int StartIndex { get; set; }
        public int CaretIndex { get; set; }

        public int Length
        {
            get
            {
                if (string.IsNullOrEmpty(Text))
                    return 0;
                return Text.Length;
            }
        }
    }

    /// <summary>
    /// Serves only as a binding target with one string property, so GetItemText can evaluate
    /// DisplayMemberPath against an item.
    /// </summary>
    sealed class ValueObject : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(string), typeof(ValueObject), new PropertyMetadata(null));

        public string Value { get => (string)GetValue(ValueProperty); [UsedImplicitly] set => SetValue(ValueProperty, value); }
    }
}
