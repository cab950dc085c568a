/*
 * Keeps an ordered, observable list of segments that together form a file name, next to a
 * catalogue of selectable segments that a subclass supplies through SetTokens, which must run
 * before blocks are listed or deserialized. GetResolvedString concatenates each segment's content
 * for one parameter and raises a ProducedName notification, which counter segments listen to in
 * order to advance. The list is written to a '|'-delimited string and rebuilt from one. List
 * changes hook each added segment so that its Example changes refresh ExampleString.
 */
namespace P1WindowsFoundation.FileNameBuilder
{
    using Caliburn.Micro;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    public abstract class BaseTokenPathBuildingService<T> : PropertyChangedBase , IFileNameBuildingService
    {
        public ObservableCollection<Segments.ISegment> BuildingList { get; } = new ObservableCollection<Segments.ISegment>();
        public string ProducedName { get; set; } = "";

        /// <summary>
        /// Catalogue set by SetTokens. Deserialization adds catalogue blocks and the counter as
        /// these same instances rather than as copies.
        /// </summary>
        private IReadOnlyList<Segments.ISegment> _allBlocksList;
        private readonly string _name;

        protected string dateFormat = "yyyy-MM-dd";
        protected string timeFormat = "HH-mm-ss.fff";

        public BaseTokenPathBuildingService(string name) {
            _name = name;
        }

        protected bool DummyToSuppressWarning()
        {
            return FileNameSynced != null;
        }

        /// <summary>
        /// Without this call the catalogue stays null, so DeserializeBlocks throws in its foreach
        /// and list changes raise no notifications.
        /// </summary>
        protected void SetTokens(IReadOnlyList<Segments.ISegment> segments)
        {
            _allBlocksList = segments;

            BuildingList.CollectionChanged += RaiseBuildingListChangedEvent;
        }

        public void AddBlock(Segments.ISegment block, int index = -1)
        {
            if (block == null)
            {
                throw new System.Exception("Attempt to add null Building Block");
            }

            // An out-of-range index appends, including the default -1. With three items, index 1
            // inserts before the second item, while index 3 or 7 appends.
            if (index < 0 || index >= BuildingList.Count)
            {
                BuildingList.Add(block);
                return;
            }

            BuildingList.Insert(index, block);
        }

        public void RemoveBlock(Segments.ISegment block)
        {
            if (block == null)
            {
                return;
            }

            BuildingList.Remove(block); 
        }

        public IReadOnlyList<Segments.ISegment> GetAllBlocks()
        {
            return _allBlocksList;
        }

        public string GetResolvedString(object param)
        {
            // Each segment casts param to its own T, and a failing segment contributes its
            // FallBackValue instead of aborting the whole name.
            ProducedName = BuildingList.Aggregate("", (current, segment) => current + segment.Content(param));            
            
            // This is raised on every call, even when the text is unchanged. Counters in use
            // increment on it, so the returned name carries the value from before the increment.
            NotifyOfPropertyChange(()=> ProducedName);

            return ProducedName;
        }

        /// <summary>
        /// Each entry is followed by '|', so the result ends with a delimiter. Free text "img_", a
        /// block named "[Date]" and a counter at 5 give "img_|[Date]|CNT_000005|".
        /// </summary>
        public string SerializeUsedBlocks()
        {
            var serialized = "";
            const string serializationDelimiter = "|";

            foreach (var item in BuildingList)
            {
                if (item is Segments.FreeTextSegment<T> asFreeText)
                {
                    // Free text is written raw; text that contains '|' or starts with '[' or CNT_
                    // will read back as something else.
                    serialized += asFreeText.MutableContent;
                }
                else if (item is Segments.CounterSegment<T> asCounter)
                {
                    serialized += "CNT_" + asCounter.MutableContent;
                }
                else
                {
                    // A catalogue block is read back only if its DisplayName starts with '['.
                    serialized += item.DisplayName;
                }              

                serialized += serializationDelimiter;
            }

            LogDebugMessage(_name + ": serialized list: " + serialized);

            return serialized;
        }

        public void DeserializeBlocks(string serialized)
        {
            // Null or empty input leaves the current list and in-use flags untouched.
            if (serialized == null || serialized == "")
            {
                return;
            }

            //Use blocks with no active mutable contents - we need to remove all occurring mutable segments so we won't
            //corrupt existing ones            
            foreach (var segment in _allBlocksList)
            {
                segment.IsInUse = false;
            }

            BuildingList.Clear();
            // Seeding the list with an empty free text means BuildingList.Last() always has an
            // element, and gives leading text a place to go.
            BuildingList.Add(new Segments.FreeTextSegment<T>());

            if (serialized == "|" || serialized == "||")
            {
                LogDebugMessage("Deserialized empty building list");
                return;
            }

            var deserialized = "";
            // The trailing delimiter yields a final empty item, which merges into the last free
            // text and changes nothing. For "img_|[Date]|CNT_000005|", "img_" fills the seed text,
            // "[Date]" adds the block plus a blank text, and the counter item adds the counter
            // plus a blank text.
            foreach (var item in serialized.Split("|"))
            {
                if (item.StartsWith("["))
                {
                    deserialized += DeserializeAnElementFromBlocksList(item);
                }
                else if (item.StartsWith("CNT_"))
                {
                    deserialized += DeserializeCounterSegment(item);
                }
                else
                {
                    deserialized += DeserializeFreeTextSegment(item);
                }                      
            }

            LogDebugMessage("Deserialized building list: " + deserialized);
        }

        public void RaiseBuildingListChangedEvent()
        {
            // Reset arguments carry no old or new items, so this call only raises the two
            // notifications.
            RaiseBuildingListChangedEvent(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RaiseBuildingListChangedEvent(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Removed segments are unhooked and added ones hooked, so their Example changes reach
            // SegmentOnPropertyChanged.
            args.OldItems?.OfType<Segments.ISegment>().Apply(segment => { segment.PropertyChanged -= SegmentOnPropertyChanged; });
            args.NewItems?.OfType<Segments.ISegment>().Apply(segment => { segment.PropertyChanged += SegmentOnPropertyChanged; });
            NotifyOfPropertyChange(() => BuildingList);
            NotifyOfPropertyChange(() => ExampleString);
        }
        #region Private methods

        private string DeserializeAnElementFromBlocksList(string item)
        {
            var deserialized = "";
            // The match is by exact DisplayName. An unknown name is logged and skipped, so the
            // rebuilt list simply lacks it.
            var blockFound = _allBlocksList.FirstOrDefault(s => s.DisplayName == item);

            if (blockFound != null)
            {                
                BuildingList.Add(blockFound);
                blockFound.IsInUse = true;
                //Add freetext for succeeding mutable segment
                BuildingList.Add(new Segments.FreeTextSegment<T>());

                deserialized = blockFound.DisplayName;
            }
            else
            {
                LogErrorMessage("Couldn't deserialize segment with name: " + item);
            }

            return deserialized;
        }

        private string DeserializeCounterSegment(string item)
        {
            var deserialized = "";
            
            // The first counter in the catalogue is taken whatever the stored text says, so every
            // CNT_ item maps to that one instance.
            var counterToAdd = _allBlocksList.FirstOrDefault(s => s is Segments.CounterSegment<T>);

            // The value is the text after the first underscore: "CNT_000005" gives "000005", which
            // the counter then parses.
            if (counterToAdd != null)
            {                
                ((Segments.CounterSegment<T>)counterToAdd).MutableContent = item.Split("_")[1];
                BuildingList.Add(counterToAdd);
                counterToAdd.IsInUse = true;
                //Add freetext for succeeding mutable segment
                BuildingList.Add(new Segments.FreeTextSegment<T>());

                deserialized = counterToAdd.DisplayName;
            }
            else
            {
                LogErrorMessage("Couldn't deserialize segment with name: CounterSegment");
            }

            return deserialized;
        }

        private string DeserializeFreeTextSegment(string item)
        {            
            // Consecutive free-text items merge into the preceding text segment instead of adding
            // another one.
            if (BuildingList.Last() is Segments.FreeTextSegment<T> lastFreeTextSegment)
            {
                lastFreeTextSegment.MutableContent += item;
            }
            else
            {
                BuildingList.Add(new Segments.FreeTextSegment<T> { MutableContent = item });
            }

            return item;
        }

        private void SegmentOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(Segments.ISegment.Example))
            {
                return;
            }

            NotifyOfPropertyChange(() => ExampleString);
        }

        private void LogDebugMessage(string message)
        {
        }

        private void LogErrorMessage(string message)
        {
        }
        #endregion

        /// <summary>
        /// Concatenates each segment's Example and appends the extension; a null extension adds
        /// nothing.
        /// </summary>
        public string ExampleString => BuildingList.Aggregate("", (current, segment) => current + segment.Example) + ExampleFileNameExtension;

        public string TokenExample => BuildingList.Aggregate("", (current, segment) => current + segment.DisplayName) + ExampleFileNameExtension;

        public string ExampleFileNameExtension { get; set; }

        public event Action FileNameSynced;
    }
}
