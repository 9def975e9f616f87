using System;

namespace KitchenRivals.UI
{
    /// <summary>
    /// The pure state behind GameplayModalPause: at most one modal owns the pause at a time.
    /// </summary>
    public sealed class ModalInteractionState
    {
        private string owner;

        public bool IsOpen => owner != null;

        /// <summary>True when the modal now owns the lease: it was free, or this modal already held it.</summary>
        public bool TryOpen(string modalId)
        {
            if (owner != null && !string.Equals(owner, modalId, StringComparison.Ordinal)) return false;
            owner = modalId;
            return true;
        }

        /// <summary>True when the modal held the lease and has released it; any other id changes nothing.</summary>
        public bool Close(string modalId)
        {
            if (owner == null || !string.Equals(owner, modalId, StringComparison.Ordinal)) return false;
            owner = null;
            return true;
        }

        public void Reset() => owner = null;
    }
}
