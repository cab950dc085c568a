using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using EngineUtils;
using static EngineUtils.DateTimeExtensions;

namespace EngineUtils.Tests;

public class GpsTimeTests
{
    [Fact]
    public void WeeksAndSecondsRoundTripThroughUtc()
    {
        var utc = new DateTime(2024, 3, 5, 10, 20, 30, 250, DateTimeKind.Utc);

        utc.GpsWeeksAndSeconds(out var weeks, out var seconds);

        Assert.Equal(2304u, weeks);
        Assert.Equal(2 * 86400 + 10 * 3600 + 20 * 60 + 30.25 + 18, seconds, 6);
        Assert.Equal(utc, FromGpsWeeksAndSeconds(weeks, seconds));
    }

    [Fact]
    public void FormatsForPathsExifAndMissingTime()
    {
        var time = FromGpsWeeksAndSeconds(2303, 123.5);

        Assert.Equal("2303_000123.500", time.FormattedGpsTime(GpsTimeFormat.WeeksAndSecondsForPath));
        Assert.Equal("123.500", time.FormattedGpsTime(GpsTimeFormat.WeeksAndSecondsForExif));
        Assert.Equal("2303:123.5", time.FormattedGpsTime(GpsTimeFormat.WeeksAndSeconds));
        Assert.Equal("XXXX_XXXXXX.XXX", DateTime.MinValue.FormattedGpsTime(GpsTimeFormat.WeeksAndSecondsForPath));
        Assert.Throws<ArgumentOutOfRangeException>(() => time.FormattedGpsTime((GpsTimeFormat)99));
    }

    [Fact]
    public void SubMillisecondPartsAndUnixTime()
    {
        var time = UnixEpoch.AddMilliseconds(1500).AddMicroseconds(234).AddNanoseconds(500);

        Assert.Equal(234, time.Microseconds());
        Assert.Equal(500, time.Nanoseconds());
        Assert.Equal(1_500_234, time.ToUnixMicroseconds());
        Assert.Equal(time, FromNanosecondsSinceUnixEpoch(1_500_234_500));
    }
}

public class SyncAccessTests
{
    [Fact]
    public async Task ActionsRunOneAtATimeInPostingOrder()
    {
        var sync = SyncAccess.For(new List<int>());
        int running = 0, overlaps = 0;

        var tasks = Enumerable.Range(0, 50).Select(i => sync.PerformAsync(list =>
        {
            if (Interlocked.Increment(ref running) > 1) overlaps++;
            list.Add(i);
            Interlocked.Decrement(ref running);
        })).ToList();
        await Task.WhenAll(tasks);

        Assert.Equal(0, overlaps);
        Assert.Equal(Enumerable.Range(0, 50), await sync.PerformAsync(list => list.ToList()));
    }

    [Fact]
    public async Task FailingActionFaultsItsTaskOnly()
    {
        var sync = SyncAccess.For(new List<int>());

        await Assert.ThrowsAsync<InvalidOperationException>(() => sync.PerformAsync(_ => throw new InvalidOperationException()));
        Assert.Equal(1, await sync.PerformAsync(list => { list.Add(1); return list.Count; }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => sync.PerformInContext<int>(_ => throw new InvalidOperationException(), TaskScheduler.Default));
    }
}

public class CollectionEventTests
{
    [Fact]
    public async Task SubscriberGetsCurrentItemsThenChanges()
    {
        var collection = new NotifyCollection<string> { "a" };
        using var dataEvent = new DataEventForCollection<string>("Cameras", collection, TaskScheduler.Default);
        var seen = new List<(string[] added, string[] removed)>();

        await dataEvent.Subscribe(args => { lock (seen) seen.Add((args.Added.ToArray(), args.Removed.ToArray())); }, TaskScheduler.Default);
        collection.Add("b");
        collection.Remove("a");

        Assert.Equal(3, seen.Count);
        Assert.Equal(new[] { "a" }, seen[0].added);
        Assert.Equal(new[] { "b" }, seen[1].added);
        Assert.Equal(new[] { "a" }, seen[2].removed);
    }

    [Fact]
    public async Task UnsubscribingFirstThenSecondStopsBoth()
    {
        var collection = new NotifyCollection<string>();
        using var dataEvent = new DataEventForCollection<string>("Cameras", collection, TaskScheduler.Default);
        int first = 0, second = 0;
        var firstKey = await dataEvent.Subscribe(_ => first++, TaskScheduler.Default);
        var secondKey = await dataEvent.Subscribe(_ => second++, TaskScheduler.Default);

        dataEvent.Unsubscribe(firstKey);
        dataEvent.Unsubscribe(secondKey);
        collection.Add("a");

        Assert.Equal((1, 1), (first, second));
    }

    [Fact]
    public async Task DisposedEventRefusesSubscribers()
    {
        var dataEvent = new DataEventForCollection<int>("Empty", new NotifyCollection<int>(), TaskScheduler.Default);
        dataEvent.Dispose();

        Assert.Equal(-1, await dataEvent.Subscribe(_ => { }, TaskScheduler.Default));
    }

    class QueueContext : SynchronizationContext
    {
        public readonly BlockingCollection<Action> Queue = new();
        public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
    }

    [Fact]
    public void ChangeOnSubscribersContextThreadRunsHandlerThere()
    {
        var collection = new NotifyCollection<string>();
        using var dataEvent = new DataEventForCollection<string>("Cameras", collection, TaskScheduler.Default);
        var seen = 0;

        var work = Task.Factory.StartNew(() =>
        {
            var context = new QueueContext();
            SynchronizationContext.SetSynchronizationContext(context);
            var subscribed = dataEvent.Subscribe(_ => seen++);
            while (!subscribed.IsCompleted) context.Queue.Take()();
            collection.Add("a");
        }, TaskCreationOptions.LongRunning);

        Assert.True(work.Wait(5000));
        Assert.Equal(2, seen);
    }
}

public class WeakEventHandlerTests
{
    class Publisher : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public int HandlerCount => PropertyChanged?.GetInvocationList().Length ?? 0;
        public void Raise(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    class Subscriber
    {
        public List<string> Seen { get; } = new();
    }

    static int _collectedCalls;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static void SubscribeTemporary(Publisher publisher) =>
        WeakEventHandler.PropertyChanged(publisher, new Subscriber(), (p, s, e) => _collectedCalls++);

    [Fact]
    public void HandlerReachesLiveSubscriberAndDetachesAfterCollection()
    {
        var publisher = new Publisher();
        var subscriber = new Subscriber();
        WeakEventHandler.PropertyChanged(publisher, subscriber, (p, s, e) => s.Seen.Add(e.PropertyName));
        SubscribeTemporary(publisher);

        GC.Collect();
        GC.WaitForPendingFinalizers();
        publisher.Raise("Zoom");

        Assert.Equal(new[] { "Zoom" }, subscriber.Seen);
        Assert.Equal(0, _collectedCalls);
        Assert.Equal(1, publisher.HandlerCount);
        GC.KeepAlive(subscriber);
    }

    [Fact]
    public void CollectionChangesReachSubscriber()
    {
        var items = new ObservableCollection<int>();
        var subscriber = new Subscriber();
        WeakEventHandler.CollectionChanged(items, subscriber, (c, s, e) => s.Seen.Add(e.Action.ToString()));

        items.Add(1);

        Assert.Equal(new[] { "Add" }, subscriber.Seen);
    }
}

public class DisposableTests
{
    class Resource : Disposable
    {
        public int Managed, Unmanaged;
        protected override void DisposeManagedResources() => Managed++;
        protected override void DisposeUnmanagedResources() => Unmanaged++;
    }

    [Fact]
    public void DisposeReleasesBothKindsOnce()
    {
        var resource = new Resource();

        resource.Dispose();
        resource.Dispose();

        Assert.Equal((1, 1), (resource.Managed, resource.Unmanaged));
    }
}
