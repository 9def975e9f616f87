/*
 * Plays the stove's audio while it is frying or fried and stops it on any other fry state, driven
 * by the stove's state-change event.
 */
using UnityEngine;

public class StoveCounterSound : MonoBehaviour
{
    [SerializeField] private StoveCounter stoveCounter;

    private AudioSource audioSource;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    private void Start()
    {
        stoveCounter.OnCurrentFryingStateChange += StoveCounter_OnStateChanged;
    }

    /// <summary>
    /// Unsubscribes so the stove no longer calls into this destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        if (stoveCounter != null)
        {
            stoveCounter.OnCurrentFryingStateChange -= StoveCounter_OnStateChanged;
        }
    }

    private void StoveCounter_OnStateChanged(object sender, StoveCounter.OnCurrentFryingStateChangeArgs e)
    {
        // The change from Frying to Fried calls Play again, which restarts the clip.
        bool playSound = e.fryState == StoveCounter.FryState.Frying ||
                         e.fryState == StoveCounter.FryState.Fried;

        if (playSound)
        {
            audioSource.Play();
        }
        else
        {
            audioSource.Stop();
        }
    }

}
