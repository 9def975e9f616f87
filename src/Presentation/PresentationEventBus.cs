/*
 * Turns presentation cues into numbered events, keeps the most recent ones in a bounded history,
 * and notifies subscribers synchronously. Each Publish appends to the queue, drops the oldest
 * events beyond capacity, then raises Published. Sequence numbers start at 1 and rise by one per
 * publish.
 */
using System;
using System.Collections.Generic;

namespace KitchenRivals.Presentation
{
    public enum PresentationCue
    {
        InteractionAccepted,
        InteractionRejected,
        CuttingStarted,
        CookingStarted,
        ItemBurned,
        OrderSucceeded,
        OrderFailed,
        CustomerHappy,
        CustomerAngry,
        UpgradePurchased,
        RankImproved,
        VictoryReached
    }

    [Serializable]
    public sealed class PresentationEvent
    {
        public long sequence;
        public PresentationCue cue;
        public string sourceId;
        public string localizationKey;
        public float intensity = 1f;
    }

    public sealed class PresentationEventBus
    {
        private readonly Queue<PresentationEvent> history = new Queue<PresentationEvent>();
        private long nextSequence = 1L;

        public event Action<PresentationEvent> Published;

        public int HistoryCapacity { get; }

        public PresentationEventBus(int historyCapacity = 32)
        {
            // A capacity of zero would make the trim loop discard every event as it is published.
            if (historyCapacity <= 0) throw new ArgumentOutOfRangeException(nameof(historyCapacity));
            HistoryCapacity = historyCapacity;
        }

        public PresentationEvent Publish(PresentationCue cue, string sourceId = null, string localizationKey = null, float intensity = 1f)
        {
            // Intensity is clamped to 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
            var evt = new PresentationEvent { sequence = nextSequence++, cue = cue, sourceId = sourceId, localizationKey = localizationKey, intensity = Math.Max(0f, Math.Min(1f, intensity)) };
            history.Enqueue(evt);
            while (history.Count > HistoryCapacity) history.Dequeue();
            // Handlers run after the event is stored and trimmed, so a throwing handler still
            // leaves it in history.
            Published?.Invoke(evt);
            return evt;
        }

        /// <summary>
        /// Returns a copy ordered oldest to newest.
        /// </summary>
        public PresentationEvent[] SnapshotHistory() => history.ToArray();
    }
}
