// Stand-in-only hooks for the host and the tests (Unity has no such class; the game's scripts never call it).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class StandIn
    {
        /// <summary>Registers a scene: SceneManager.LoadScene(name) runs `build` in a scene-building window.</summary>
        public static void RegisterScene(string name, Action build)
        {
            int i = Engine.scenes.FindIndex(s => s.name == name);
            if (i >= 0) Engine.scenes[i] = (name, build); else Engine.scenes.Add((name, build));
        }

        /// <summary>Resources.Load returns this asset for `path`.</summary>
        public static void RegisterAsset(string path, Object asset) => Resources.assets[path] = asset;

        /// <summary>An asset GameObject outside every scene: no messages; Instantiate clones it into the scene.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.isAsset = true;
            return go;
        }

        /// <summary>One frame: Time advances, pending Starts, Update, coroutines, built-in updates, LateUpdate,
        /// end-of-frame destroys, a requested scene load, then OnApplicationQuit if Application.Quit was called.</summary>
        public static void Frame(float deltaTime = 1f / 60f) => Engine.Frame(deltaTime);

        /// <summary>For tests: destroys everything, forgets scenes/assets/played clips, Time back to 0 and timeScale 1,
        /// then runs the game's [RuntimeInitializeOnLoadMethod] methods as a new play session would.</summary>
        public static void Reset()
        {
            Engine.Reset();
            Resources.assets.Clear();
            QuitRequested = false;
            PlayedSounds.Clear();
        }

        /// <summary>Active scene objects, in creation order.</summary>
        public static IEnumerable<GameObject> AllGameObjects() => Engine.Live().ToArray();

        /// <summary>A sound started by AudioSource.Play (nothing is heard).</summary>
        public readonly struct PlayedSound
        {
            public readonly AudioClip clip;
            public PlayedSound(AudioClip clip) { this.clip = clip; }
        }
        /// <summary>Every AudioSource.Play in order (cleared by Reset).</summary>
        public static readonly List<PlayedSound> PlayedSounds = new List<PlayedSound>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }
    }
}
