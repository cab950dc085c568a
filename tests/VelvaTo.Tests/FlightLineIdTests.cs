/*
 * Checks that FlightLineId sorts by line first and then by segment, so 4.0 sorts after 3.9, and
 * that a zero segment prints as the bare line number.
 */
using System.Linq;
using VelvaTo.FlightManagement.Helpers;

namespace VelvaTo.Tests;

public class FlightLineIdTests
{
    [Fact]
    public void IdsOrderByLineThenSegmentAndPrintSegmentOnlyWhenSet()
    {
        var ids = new[] { new FlightLineId(4, 0), new FlightLineId(3, 2), new FlightLineId(3, 1) };

        Assert.Equal(new[] { "3.1", "3.2", "4" }, ids.OrderBy(i => i).Select(i => i.ToString()));
        Assert.True(new FlightLineId(4, 0) > new FlightLineId(3, 9));
    }
}
