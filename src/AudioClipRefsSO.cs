using UnityEngine;

/// <summary>The game's audio clips: music, city music, and the sound effects (one picked at random per play).</summary>
[CreateAssetMenu()]
public class AudioClipRefsSO : ScriptableObject
{
    public AudioClip music;
    public AudioClip cityMusic;
    public AudioClip[] chop;
    public AudioClip[] deliveryFail;
    public AudioClip[] deliverySuccess;
    public AudioClip[] footstep;
    public AudioClip[] objectDrop;
    public AudioClip[] objectPickup;
    public AudioClip[] trash;
}
