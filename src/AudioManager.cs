/*
 * Plays positioned sound effects and looping music in response to gameplay events. Start
 * subscribes to the recipe events of one DeliveryManager instance and to static events on counters
 * and the player, and OnDestroy removes those same handlers. Each handler takes a position from
 * the sender, or from the delivery counter in the event args, and passes a clip from the
 * clip-reference asset to PlaySoundEffect. PlaySoundEffect rotates through a fixed pool of
 * AudioSources.
 */
using System;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. OnDestroy clears it only if it still refers to this object.
    /// </summary>
    public static AudioManager Instance { get; private set; }

    [SerializeField] private AudioClipRefsSO audioClipRefsSO;
    [SerializeField] private AudioSource[] soundEffectSources;
    [SerializeField] private AudioSource musicSource;

    private DeliveryManager deliveryManager;
    /// <summary>
    /// Pool slot where the next search for a free source begins. After every play it lies in
    /// 0..Length-1.
    /// </summary>
    private int nextSource;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Cached so that OnDestroy unsubscribes from the same instance. If no DeliveryManager
        // exists, recipe sounds are not wired.
        deliveryManager = DeliveryManager.Instance;
        if (deliveryManager != null)
        {
            deliveryManager.OnRecipeSuccess += DeliveryManager_OnRecipeSuccess;
            deliveryManager.OnRecipeFailed += DeliveryManager_OnRecipeFailed;
        }

        if (musicSource != null && audioClipRefsSO.music != null)
        {
            musicSource.clip = audioClipRefsSO.music;
            musicSource.loop = true;
            musicSource.Play();
        }

        // These events are static, so the handlers stay attached after this object goes away
        // unless OnDestroy removes them.
        CuttingCounter.OnAnyCut += CuttingCounter_OnAnyCut;
        Player.OnPickedSomething += Player_OnPickedSomething;
        BaseCounter.OnAnyObjectPlacedHere += BaseCounter_OnAnyObjectPlacedHere;
        TrashCounter.OnAnyObjectTrashed += TrashCounter_OnAnyObjectTrashed;
    }

    private void OnDestroy()
    {
        if (deliveryManager != null)
        {
            deliveryManager.OnRecipeSuccess -= DeliveryManager_OnRecipeSuccess;
            deliveryManager.OnRecipeFailed -= DeliveryManager_OnRecipeFailed;
        }

        CuttingCounter.OnAnyCut -= CuttingCounter_OnAnyCut;
        Player.OnPickedSomething -= Player_OnPickedSomething;
        BaseCounter.OnAnyObjectPlacedHere -= BaseCounter_OnAnyObjectPlacedHere;
        TrashCounter.OnAnyObjectTrashed -= TrashCounter_OnAnyObjectTrashed;

        if (Instance == this)
            Instance = null;
    }

    private void TrashCounter_OnAnyObjectTrashed(object sender, EventArgs e)
    {
        TrashCounter trashCounter = sender as TrashCounter;
        PlaySoundEffect(audioClipRefsSO.trash, trashCounter.transform.position);
    }

    private void BaseCounter_OnAnyObjectPlacedHere(object sender, EventArgs e)
    {
        BaseCounter baseCounter = sender as BaseCounter;
        PlaySoundEffect(audioClipRefsSO.objectDrop, baseCounter.transform.position);
    }

    private void Player_OnPickedSomething(object sender, EventArgs e)
    {
        Player player = sender as Player;
        PlaySoundEffect(audioClipRefsSO.objectPickup, player.transform.position);
    }

    private void CuttingCounter_OnAnyCut(object sender, EventArgs e)
    {
        CuttingCounter cuttingCounter = sender as CuttingCounter;
        PlaySoundEffect(audioClipRefsSO.chop, cuttingCounter.transform.position);
    }

    private void DeliveryManager_OnRecipeFailed(object sender, DeliveryManager.OnRecipeDeliverEventArgs e)
    {
        DeliveryCounter deliveryCounter = e.deliveryCounterSender;
        PlaySoundEffect(audioClipRefsSO.deliveryFail, deliveryCounter.transform.position);
    }

    private void DeliveryManager_OnRecipeSuccess(object sender, DeliveryManager.OnRecipeDeliverEventArgs e)
    {
        DeliveryCounter deliveryCounter = e.deliveryCounterSender;
        PlaySoundEffect(audioClipRefsSO.deliverySuccess, deliveryCounter.transform.position);
    }

    /// <summary>
    /// Chooses sources in rotation and prefers an idle one. Starting at nextSource, the loop takes
    /// the first non-null source that is not playing. If none qualifies, nextSource stays the same,
    /// and that source is stopped and reused, which cuts off its sound. Example with 3 sources and
    /// nextSource 1: source 1 is playing and source 2 is idle, so source 2 plays and nextSource
    /// becomes 0.
    /// </summary>
    void PlaySoundEffect(AudioClip audioClip, Vector3 position, float volume = 1f)
    {
        if (audioClip == null || soundEffectSources == null || soundEffectSources.Length == 0)
            return;

        for (int i = 0; i < soundEffectSources.Length; i++)
        {
            int index = (nextSource + i) % soundEffectSources.Length;
            if (soundEffectSources[index] != null && !soundEffectSources[index].isPlaying)
            {
                nextSource = index;
                break;
            }
        }

        AudioSource source = soundEffectSources[nextSource];
        // Advanced before the null check, so a null slot is skipped on the next call.
        nextSource = (nextSource + 1) % soundEffectSources.Length;

        if (source == null)
            return;

        // Stopping first makes a reused, busy source restart with the new clip.
        source.Stop();
        source.transform.position = position;
        source.clip = audioClip;
        // Clamped to 0..1, the range AudioSource volume uses.
        source.volume = Mathf.Clamp01(volume);
        source.Play();
    }

    /// <summary>
    /// Picks one clip at random. The int overload of Random.Range excludes its upper bound, so
    /// every index from 0 to Length-1 can be chosen.
    /// </summary>
    void PlaySoundEffect(AudioClip[] audioClips, Vector3 position, float volume = 1)
    {
        if (audioClips == null || audioClips.Length == 0)
            return;

        AudioClip audioClip = audioClips[UnityEngine.Random.Range(0, audioClips.Length)];
        PlaySoundEffect(audioClip, position, volume);
    }

    /// <summary>
    /// Unlike the event handlers, takes the position directly instead of reading it from a sender.
    /// </summary>
    internal void PlayFootstepSound(Vector3 position)
    {
        PlaySoundEffect(audioClipRefsSO.footstep, position);
    }
}
