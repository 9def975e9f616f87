using System;

namespace KitchenRivals.Simulation
{
    /// <summary>Player settings saved with the profile. Volumes are linear, 0 to 1.</summary>
    [Serializable]
    public class GameSettingsState
    {
        public float masterVolume = 1f;
        public float musicVolume = 1f;
        public float soundEffectsVolume = 1f;
        public bool tutorialEnabled = true;

        /// <summary>Brings corrupt or hand-edited volumes back into 0..1; a value that is not a number returns to full volume.</summary>
        public void Normalize()
        {
            masterVolume = Volume(masterVolume);
            musicVolume = Volume(musicVolume);
            soundEffectsVolume = Volume(soundEffectsVolume);
        }

        private static float Volume(float value) => float.IsNaN(value) ? 1f : Math.Clamp(value, 0f, 1f);
    }

    public static class AudioVolume
    {
        /// <summary>The mixer's floor: silence.</summary>
        private const float SilentDecibels = -80f;

        /// <summary>A linear volume (0..1) as mixer decibels: 1 is 0 dB, 0.5 about -6 dB, 0 is -80 dB.</summary>
        public static float ToDecibels(float linear)
        {
            if (linear <= 0.0001f) return SilentDecibels;
            return 20f * (float)Math.Log10(linear);
        }
    }
}
