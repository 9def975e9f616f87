using UnityEngine;

// Plays the city scene's background music.
//
// Drop this on the AudioSource that carries the music, or on any scene object with the
// AudioClipRefsSO assigned. The configured clip loops on that AudioSource while the city scene
// is active.
public sealed class CityMusic : MonoBehaviour
{
    [SerializeField] AudioClipRefsSO clips;
    [SerializeField] AudioSource source;

    // True once Awake has started the music; only then may OnDisable pause it.
    bool shouldPlay;
    // Whether OnDisable itself paused the music, so OnEnable resumes only what it paused.
    bool paused;

    void Awake()
    {
        // Falls back to an AudioSource on the same object when none is assigned in the Inspector.
        if (source == null) source = GetComponent<AudioSource>();
        if (source == null)
        {
            Debug.LogError("CityMusic has no AudioSource to play through.", this);
            return;
        }

        // Stops the source from starting on its own, so only a clip assigned here ever plays.
        source.playOnAwake = false;
        var clip = clips != null ? clips.cityMusic : null;
        if (clip == null) return;                   // unassigned in the scene or prefab; nothing to play yet

        source.clip = clip;
        source.loop = true;
        source.Play();
        shouldPlay = true;
    }

    // Pauses the music while this component is disabled and resumes it when enabled again.
    void OnDisable()
    {
        // Skips pausing when nothing was started, and never pauses twice.
        if (source == null || !shouldPlay || paused) return;
        source.Pause();
        paused = true;
    }

    /// <summary>
    /// Only undoes a pause made by OnDisable; the first enable after Awake finds paused false and
    /// does nothing.
    /// </summary>
    void OnEnable()
    {
        if (source == null || !paused) return;
        source.UnPause();
        paused = false;
    }
}
