namespace VelvaTo.FlightManagement.Helpers;

using System;

/// <summary>
/// Structure to identify flight lines 
/// </summary>
public struct FlightLineId : IComparable
{
    /// <summary>
    /// id property
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// segment id propert
    /// </summary>
    public int SegmentId { get; set; }

    /// <summary>
    /// ==
    /// </summary>
    public static bool operator ==(FlightLineId lhs, FlightLineId rhs)
    {
        // Two ids are equal only when both Id and SegmentId match. The ordering operators compare
        // Id first, then SegmentId.
        return lhs.Id == rhs.Id && lhs.SegmentId == rhs.SegmentId;
    }

    /// <summary>
    /// !=
    /// </summary>
    public static bool operator !=(FlightLineId lhs, FlightLineId rhs)
    {
        return !(lhs == rhs);
    }

    /// <summary>
    /// greater than
    /// </summary>
    public static bool operator >(FlightLineId lhs, FlightLineId rhs)
    {
        // Example: 3.2 is greater than 3.1, and 4.0 is greater than 3.9.
        return lhs.Id != rhs.Id ? lhs.Id > rhs.Id : lhs.SegmentId > rhs.SegmentId;
    }

    /// <summary>
    /// less than
    /// </summary>
    public static bool operator <(FlightLineId lhs, FlightLineId rhs)
    {
        return lhs.Id != rhs.Id ? lhs.Id < rhs.Id : lhs.SegmentId < rhs.SegmentId;
    }

    /// <summary>
    /// empty FlightLineId structure
    /// </summary>
    public static readonly FlightLineId Default = default;

    /// <summary>
    /// the unknown flight line id
    /// </summary>
    public static readonly FlightLineId Unknown = new FlightLineId(-1, 0);

    /// <summary>
    /// constructor
    /// </summary>
    public FlightLineId(int id, int segmentId = 0)
    {
        this.Id = id;
        this.SegmentId = segmentId;
    }

    /// <inheritdoc />
    public int CompareTo(object obj)
    {
        // Comparing against null or another type throws, instead of sorting null first.
        if (!(obj is FlightLineId compObj))
        {
            throw new ArgumentException("Object is not a FlightLineId", nameof(obj));
        }

        int idResult = this.Id.CompareTo(compObj.Id);
        if (idResult == 0)
        {
            idResult = this.SegmentId.CompareTo(compObj.SegmentId);
        }

        return idResult;
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
        if (!(obj is FlightLineId compObj))
        {
            return false;
        }

        return this == compObj;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
        // Value-type default hashing. Equal ids should hash alike, because equality uses only Id
        // and SegmentId.
        return base.GetHashCode();
    }

    /// <inheritdoc />
    public override string ToString()
    {
        // Segment 0 or a negative segment prints as just the id. Example: (5, 0) gives "5" and (5,
        // 2) gives "5.2".
        return this.SegmentId > 0 ? $"{this.Id}.{this.SegmentId}" : $"{this.Id}";
    }
}
