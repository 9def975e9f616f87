using System;

namespace KitchenRivals.Simulation
{
    /// <summary>The phases of one business day, in the order the day runs through them.</summary>
    public enum BusinessDayPhase { Preparation, Service, Closing, Results }

    public sealed class BusinessDayConfig
    {
        public float serviceDurationSeconds;
        public int startingCustomerCapacity;
    }

    /// <summary>
    /// One day: Preparation, then Service while the clock runs, Closing when it runs out, Results
    /// once they are published, then Complete. Each step is only allowed from the phase before it;
    /// Advance only moves the clock during Service.
    /// </summary>
    public sealed class BusinessDayStateMachine
    {
        readonly BusinessDayConfig config;
        bool begun, completed;

        public BusinessDayPhase Phase { get; private set; } = BusinessDayPhase.Preparation;
        public float RemainingServiceSeconds { get; private set; }

        public BusinessDayStateMachine(int day, BusinessDayConfig config) { this.config = config; }

        public void BeginPreparation()
        {
            Require(!begun, "Preparation has already begun.");
            begun = true;
            Phase = BusinessDayPhase.Preparation;
        }

        public void OpenRestaurant()
        {
            Require(begun && Phase == BusinessDayPhase.Preparation, "The restaurant opens only from Preparation.");
            Phase = BusinessDayPhase.Service;
            RemainingServiceSeconds = config.serviceDurationSeconds;
        }

        /// <summary>Runs the service clock down; at zero the day moves to Closing.</summary>
        public void Advance(float deltaSeconds)
        {
            if (completed || Phase != BusinessDayPhase.Service) return;
            RemainingServiceSeconds = Math.Max(0f, RemainingServiceSeconds - deltaSeconds);
            if (RemainingServiceSeconds <= 0f) Phase = BusinessDayPhase.Closing;
        }

        public void PublishResults()
        {
            Require(Phase == BusinessDayPhase.Closing, "Results are published only from Closing.");
            Phase = BusinessDayPhase.Results;
        }

        /// <summary>Ends the day; a completed day takes no further step.</summary>
        public void Complete()
        {
            Require(Phase == BusinessDayPhase.Results, "A day completes only from Results.");
            completed = true;
        }

        void Require(bool allowed, string message)
        {
            if (completed || !allowed) throw new InvalidOperationException(message);
        }
    }
}
