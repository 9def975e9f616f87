// Stand-in for Unity's AudioSource, AudioClip and AudioListener: nothing is heard; plays are recorded in
// StandIn.PlayedSounds (the clip) so the host and tests can see them.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        AudioClip() { }
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        [NonSerialized] bool playing;
        [NonSerialized] bool paused;
        [NonSerialized] float time;
        public bool isPlaying => playing && !paused;

        public void Play()
        {
            playing = true; paused = false; time = 0;
            StandIn.PlayedSounds.Add(new StandIn.PlayedSound(clip));
        }
        public void Stop() { playing = false; paused = false; time = 0; }
        public void Pause() { if (playing) paused = true; }
        public void UnPause() => paused = false;

        void OnEnable() { if (playOnAwake && clip) Play(); }
        void OnDisable() => Stop();

        /// <summary>The clip runs in real time; a non-looping source stops at its end.</summary>
        internal override void StandInUpdate()
        {
            if (!isPlaying) return;
            time += Time.unscaledDeltaTime;
            float length = clip ? clip.length : 0f;
            if (time >= length) { if (loop && length > 0) time %= length; else Stop(); }
        }
    }

    public class AudioListener : Behaviour { }
}
