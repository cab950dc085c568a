/*
 * Keeps an ordered, observable list of segments whose texts are joined into a produced file name,
 * an example name and a token name, and turns that list into a "|"-separated string and back. A
 * subclass must call SetTokens with the full set of available segments before DeserializeBlocks or
 * GetAllBlocks are used, because deserializing looks segments up in that set and resets their
 * IsInUse flags. Changes to the list, or to a segment's Example, raise change notifications for
 * BuildingList and ExampleString. GetResolvedString stores and announces ProducedName, and counter
 * segments listen for that announcement to advance themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using DalveRix.Logging;
using P1WindowsFoundation.FileNameBuilder;
using P1WindowsFoundation.FileNameBuilder.Segments;

namespace iXProcess.ProcessingEngine.TokenPathBuildingService
{
    public abstract class BaseTokenPathBuildingService : Caliburn.Micro.PropertyChangedBase, IFileNameBuildingService
    {
        /// <summary>
        /// Full set of segments given to SetTokens; it stays null until then.
        /// </summary>
        private IReadOnlyList<ISegment> _allBlocksList;
        private readonly string _name;
        /// <summary>
        /// Segments in the order they make up the name; their Content, Example or DisplayName
        /// values are joined in this order.
        /// </summary>
        public ObservableCollection<ISegment> BuildingList { get; } = new ObservableCollection<ISegment>();

        public string ExampleFileNameExtension { get; set; } = ".tiff";

        protected string dateFormat = "yyyy-MM-dd";
        protected string timeFormat = "HH-mm-ss.fff";

        public event Action FileNameSynced;

        public string ProducedName { get; set; } = "";

        protected BaseTokenPathBuildingService(string name)
        {
            _name = name;
        }

        protected bool DummyToSuppressWarning()
        {
            return FileNameSynced != null;
        }

        /// <summary>
        /// Must run before the list is used; each call attaches one more CollectionChanged handler.
        /// </summary>
        protected void SetTokens(IReadOnlyList<ISegment> segments)
        {
            _allBlocksList = segments;
            BuildingList.CollectionChanged += RaiseBuildingListChangedEvent;
        }

        /// <summary>
        /// Converts the time as UTC and formats it with the given pattern; for example, a pattern
        /// like timeFormat gives text such as "14-03-07.250".
        /// </summary>
        protected string DateTimeFunc(BasicLogLineParser.Time param, string format)
        {
            return param.ToDateTime(DateTimeKind.Utc).ToString(format);
        }

        #region IFilenameBuildingListService Members

        /// <summary>
        /// Any index outside 0..Count-1, including the default -1, appends. With three items, index
        /// 5 or -1 adds the block at position 3, while index 1 inserts it before the current second
        /// item.
        /// </summary>
        public void AddBlock(ISegment block, int index = -1)
        {
            if (block == null)
            {
                throw new Exception("Attempt to add null Building Block");
            }

            if (index < 0 || index >= BuildingList.Count)
            {
                BuildingList.Add(block);
            }
            else
            {
                BuildingList.Insert(index, block);
            }
        }

        /// <summary>
        /// A null block, or a block that is not in the list, leaves the list unchanged.
        /// </summary>
        public void RemoveBlock(ISegment block)
        {
            if (block != null)
            {
                BuildingList.Remove(block);
            }
        }

        public IReadOnlyList<ISegment> GetAllBlocks()
        {
            return _allBlocksList;
        }

        /// <summary>
        /// Joins Content(param) of each segment from left to right, and an empty list gives "". The
        /// name is built before the notification, so counters that advance on ProducedName have
        /// already been used at their old value.
        /// </summary>
        public string GetResolvedString(object param)
        {
            ProducedName = BuildingList.Aggregate("",
                (current, segment) => current + segment.Content(param));

            NotifyOfPropertyChange("ProducedName");
            return ProducedName;
        }

        /// <summary>
        /// Writes each block and then "|". Free text writes its raw text, a counter writes "CNT_"
        /// and its digits, and any other block writes its DisplayName. For example, free text
        /// "img_", counter 00007 and a block named "[X]" give "img_|CNT_00007|[X]|". An empty list
        /// gives "", and a single empty free text gives "|".
        /// </summary>
        public string SerializeUsedBlocks()
        {
            string retVal = "";
            const string separator = "|";
            foreach (var block in BuildingList)
            {
                var freeTextSegment = block as FreeTextSegment;
                if (freeTextSegment != null)
                {
                    retVal += freeTextSegment.MutableContent;
                }
                else
                {
                    var counterSegment = block as CounterSegment;
                    if (counterSegment != null)
                    {
                        retVal += ("CNT_" + counterSegment.MutableContent);
                    }
                    else
                    {
                        retVal += block.DisplayName;
                    }
                }
                retVal += separator;
            }

            LogDebugMessage(_name + ": serialized list: " + retVal);
            return retVal;
        }

        /// <summary>
        /// Null or "" leaves the list as it is. Otherwise the list is rebuilt from an empty free
        /// text. Splitting "img_|CNT_00007|[X]|" gives "img_" (added to the first free text), the
        /// counter followed by a new empty free text, [X] followed by another, and a trailing ""
        /// that is added to that last free text.
        /// </summary>
        public void DeserializeBlocks(string serialized)
        {
            if (serialized == null || serialized == "")
            {
                return;
            }

            foreach (var allBlock in _allBlocksList)
            {
                allBlock.IsInUse = false;
            }

            BuildingList.Clear();
            // Add initial segment:
            BuildingList.Add(new FreeTextSegment());

            // This is the form written for a list holding only one empty free text.
            if (serialized == "|")
            {
                LogDebugMessage("Deserialized empty building list");
                return;
            }

            var aggregateString = "";
            var list = serialized.Split("|");
            var enumerator = list.GetEnumerator();
            while (enumerator.MoveNext())
            {
                // The array enumerator is non-generic, so each item is cast back to string.
                string item = (string)(enumerator.Current!);
                /* Serialized values can be:
                 * <DisplayName>|
                 * FreeTextSegment value | - value can contain some numbers
                 * CNT_00000|*/
                if (item.StartsWith("["))
                {
                    aggregateString += DeserializeAnElementFromBlocksList(item);
                }
                else if (item.StartsWith("CNT_"))
                {
                    aggregateString += DeserializeCounterSegment(item);
                }
                else
                {
                    aggregateString += DeserializeFreeTextSegment(item);
                }
            }

            LogDebugMessage("Deserialized building list: " + aggregateString);
        }

        /// <summary>
        /// A Reset carries no OldItems or NewItems, so only the property notifications fire.
        /// </summary>
        public void RaiseBuildingListChangedEvent()
        {
            RaiseBuildingListChangedEvent(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Keeps the per-segment Example subscriptions in step with list changes: removed segments
        /// are unhooked and added ones are hooked, through Caliburn.Micro's Apply.
        /// </summary>
        public void RaiseBuildingListChangedEvent(object sender, NotifyCollectionChangedEventArgs args)
        {
            args.OldItems?
                .OfType<ISegment>()
                .Apply(segment => segment.PropertyChanged -= SegmentOnPropertyChanged);

            args.NewItems?
                .OfType<ISegment>()
                .Apply(segment => segment.PropertyChanged += SegmentOnPropertyChanged);

            NotifyOfPropertyChange(nameof(BuildingList));
            NotifyOfPropertyChange(nameof(ExampleString));
        }

        /// <summary>
        /// Looks for an exact DisplayName match. An unknown name is logged and adds nothing. The
        /// same instance is reused, so a repeated name puts one object in the list twice.
        /// </summary>
        private string DeserializeAnElementFromBlocksList(string item)
        {
            string aggregateString = "";
            ISegment found = _allBlocksList.FirstOrDefault(s => s.DisplayName == item);
            if (found != null)
            {
                BuildingList.Add(found);
                found.IsInUse = true;
                // Add empty FreeTextSegment after content:
                BuildingList.Add(new FreeTextSegment());
                aggregateString = found.DisplayName;
            }
            else
            {
                LogErrorMessage("Couldn't deserialize segment with name: " + item);
            }

            return aggregateString;
        }

        /// <summary>
        /// Uses the first counter in the full set, whatever the item says. Split("_")[1] takes the
        /// text after the first underscore, so "CNT_00042" sets the content to "00042".
        /// </summary>
        private string DeserializeCounterSegment(string item)
        {
            string aggregateString = "";
            ISegment cs = _allBlocksList.FirstOrDefault(s => s is CounterSegment);
            if (cs != null)
            {
                // strip CNT_ prefix
                ((CounterSegment)cs).MutableContent = item.Split("_")[1];
                BuildingList.Add(cs);
                cs.IsInUse = true;
                // Add empty FreeTextSegment after content:
                BuildingList.Add(new FreeTextSegment());
                aggregateString = cs.DisplayName;
            }
            else
            {
                LogErrorMessage("Couldn't deserialize segment with name: CounterSegment");
            }

            return aggregateString;
        }

        /// <summary>
        /// The previous step always ends the list with a free text, so consecutive text pieces
        /// merge; "a" followed by "b" gives one segment "ab".
        /// </summary>
        private string DeserializeFreeTextSegment(string item)
        {
            FreeTextSegment fts = BuildingList.Last() as FreeTextSegment;
            if (fts != null)
            {
                fts.MutableContent += item;
            }
            else
            {
                BuildingList.Add(new FreeTextSegment { MutableContent = item });
            }

            return item;
        }

        #endregion

        /// <summary>
        /// Only Example changes affect the example name, so other property changes are ignored.
        /// </summary>
        private void SegmentOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName != nameof(ISegment.Example))
            {
                return;
            }

            NotifyOfPropertyChange(nameof(ExampleString));
        }

        private void LogDebugMessage(string message)
        {
        }

        private void LogErrorMessage(string message)
        {
            Logger.LogError(_name + ": " + message);
        }
        /// <summary>
        /// Adds the extension after the joined examples; examples "a" and "b" give "ab.tiff".
        /// </summary>
        public string ExampleString => BuildingList.Aggregate("",
            (current, segment) => current + segment.Example) + ExampleFileNameExtension;

        /// <summary>
        /// Same join, but over display names.
        /// </summary>
        public string TokenExample => BuildingList.Aggregate("",
            (current, segment) => current + segment.DisplayName) + ExampleFileNameExtension;
    }
}
