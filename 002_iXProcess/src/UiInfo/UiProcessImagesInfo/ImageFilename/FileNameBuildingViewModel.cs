/*
 * Edits the ordered segment list held by a file name building service, where token blocks sit
 * between free-text segments. ValidateItems restores a layout that starts and ends with free text
 * and alternates text and token. The view forwards key, text, focus and selection events here.
 * Text edits change free-text content in place, while toggling a block or deleting next to it adds
 * or removes a token together with one neighbouring free-text segment. A token is edited through a
 * temporary text segment that takes its place until editing ends, tracked by EditingIndex and
 * _editingSegment.
 */
using Caliburn.Micro;
using iXProcess.Resources.CustomControls;
using P1WindowsFoundation.FileNameBuilder;
using P1WindowsFoundation.FileNameBuilder.Segments;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.IO;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using iXProcess.ProcessingEngine.TokenPathBuildingService;

namespace iXProcess.UiInfo.UiProcessImagesInfo.ImageFilename
{
    class FileNameBuildingViewModel : Conductor<FileNameBuildingBlockViewModel>.Collection.AllActive
    {
        /// <summary>
        /// -1 means nothing is being edited; InItemEditMode also needs _editingSegment to be set.
        /// </summary>
        int _editingIndex = -1;
        #region private member
        /// <summary>
        /// Position of the focused segment in the building list, set by the view and by keyboard
        /// navigation.
        /// </summary>
        int _activeIndex;

        /// <summary>
        /// The original segment under edit while a temporary text segment takes its place in the
        /// list; null outside edit mode.
        /// </summary>
        IMutableSegment _editingSegment;

        /// <summary>
        /// Characters rejected on text input; the constructor fills it with the platform's invalid
        /// file name characters plus a space.
        /// </summary>
        char[] _invalidCharacters;
        #endregion

        #region public method

        /// <summary>
        /// ValidateItems runs before the blocks are wrapped, so the service's building list already
        /// has its free-text separators when the view first shows it.
        /// </summary>
        public FileNameBuildingViewModel(IFileNameBuildingService fileNameBuildingService, int itemsColumns)
        {
            List<char> invalidCharacterList = Path.GetInvalidFileNameChars().ToList();
            invalidCharacterList.Add(' ');
            SetInvalidCharacters(invalidCharacterList.ToArray());
            Service = fileNameBuildingService;
            BlockList = Service.GetAllBlocks();
            ItemsColumns = itemsColumns;
            ValidateItems();

            // GetAllBlocks is queried again here, and each available block becomes one toggle
            // item.
            IReadOnlyList<ISegment> models = Service.GetAllBlocks();
            if (models != null)
            {
                WrapItems(models);
            }
        }

        public void OnPreviewKeyDown(KeyEventArgs e)
        {
            int activeIndex = ActiveIndex;
            ObservableCollection<ISegment> buildingList = Service.BuildingList;
            if (activeIndex < 0 || activeIndex >= buildingList.Count)
            {
                return;
            }

            // Tab stays unhandled so focus can leave the control.
            if (e.Key == Key.Tab)
            {
                return;
            }

            // While a token is being edited its temporary text box gets the keys; only Escape and
            // Enter act here, and both end editing.
            if (InItemEditMode())
            {
                if (e.Key == Key.Escape || e.Key == Key.Enter)
                {
                    ExitEditing();
                }
                return;
            }

            ISegment segment = buildingList[activeIndex];

            if (segment is FreeTextSegment<IProcessImageParams>)
            {
                // Deletes the token before the caret, e.g. with ["ab", T, "cd"] and the caret at 0
                // in "cd", Backspace removes T and leaves "abcd"; Delete at the end of the text
                // does the same for the token after it.
                if (e.Key == Key.Back && GetItemCaretIndexFunc(activeIndex) == 0 && (activeIndex > 0))
                {
                    activeIndex--;
                    segment = buildingList[activeIndex];
                    RemoveBlock(segment);
                    e.Handled = true;
                }

                if (e.Key == Key.Delete && GetItemCaretIndexFunc(activeIndex) == segment.DisplayName.Length && (activeIndex + 1 < buildingList.Count))
                {
                    activeIndex++;
                    segment = buildingList[activeIndex];
                    RemoveBlock(segment);
                    e.Handled = true;
                }
                // Other keys in a free-text segment stay unhandled, so normal typing and caret
                // movement happen in its text box.
                return;
            }

            switch (e.Key)
            {
                case Key.Left:
                    // Clamped to the list ends, so Left at 0 stays at 0 and Right on the last
                    // segment stays there.
                    ActiveIndex = Math.Max(0, ActiveIndex - 1);
                    break;

                case Key.Right:
                    ActiveIndex = Math.Min(buildingList.Count - 1, ActiveIndex + 1);
                    break;

                case Key.Back:
                case Key.Delete:
                    RemoveBlock(segment);
                    break;
                case Key.Enter:
                    // Only mutable tokens can be edited; Enter on any other token is just
                    // swallowed.
                    if (segment is IMutableSegment textSegment)
                    {
                        EnterEditing(textSegment);
                    }

                    break;
            }

            // Every key reaching this point is marked handled, so token blocks never receive typed
            // text.
            e.Handled = true;
        }

        /// <summary>
        /// Changes to free-text segments update their content, and any removal touching a token
        /// block deletes that token. A change whose index is out of range, or outside the segment
        /// under edit, ends the handler at once, so queued removals and the notification for the
        /// batch are dropped.
        /// </summary>
        public void OnItemTextChanged(ItemTextChangedRoutedEventArgs e)
        {
            ObservableCollection<ISegment> buildingList = Service.BuildingList;

            bool textChanged = false;

            List<ISegment> itemsToRemove = new List<ISegment>();

            foreach (ItemTextChange change in e.Changes)
            {
                int activeIndex = change.ActiveIndex;

                if (activeIndex < 0 || activeIndex >= buildingList.Count || InItemEditMode() && activeIndex != EditingIndex)
                {
                    return;
                }

                ISegment segment = buildingList[activeIndex];

                if (segment is FreeTextSegment<IProcessImageParams> textSegment)
                {
                    textChanged |= ApplyTextChange(textSegment, change);
                }
                else if (change.RemovedLength > 0)
                {
                    itemsToRemove.Add(segment);
                    textChanged = true;
                }
            }

            // Removals wait until after the loop because RemoveBlock takes two entries out of the
            // list, which would shift the indices that later changes refer to.
            foreach (ISegment segment in itemsToRemove)
            {
                RemoveBlock(segment);
            }

            // Listeners are told once per batch, and only if something actually changed.
            if (textChanged)
            {
                Service.RaiseBuildingListChangedEvent();
                GenerateTextAction();
            }
        }

        public void OnLostFocus()
        {
            if (InItemEditMode())
            {
                ExitEditing();
            }
        }

        public void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // The whole input is dropped when any one of its characters is rejected.
            e.Handled = !TextAllowed(e.Text);
        }

        public void OnActiveItemChanged(ActiveItemChangedRoutedEventArgs e)
        {
            int activeIndex = e.ActiveIndex;
            ActiveIndex = activeIndex;
            ObservableCollection<ISegment> buildingList = Service.BuildingList;
            if (activeIndex >= buildingList.Count || activeIndex < 0)
            {
                return;
            }

            ISegment segment = buildingList[activeIndex];

            // Token blocks are selected as a whole when they become active, while free-text
            // segments keep a normal caret.
            e.SelectBlock = !(segment is FreeTextSegment<IProcessImageParams>);
        }

        public void SetInvalidCharacters(char[] invalidCharacters)
        {
            _invalidCharacters = invalidCharacters;
        }
        #endregion

        #region private method
        /// <summary>
        /// Indexes follow the order of the available blocks starting at 0, and each item reports
        /// toggles back to OnItemToggled.
        /// </summary>
        void WrapItems(IEnumerable<ISegment> models)
        {
            int index = 0;
            foreach (ISegment model in models)
            {
                FileNameBuildingBlockViewModel item = new FileNameBuildingBlockViewModel(model);
                item.Index = index++;
                item.Toggled += OnItemToggled;
                Items.Add(item);
            }
        }

        /// <summary>
        /// IsInUse decides the direction, and ValidateItems afterwards restores the free-text
        /// separators around the tokens.
        /// </summary>
        void OnItemToggled(ISegment block)
        {
            if (block.IsInUse)
            {
                RemoveBlock(block);
            }
            else
            {
                AddBlock(block);
            }

            ValidateItems();
        }
        bool TextAllowed(string text)
        {
            string texts = text;
            for (int i = 0; i < texts.Length; i++)
            {
                char c = texts[i];
                if (_invalidCharacters.Contains(c))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Both the index and the saved segment must be set, so during the pauses in EnterEditing
        /// and ExitEditing this reports false.
        /// </summary>
        bool InItemEditMode()
        {
            return _editingSegment != null && EditingIndex >= 0;
        }

        /// <summary>
        /// Removal is applied first and insertion then works on its result, so when both happen
        /// the inserted text takes the removed text's place, e.g. "abcd" with offset 1, remove 2,
        /// add "X" becomes "aXd".
        /// </summary>
        bool ApplyTextChange(IMutableSegment textSegment, ItemTextChange change)
        {
            string currentString = textSegment.MutableContent;
            if (change.LocalOffset < 0 || currentString == null)
            {
                return false;
            }

            bool textChanged = false;

            // A removal that runs past the end is skipped rather than clipped, but the insertion
            // is still tried, e.g. "ab" with offset 1, remove 3 and add "X" gives "aXb".
            if (change.RemovedLength > 0 && change.LocalOffset + change.RemovedLength <= currentString.Length)
            {
                currentString = currentString.Remove(change.LocalOffset, change.RemovedLength);
                textSegment.MutableContent = currentString;
                textChanged = true;
            }

            // The offset is checked against the string left after any removal.
            if (!string.IsNullOrEmpty(change.AddedText) && change.LocalOffset <= currentString.Length)
            {
                textSegment.MutableContent = currentString.Insert(change.LocalOffset, change.AddedText);
                textChanged = true;
            }

            return textChanged;
        }

        /// <summary>
        /// Splits the active free text at the caret: the left part stays and the right part goes
        /// into a new free-text segment. E.g. with ["abcd"], active 0 and caret 2, the segment
        /// keeps "ab", and the new "cd" segment and then the token are both added at index 1. With
        /// nothing active, both go to index 0 with empty text.
        /// </summary>
        void AddBlock(ISegment item)
        {
            ObservableCollection<ISegment> buildingList = Service.BuildingList;

            // ensure a FreeText segment before and after token segment and get text after the carret
            string stringAfterCaret = "";
            int activeIndex = ActiveIndex;
            if (activeIndex >= 0)
            {
                int itemCaretIndex = GetItemCaretIndexFunc(activeIndex);
                // When a token is active, the free text following it is split at 0, so its whole
                // content goes into the new segment; this needs a free-text segment after every
                // token.
                if (buildingList[activeIndex] is not FreeTextSegment<IProcessImageParams> textSegment)
                {
                    textSegment = buildingList[++activeIndex] as FreeTextSegment<IProcessImageParams>;
                    itemCaretIndex = 0;
                }
                string textSegmentContent = textSegment.MutableContent;
                textSegment.MutableContent = textSegmentContent.Substring(0, itemCaretIndex);
                stringAfterCaret = textSegmentContent.Substring(itemCaretIndex, textSegmentContent.Length - itemCaretIndex);
                activeIndex++;
            }

            Service.AddBlock(new FreeTextSegment<IProcessImageParams>() { MutableContent = stringAfterCaret }, Math.Max(activeIndex, 0));
            Service.AddBlock(item, Math.Max(activeIndex, 0));

            item.IsInUse = true;
        }

        /// <summary>
        /// Relies on the token having free-text neighbours on both sides. The following text is
        /// appended to the preceding one, then the token is removed, and the following segment,
        /// which has shifted into the same index, is removed too, e.g. ["ab", T, "cd"] becomes
        /// ["abcd"].
        /// </summary>
        void RemoveBlock(ISegment item)
        {
            ObservableCollection<ISegment> buildingList = Service.BuildingList;
            int index = buildingList.IndexOf(item);
            if (index < 0)
            {
                // A segment not in the list is only marked unused.
                item.IsInUse = false;
                return;
            }
            FreeTextSegment<IProcessImageParams> fileNameFreeText = buildingList[index - 1] as FreeTextSegment<IProcessImageParams>;
            FreeTextSegment<IProcessImageParams> fileNameFreeTextForward = buildingList[index + 1] as FreeTextSegment<IProcessImageParams>;
            fileNameFreeText.MutableContent += fileNameFreeTextForward.MutableContent;
            buildingList.RemoveAt(index);
            item.IsInUse = false;
            buildingList.RemoveAt(index);
        }

        /// <summary>
        /// Gives the list a leading free-text segment, merges neighbouring free-text segments, and
        /// inserts an empty one after any token lacking one, e.g. [A, "x", "y", B] becomes ["", A,
        /// "xy", B, ""].
        /// </summary>
        void ValidateItems()
        {
            ObservableCollection<ISegment> buildingList = Service.BuildingList;
            FreeTextSegment<IProcessImageParams> freeTextSegment = buildingList.FirstOrDefault() as FreeTextSegment<IProcessImageParams>;
            if (freeTextSegment == null)
            {
                freeTextSegment = new FreeTextSegment<IProcessImageParams>();
                buildingList.Insert(0, freeTextSegment);
            }

            int index = 1;
            ISegment nextSegment = buildingList.Count > index ? buildingList[index] : null;
            while (nextSegment != null)
            {
                if (nextSegment is FreeTextSegment<IProcessImageParams>)
                {
                    freeTextSegment.MutableContent += (nextSegment as FreeTextSegment<IProcessImageParams>).MutableContent;
                    // The merged segment is removed, so index stays put and the next entry slides
                    // into it.
                    buildingList.Remove(nextSegment);
                    nextSegment = buildingList.Count > index ? buildingList[index] : null;
                }
                else
                {
                    // ++index moves to the slot just after the token, where a free-text segment is
                    // expected.
                    freeTextSegment = buildingList.Count > ++index ? buildingList[index] as FreeTextSegment<IProcessImageParams> : null;
                    if (freeTextSegment == null)
                    {
                        freeTextSegment = new FreeTextSegment<IProcessImageParams>();
                        buildingList.Insert(index, freeTextSegment);
                    }
                    index++;
                    nextSegment = buildingList.Count > index ? buildingList[index] : null;
                }
            }
        }
        #endregion

        #region property
        public string NameBlocks { get; set; }

        public int CurrentIndex { get; set; }

        public int EditingIndex
        {
            get
            {
                return _editingIndex;
            }
            private set
            {
                Set(ref _editingIndex, value);
            }
        }

        /// <summary>
        /// Set raises a property change, so the view can follow changes made by key handling and
        /// editing.
        /// </summary>
        public int ActiveIndex
        {
            get
            {
                return _activeIndex;
            }
            set
            {
                Set(ref _activeIndex, value);
            }
        }

        /// <summary>
        /// Gets the number of columns with which to split the display of available output file name building blocks
        /// </summary>
        public int ItemsColumns { get; }

        /// <summary>
        /// Read from the service on each access, unlike BlockList, which is captured once in the
        /// constructor.
        /// </summary>
        public IReadOnlyCollection<ISegment> BuildingOptions => Service.GetAllBlocks();

        public IReadOnlyCollection<ISegment> BlockList { get; }

        /// <summary>
        /// Supplied from outside; it returns the caret position inside the segment at the given
        /// index. Key handling and AddBlock call it, so it must be assigned first.
        /// </summary>
        public Func<int, int> GetItemCaretIndexFunc { get; set; }

        /// <summary>
        /// Supplied from outside and invoked after each batch of text changes that altered
        /// something.
        /// </summary>
        public Action GenerateTextAction { get; set; }

        public IFileNameBuildingService Service { get; set; }
        #endregion

        #region async method
        /// <summary>
        /// Copies the edited text back into the original segment and puts it back in place of the
        /// temporary one. Clearing _editingSegment ends edit mode for InItemEditMode at once, while
        /// EditingIndex keeps the position until after the 50 ms pause, when it is reset and
        /// ActiveIndex returns to that position.
        /// </summary>
        async void ExitEditing()
        {
            ObservableCollection<ISegment> buildingList = Service.BuildingList;

            if (EditingIndex <= buildingList.Count)
            {
                FreeTextSegment<IProcessImageParams> textSegment = (FreeTextSegment<IProcessImageParams>)buildingList[EditingIndex];
                _editingSegment.MutableContent = textSegment.MutableContent;

                buildingList.RemoveAt(EditingIndex);
                buildingList.Insert(EditingIndex, _editingSegment);
            }

           _editingSegment = null;

            await Task.Delay(50);

           int newIndex = EditingIndex;

            // Exit editing
            EditingIndex = -1;

            // Reset active index so that the new segment gets focus
            ActiveIndex = newIndex;
        }

        /// <summary>
        /// Replaces the token with a FreeTextCounterSegment carrying its content, so the user edits
        /// it as text; ExitEditing later restores the original from _editingSegment. Edit mode only
        /// starts after the 50 ms pause, once ActiveIndex points at the new segment.
        /// </summary>
        async void EnterEditing(IMutableSegment item)
        {
            ObservableCollection<ISegment> buildingList = Service.BuildingList;
            int editingIndex = buildingList.IndexOf(item);
            
            buildingList.RemoveAt(editingIndex);

            buildingList.Insert(editingIndex, new FreeTextCounterSegment<IProcessImageParams>() { MutableContent = item.MutableContent });
            await Task.Delay(50);

            // Reset active index so that the new text box gets focus
            ActiveIndex = editingIndex;

                // Enter editing mode
            EditingIndex = editingIndex;
            _editingSegment = item;
        }
        #endregion


    }
}
