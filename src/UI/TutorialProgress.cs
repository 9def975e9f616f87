using System;
using System.Collections.Generic;
using KitchenRivals.Simulation;

namespace KitchenRivals.UI
{
    /// <summary>
    /// Walks a step sequence against a profile. The current step is the first one the profile has not
    /// completed; finishing it writes its id into the same profile object (the caller saves).
    /// </summary>
    public sealed class TutorialProgress
    {
        private readonly List<TutorialStepDefinition> steps;
        private readonly RestaurantProfile profile;

        public TutorialProgress(List<TutorialStepDefinition> steps, RestaurantProfile profile)
        {
            this.steps = steps;
            this.profile = profile;
        }

        /// <summary>Raised with the new current step, or null once every step is done.</summary>
        public event Action<TutorialStepDefinition> StepChanged;

        /// <summary>Settings absent from an older save leave the tutorial on.</summary>
        public bool IsEnabled => profile.settings == null || profile.settings.tutorialEnabled;

        public TutorialStepDefinition CurrentStep
        {
            get
            {
                foreach (TutorialStepDefinition step in steps)
                {
                    if (!profile.completedTutorialSteps.Contains(step.id)) return step;
                }
                return null;
            }
        }

        /// <summary>Completes the current step only when the event is the one it waits for.</summary>
        public bool Notify(string eventId)
        {
            TutorialStepDefinition step = CurrentStep;
            if (step == null || !string.Equals(step.requiredEvent, eventId, StringComparison.Ordinal)) return false;
            Complete(step);
            return true;
        }

        /// <summary>Marks the current step done without its event.</summary>
        public bool SkipCurrent()
        {
            TutorialStepDefinition step = CurrentStep;
            if (step == null) return false;
            Complete(step);
            return true;
        }

        private void Complete(TutorialStepDefinition step)
        {
            profile.completedTutorialSteps.Add(step.id);
            StepChanged?.Invoke(CurrentStep);
        }
    }
}
