namespace P1WindowsFoundation.FileNameBuilder
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    /// <summary>
    /// A file or folder name built from an ordered list of segments (tokens, counters, free text).
    /// ProducedName changes each time a name is resolved, which is what counter segments follow.
    /// </summary>
    public interface IFileNameBuildingService : INotifyPropertyChanged
    {
        ObservableCollection<Segments.ISegment> BuildingList { get; }
        string ProducedName { get; set; }
        string ExampleString { get; }
        string TokenExample { get; }
        string ExampleFileNameExtension { get; set; }

        void AddBlock(Segments.ISegment block, int index = -1);
        void RemoveBlock(Segments.ISegment block);
        IReadOnlyList<Segments.ISegment> GetAllBlocks();
        string GetResolvedString(object param);
        string SerializeUsedBlocks();
        void DeserializeBlocks(string serialized);
        void RaiseBuildingListChangedEvent();
    }
}
