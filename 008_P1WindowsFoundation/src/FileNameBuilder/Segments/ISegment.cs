namespace P1WindowsFoundation.FileNameBuilder.Segments
{
    using System.ComponentModel;

    /// <summary>One part of a built name: shown by DisplayName, previewed by Example, resolved by Content.</summary>
    public interface ISegment : INotifyPropertyChanged
    {
        string DisplayName { get; }
        string ToolTip { get; set; }
        string FallBackValue { get; set; }
        string Example { get; }
        bool IsInUse { get; set; }
        string Content(object param);
    }

    /// <summary>A segment whose text the user edits (free text, counter start value).</summary>
    public interface IMutableSegment : ISegment
    {
        string MutableContent { get; set; }
        bool IsValidContent(string newContent);
    }
}
