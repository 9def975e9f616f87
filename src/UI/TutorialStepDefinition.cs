using System;

namespace KitchenRivals.UI
{
    /// <summary>One tutorial step: done when the event named requiredEvent is reported while it is the current step.</summary>
    [Serializable]
    public sealed class TutorialStepDefinition
    {
        public string id;
        public string titleLocalizationKey;
        public string bodyLocalizationKey;
        public string requiredEvent;
        public bool optional;

        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(requiredEvent))
                throw new InvalidOperationException("Tutorial step " + id + " requires an id and a required event.");
        }
    }
}
