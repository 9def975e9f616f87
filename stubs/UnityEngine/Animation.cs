// Stand-in for Unity's Animator and ParticleSystem: nothing animates or emits; they keep the values they are given.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        /// <summary>
        /// Each SetTrigger call adds another entry, and nothing ever removes one. In Unity a
        /// trigger is a single flag that stays set until a transition consumes it or ResetTrigger
        /// clears it.
        /// </summary>
        [NonSerialized] internal readonly List<string> triggers = new List<string>();
        /// <summary>
        /// Any name is accepted here. Unity logs a warning when the controller has no parameter of
        /// that name.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;
        /// <summary>Kept in the order set (internal `triggers`).</summary>
        public void SetTrigger(string name) => triggers.Add(name);
    }

    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4 }
    public enum ParticleSystemSimulationSpace { World = 1 }
    public enum ParticleSystemRenderMode { Billboard }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // Module settings live on the system; the module structs write through to it (as in Unity).
        [Serializable]
        internal sealed class Settings
        {
            public bool loop = true, playOnAwake = true;
            public ParticleSystemSimulationSpace simulationSpace;
            public int maxParticles = 1000;
            public MinMaxGradient startColor = Color.white;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f, rateOverTime = 10f;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float angle = 25f, radius = 1f, radiusThickness = 1f;
        }
        internal Settings settings = new Settings();

        public struct MainModule
        {
            readonly Settings s;
            internal MainModule(Settings s) { this.s = s; }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxCurve gravityModifier { get => s.gravityModifier; set => s.gravityModifier = value; }
        }
        public struct EmissionModule
        {
            readonly Settings s;
            internal EmissionModule(Settings s) { this.s = s; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
        }
        public struct ShapeModule
        {
            readonly Settings s;
            internal ShapeModule(Settings s) { this.s = s; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float angle { get => s.angle; set => s.angle = value; }
            public float radius { get => s.radius; set => s.radius = value; }
            public float radiusThickness { get => s.radiusThickness; set => s.radiusThickness = value; }
        }
        public MainModule main => new MainModule(settings);
        public EmissionModule emission => new EmissionModule(settings);
        public ShapeModule shape => new ShapeModule(settings);

        /// <summary>
        /// Does nothing and ignores withChildren. Unity's Play starts emission, and also plays
        /// child systems when withChildren is true.
        /// </summary>
        public void Play(bool withChildren = true) { }
    }
}
