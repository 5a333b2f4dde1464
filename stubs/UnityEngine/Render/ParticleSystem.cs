// Stand-in for the Unity engine: ParticleSystem with its modules (structs that write through to the
// system, as in Unity), MinMaxCurve, MinMaxGradient, EmitParams and the particle enums. Settings are kept;
// play state and particle counts follow from game time (no particle moves). Headless; no drawing.
using System;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    /// <summary>Unity's shape types.</summary>
    public enum ParticleSystemShapeType
    {
        Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 7, Circle = 10, SingleSidedEdge = 12,
        MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19,
        SpriteRenderer = 20,
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // ---- settings (plain fields, so a copied component keeps them) ----
        float duration = 5f, simulationSpeed = 1f;
        bool loop = true, playOnAwake = true, startRotation3D, useUnscaledTime;
        int maxParticles = 1000;
        ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
        /// <summary>
        /// In this stub startDelay and simulationSpeed are only stored: Play, isEmitting, time and
        /// particleCount ignore them, whereas in Unity a start delay holds back emission and
        /// simulationSpeed scales the system's time.
        /// </summary>
        MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startDelay = 0f, gravityModifier = 0f;
        MinMaxCurve startRotationX = 0f, startRotationY = 0f, startRotationZ = 0f;
        MinMaxGradient startColor = Color.white;
        bool emissionEnabled = true; MinMaxCurve rateOverTime = 10f;
        bool shapeEnabled = true; ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        float shapeAngle = 25f, shapeRadius = 1f; Vector3 shapePosition, shapeRotation, shapeScale = RenderHooks.V(1f, 1f, 1f);
        Mesh shapeMesh;
        bool colEnabled; MinMaxGradient colColor = Color.white;
        bool sizeEnabled; MinMaxCurve sizeCurve = 1f;
        bool rotEnabled; MinMaxCurve rotX = 0f, rotY = 0f, rotZ = 0.7853982f;

        // ---- state ----
        bool playing;
        float playStart, stopAt = float.PositiveInfinity, clearedAt = float.NegativeInfinity;
        float[] emittedDeaths = new float[0]; // death times of Emit()ed particles; replaced, never edited in place

        float Now => useUnscaledTime ? Time.unscaledTime : Time.time;

        /// <summary>Plays on awake (added to an active object, first activation, or an Instantiate copy waking).</summary>
        internal override void OnEngineAwake()
        {
            playing = false;
            stopAt = float.PositiveInfinity;
            clearedAt = float.NegativeInfinity;
            emittedDeaths = new float[0];
            if (playOnAwake) StartSelf();
        }

        static float Longest(MinMaxCurve c)
        {
            switch (c.mode)
            {
                case ParticleSystemCurveMode.TwoConstants: return Math.Max(c.constantMin, c.constantMax);
                case ParticleSystemCurveMode.Curve:
                // Curve modes use the multiplier alone as their largest value, so a curve whose
                // keys stay below 1 still counts at the full multiplier; Unity evaluates the curve
                // scaled by the multiplier.
                case ParticleSystemCurveMode.TwoCurves: return c.curveMultiplier;
                default: return c.constant;
            }
        }

        float LongestLifetime => Math.Max(0f, Longest(startLifetime));

        void StartSelf()
        {
            if (IsPlayingSelf()) return;
            playing = true;
            playStart = Now;
            stopAt = float.PositiveInfinity;
        }

        void StopSelf(ParticleSystemStopBehavior behavior)
        {
            if (playing) stopAt = Math.Min(stopAt, Now);
            playing = false;
            if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear) ClearSelf();
        }

        void ClearSelf()
        {
            clearedAt = Now;
            emittedDeaths = new float[0];
        }

        bool IsPlayingSelf()
        {
            if (!playing) return false;
            if (!loop && Now >= playStart + duration + LongestLifetime)
            {
                playing = false;
                stopAt = Math.Min(stopAt, playStart + duration);
            }
            return playing;
        }

        ParticleSystem[] Targets(bool withChildren) =>
            withChildren && gameObject != null ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        // ---- API ----
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);

        /// <summary>True from Play until Stop, or (when not looping) until main.duration plus the longest
        /// start lifetime has passed.</summary>
        public bool isPlaying => IsPlayingSelf();
        public bool isEmitting => IsPlayingSelf() && (loop || Now < playStart + duration);
        public bool isStopped => !IsPlayingSelf() && particleCount == 0;

        /// <summary>Seconds since Play (within the current loop when looping).</summary>
        public float time
        {
            get
            {
                if (!IsPlayingSelf()) return 0f;
                float t = Now - playStart;
                return loop && duration > 0f ? t % duration : Math.Min(t, duration);
            }
        }

        /// <summary>Particles alive now: those from Emit plus those the emission rate made within the
        /// last start lifetime, up to maxParticles.</summary>
        public int particleCount
        {
            get
            {
                float now = Now;
                int n = 0;
                foreach (float d in emittedDeaths) if (d > now) n++;
                float rate = Longest(rateOverTime);
                if (emissionEnabled && rate > 0f && !float.IsNegativeInfinity(playStart) && (playing || !float.IsPositiveInfinity(stopAt)))
                {
                    IsPlayingSelf();
                    float from = Math.Max(Math.Max(playStart, clearedAt), now - LongestLifetime);
                    float end = Math.Min(now, stopAt);
                    if (!loop) end = Math.Min(end, playStart + duration);
                    if (end > from) n += (int)Math.Floor(rate * (end - from));
                }
                return Math.Min(n, maxParticles);
            }
        }

        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren)
        {
            foreach (var ps in Targets(withChildren))
                if (ps.isPlaying || ps.particleCount > 0) return true;
            return false;
        }

        public void Play() => Play(true);
        public void Play(bool withChildren) { foreach (var ps in Targets(withChildren)) { ps.StartSelf(); } }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Targets(withChildren)) { ps.StopSelf(stopBehavior); }
        }

        public void Clear() => Clear(true);
        public void Clear(bool withChildren) { foreach (var ps in Targets(withChildren)) { ps.ClearSelf(); } }

        public void Emit(int count) => Emit(new EmitParams(), count);

        /// <summary>Adds count particles living emitParams.startLifetime (if set) or the longest start lifetime.</summary>
        public void Emit(EmitParams emitParams, int count)
        {
            if (count <= 0) return;
            float now = Now;
            // Every emitted particle gets the same lifetime, the largest startLifetime value;
            // Unity draws each particle's lifetime from the startLifetime range or curve.
            float life = emitParams.lifetimeSet ? emitParams.startLifetime : LongestLifetime;
            var alive = new System.Collections.Generic.List<float>();
            foreach (float d in emittedDeaths) if (d > now) alive.Add(d);
            for (int i = 0; i < count; i++) alive.Add(now + life);
            emittedDeaths = alive.ToArray();
        }

        // ---- value types ----
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            /// <summary>Same storage as constantMax, as in Unity.</summary>
            public float constant { get => constantMax; set => constantMax = value; }
            public AnimationCurve curveMin { get; set; }
            public AnimationCurve curveMax { get; set; }
            public AnimationCurve curve { get => curveMax; set => curveMax = value; }
            public float curveMultiplier { get; set; }

            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; }
            public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) : this() { mode = ParticleSystemCurveMode.Curve; curveMultiplier = multiplier; curveMax = curve; }
            public MinMaxCurve(float multiplier, AnimationCurve min, AnimationCurve max) : this()
            { mode = ParticleSystemCurveMode.TwoCurves; curveMultiplier = multiplier; curveMin = min; curveMax = max; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Color color { get => colorMax; set => colorMax = value; }
            public Gradient gradientMin { get; set; }
            public Gradient gradientMax { get; set; }
            public Gradient gradient { get => gradientMax; set => gradientMax = value; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; colorMax = color; }
            public MinMaxGradient(Color min, Color max) : this() { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; gradientMax = gradient; }
            public MinMaxGradient(Gradient min, Gradient max) : this() { mode = ParticleSystemGradientMode.TwoGradients; gradientMin = min; gradientMax = max; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        /// <summary>Per-particle overrides for Emit; only the values set override the system's.</summary>
        public struct EmitParams
        {
            Vector3 pos, vel; float size, life; Color32 col;
            internal bool positionSet, velocitySet, sizeSet, lifetimeSet, colorSet;

            public Vector3 position { get => pos; set { pos = value; positionSet = true; } }
            public Vector3 velocity { get => vel; set { vel = value; velocitySet = true; } }
            public float startSize { get => size; set { size = value; sizeSet = true; } }
            public float startLifetime { get => life; set { life = value; lifetimeSet = true; } }
            public Color32 startColor { get => col; set { col = value; colorSet = true; } }
            public bool applyShapeToPosition { get; set; }
        }

        // ---- modules: views onto the system ----
        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) { this.s = s; }
            /// <summary>
            /// The stub accepts a new duration while the system is playing; Unity refuses it then
            /// and logs an error asking for the system to be stopped and cleared first.
            /// </summary>
            public float duration { get => s.duration; set => s.duration = Math.Max(0.05f, value); }
            public bool loop { get => s.loop; set => s.loop = value; }
            public bool playOnAwake { get => s.playOnAwake; set => s.playOnAwake = value; }
            public MinMaxCurve startLifetime { get => s.startLifetime; set => s.startLifetime = value; }
            public MinMaxCurve startSpeed { get => s.startSpeed; set => s.startSpeed = value; }
            public MinMaxCurve startSize { get => s.startSize; set => s.startSize = value; }
            public MinMaxCurve startDelay { get => s.startDelay; set => s.startDelay = value; }
            public MinMaxGradient startColor { get => s.startColor; set => s.startColor = value; }
            public MinMaxCurve gravityModifier { get => s.gravityModifier; set => s.gravityModifier = value; }
            /// <summary>
            /// Setting this replaces gravityModifier with a plain constant whatever its mode, and
            /// getting it reads constant even in curve modes; in Unity the multiplier scales the
            /// existing curve or constant and leaves the mode as it is.
            /// </summary>
            public float gravityModifierMultiplier { get => s.gravityModifier.constant; set => s.gravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => s.simulationSpace; set => s.simulationSpace = value; }
            public float simulationSpeed { get => s.simulationSpeed; set => s.simulationSpeed = value; }
            public bool useUnscaledTime { get => s.useUnscaledTime; set => s.useUnscaledTime = value; }
            public int maxParticles { get => s.maxParticles; set => s.maxParticles = Math.Max(0, value); }
            public bool startRotation3D { get => s.startRotation3D; set => s.startRotation3D = value; }
            public MinMaxCurve startRotation { get => s.startRotationZ; set => s.startRotationZ = value; }
            public MinMaxCurve startRotationX { get => s.startRotationX; set => s.startRotationX = value; }
            public MinMaxCurve startRotationY { get => s.startRotationY; set => s.startRotationY = value; }
            public MinMaxCurve startRotationZ { get => s.startRotationZ; set => s.startRotationZ = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.emissionEnabled; set => s.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => s.rateOverTime; set => s.rateOverTime = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem s;
            internal ShapeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.shapeEnabled; set => s.shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => s.shapeType; set => s.shapeType = value; }
            public float angle { get => s.shapeAngle; set => s.shapeAngle = value; }
            public float radius { get => s.shapeRadius; set => s.shapeRadius = value; }
            public Vector3 position { get => s.shapePosition; set => s.shapePosition = value; }
            public Vector3 rotation { get => s.shapeRotation; set => s.shapeRotation = value; }
            public Vector3 scale { get => s.shapeScale; set => s.shapeScale = value; }
            public Mesh mesh { get => s.shapeMesh; set => s.shapeMesh = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal ColorOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.colEnabled; set => s.colEnabled = value; }
            public MinMaxGradient color { get => s.colColor; set => s.colColor = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal SizeOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.sizeEnabled; set => s.sizeEnabled = value; }
            public MinMaxCurve size { get => s.sizeCurve; set => s.sizeCurve = value; }
        }

        public struct RotationOverLifetimeModule
        {
            readonly ParticleSystem s;
            internal RotationOverLifetimeModule(ParticleSystem s) { this.s = s; }
            public bool enabled { get => s.rotEnabled; set => s.rotEnabled = value; }
            public MinMaxCurve x { get => s.rotX; set => s.rotX = value; }
            public MinMaxCurve y { get => s.rotY; set => s.rotY = value; }
            public MinMaxCurve z { get => s.rotZ; set => s.rotZ = value; }
        }
    }
}
