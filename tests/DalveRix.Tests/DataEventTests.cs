using DalveRix.DataEvents;
using DalveRix.DataObjects;

namespace DalveRix.Tests;

public class DataEventTests
{
    static string Unique(string name) => name + Guid.NewGuid().ToString("N");

    [Fact]
    public void ChangedValueReachesSubscriberWithItsId_EqualValueDoesNot()
    {
        var dataEvent = new DataEvent<int>(Unique("Altitude"), 100);
        var calls = new List<(int clientId, int value)>();
        dataEvent.Subscribe((key, clientId, e, done) =>
        {
            calls.Add((clientId, ((DataEvent<int>)e).Data));
            done(e);
        }, 7);

        dataEvent.Data = 250;
        dataEvent.Data = 250;
        dataEvent.Wait();

        Assert.Equal(new[] { (7, 250) }, calls);
        Assert.True(dataEvent.HasFinished());
    }

    [Fact]
    public void ValidatorRejectsValuesOutsideRange_AndSetToDefaultRestores()
    {
        var dataEvent = new DataEvent<double>(Unique("Overlap"), 60, 10, 90);

        dataEvent.Data = 95;
        Assert.Equal(60, dataEvent.Data);

        dataEvent.Data = 75;
        Assert.Equal(75, dataEvent.Data);

        dataEvent.SetToDefault();
        Assert.Equal(60, dataEvent.Data);
    }

    [Fact]
    public void ListValidatorAcceptsOnlyListedValues()
    {
        var dataEvent = new DataEvent<string>(Unique("Format"), "TIFF", new List<string> { "TIFF", "JPEG" });

        dataEvent.Data = "PNG";
        Assert.Equal("TIFF", dataEvent.Data);
        dataEvent.Data = "JPEG";
        Assert.Equal("JPEG", dataEvent.Data);
    }

    [Fact]
    public void SerializedValueRestoresIntoAnotherEvent_BadTextLeavesValue()
    {
        var source = new DataEvent<List<int>>(Unique("Lines"), new List<int> { 1, 2, 3 });
        var target = new DataEvent<List<int>>(Unique("Lines"), new List<int>());

        target.Deserialize(source.Serialize());
        Assert.Equal(new[] { 1, 2, 3 }, target.Data);

        target.Deserialize("not json");
        Assert.Equal(new[] { 1, 2, 3 }, target.Data);
    }

    [Fact]
    public void CounterSignalsEveryStepAndTriggerSignalsWithoutValue()
    {
        var counter = new CounterDataEvent(Unique("Count"), 5);
        var trigger = new TriggerEvent(Unique("Go"));
        int counterCalls = 0, triggerCalls = 0;
        counter.Subscribe((k, id, e, done) => { counterCalls++; done(e); }, 0);
        trigger.Subscribe((k, id, e, done) => { triggerCalls++; done(e); }, 0);

        counter.Increment(3);
        counter.Decrement();
        trigger.Signal();

        Assert.Equal(7, counter.Data);
        Assert.Equal(2, counterCalls);
        Assert.Equal(1, triggerCalls);
    }

    [Fact]
    public void UnsubscribedClientIsNotCalled()
    {
        var dataEvent = new DataEvent<bool>(Unique("Flag"), false);
        int calls = 0;
        int key = dataEvent.Subscribe((k, id, e, done) => { calls++; done(e); }, 1);

        dataEvent.Unsubscribe(key);
        dataEvent.Data = true;

        Assert.Equal(0, calls);
    }
}

public class DataObjectTests
{
    static string Unique(string name) => name + Guid.NewGuid().ToString("N");

    public DataObjectTests()
    {
        DataObjectBase.Lookup = (group, key) => key;
    }

    [Fact]
    public void NumericObjectTakesLimitsFromEventAndKeepsValueInside()
    {
        var numeric = new NumericDataObject<int>("Speed", new DataEvent<int>(Unique("Speed"), 50, 10, 100));

        Assert.Equal(10, numeric.MinValue);
        Assert.Equal(100, numeric.MaxValue);

        numeric.ValueAsString = "150";
        Assert.Equal(50, numeric.Value);
        numeric.ValueAsString = "abc";
        Assert.Equal(50, numeric.Value);
        numeric.ValueAsString = "80";
        Assert.Equal(80, numeric.Value);
    }

    [Fact]
    public void NumericLimitsSetLaterValidateTheEvent()
    {
        var numeric = new NumericDataObject<double>("Gsd", new DataEvent<double>(Unique("Gsd"), 5));

        numeric.MinValue = 1;
        numeric.MaxValue = 20;
        numeric.Value = 25;

        Assert.Equal(5, numeric.Value);
    }

    [Fact]
    public void NumericObjectRefusesUnsupportedType()
    {
        Assert.Throws<NotSupportedException>(() => new NumericDataObject<long>("Big", new DataEvent<long>(Unique("Big"), 1)));
    }

    enum Units { Metric, Imperial }

    [Fact]
    public void EnumListObjectMapsTextsToValues()
    {
        var dataEvent = new DataEvent<Units>(Unique("Units"), Units.Metric);
        var list = new EnumListDataObject<Units>("Units", dataEvent,
            new Dictionary<Units, string> { { Units.Metric, "Metric" }, { Units.Imperial, "Imperial" } });

        list.ValueAsString = "Imperial";

        Assert.Equal(Units.Imperial, dataEvent.Data);
        Assert.Equal(new[] { "Metric", "Imperial" }, list.ValueAsStringList);
    }
}
