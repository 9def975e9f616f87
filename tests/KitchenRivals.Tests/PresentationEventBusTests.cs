/*
 * Checks PresentationEventBus: numbering, clamping and a bounded history on publish, a listener
 * that throws, and a refused capacity.
 */
using System;
using KitchenRivals.Presentation;
using Xunit;

public class PresentationEventBusTests
{
    [Fact]
    public void PublishNumbersClampsAndKeepsTheNewestHistory()
    {
        // The history holds two, so the first of three events drops out.
        var bus = new PresentationEventBus(2);
        PresentationEvent heard = null;
        bus.Published += e => heard = e;

        // Sequences start at 1; intensity 1.5 is clamped to 1, and -0.2 below to 0.
        var first = bus.Publish(PresentationCue.OrderSucceeded, "counter", "order.ok", 1.5f);
        bus.Publish(PresentationCue.ItemBurned, intensity: -0.2f);
        var third = bus.Publish(PresentationCue.RankImproved);

        Assert.Equal(1, first.sequence);
        Assert.Equal(1f, first.intensity);
        Assert.Same(third, heard);
        Assert.Equal(new long[] { 2, 3 }, Array.ConvertAll(bus.SnapshotHistory(), e => e.sequence));
        Assert.Equal(0f, bus.SnapshotHistory()[0].intensity);
    }

    [Fact]
    public void AThrowingListenerStillLeavesTheEventInHistory()
    {
        var bus = new PresentationEventBus();
        bus.Published += _ => throw new InvalidOperationException("listener");

        // The exception reaches the caller of Publish, yet the event has already been recorded.
        Assert.Throws<InvalidOperationException>(() => bus.Publish(PresentationCue.CustomerAngry));

        Assert.Equal(PresentationCue.CustomerAngry, Assert.Single(bus.SnapshotHistory()).cue);
    }

    [Fact]
    public void ZeroCapacityIsRefused()
    {
        Assert.Throws<ArgumentOutOfRangeException>(() => new PresentationEventBus(0));
    }
}
