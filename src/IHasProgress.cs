using System;

/// <summary>Something with a 0..1 progress a ProgressBarUI can show (cutting, frying).</summary>
public interface IHasProgress
{
    event EventHandler<OnProgressChangeEventArgs> OnProgressChange;

    public class OnProgressChangeEventArgs : EventArgs
    {
        public float progressNormalized;
    }
}
