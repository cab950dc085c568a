using DalveRix.DataEvents;
using iXProcess.EventHandlers.Settings;
using iXProcess.Utils;

namespace iXProcess.Tests;

public class Issue8Tests
{
    [Fact]
    public void DistanceSettingConverter_FollowsTheUnitSetting_AndClampsInfinity()
    {
        var unit = new DataEvent<DistanceUnit>("AltitudeUnit", DistanceUnit.Meter);
        var converter = DistanceUnitTextEventHandler.CreateUnitConverter(unit);

        Assert.Equal(120.0, converter.ToPresentation(120.0));
        Assert.Equal(double.MaxValue, converter.ToPresentation(double.PositiveInfinity));
        Assert.Equal(double.MinValue, converter.ToPresentation(double.NegativeInfinity));

        // made once, the converter reads the unit on every call
        unit.Data = DistanceUnit.Foot;
        Assert.Equal(393.7, converter.ToPresentation(120.0), 1);
        Assert.Equal(120.0, converter.ToUnderlying(converter.ToPresentation(120.0)), 9);
    }
}
