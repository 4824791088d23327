// Stand-in for UnityEngine's ParticleSystem: settings modules that write through to the system, and a plain simulation (emission rate, bursts, lifetime, straight-line motion); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemGradientMode { Color, Gradient, TwoColors, TwoGradients, RandomColor }

    public sealed class ParticleSystem : Component, IActivationWatched
    {
        /// <summary>
        /// One generator with a fixed seed serves every system, so random start values repeat from
        /// run to run and depend on the order in which systems draw from it; in Unity each system
        /// by default gets a new random seed of its own.
        /// </summary>
        static readonly System.Random rng = new System.Random(1);
        static float Next() => (float)rng.NextDouble();

        // Settings (what the modules read and write).
        float duration = 5f;
        bool looping = true, playAwake = true, emissionOn = true;
        MinMaxCurve lifetime = 5f, speed = 5f, size = 1f, rate = 10f;
        MinMaxGradient colour = Color.white;
        int maxCount = 1000;
        ParticleSystemSimulationSpace space;
        Burst[] bursts = Array.Empty<Burst>();

        // Play state lives apart from the settings so an instantiated copy starts fresh, as in Unity.
        sealed class State
        {
            internal ParticleSystem self;
            internal readonly List<Particle> particles = new List<Particle>();
            internal bool active, playing, paused, emitting;
            internal float playTime, rateAccum;
        }
        State state;
        State S
        {
            get
            {
                if (state != null && ReferenceEquals(state.self, this)) return state;
                state = new State { self = this };
                Sync();
                return state;
            }
        }

        public ParticleSystem() => ActivationWatch.Add(this);

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public bool isPlaying { get { var s = Synced; return s.playing && !s.paused; } }
        public bool isEmitting { get { var s = Synced; return s.playing && s.emitting && !s.paused; } }
        public int particleCount => Synced.particles.Count;
        public float time => Synced.playTime;

        State Synced { get { Sync(); return S; } }

        // Like Unity: a system set to play on awake starts when its object becomes active; going
        // inactive stops and clears it.
        void Sync()
        {
            var s = S;
            bool now = gameObject != null && gameObject.activeInHierarchy;
            if (now == s.active) return;
            s.active = now;
            if (!now) { s.particles.Clear(); s.playing = s.paused = s.emitting = false; }
            else if (playAwake) PlaySelf();
        }

        void IActivationWatched.Tick(float deltaTime)
        {
            Sync();
            if (S.active) Step(deltaTime);
        }

        IEnumerable<ParticleSystem> Targets(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play(bool withChildren = true) { foreach (var ps in Targets(withChildren)) if (ps.Synced.active) ps.PlaySelf(); }
        void PlaySelf()
        {
            var s = S;
            if (s.paused) { s.paused = false; return; }
            if (!(s.playing && s.emitting)) { s.playTime = 0f; s.rateAccum = 0f; }
            s.playing = s.emitting = true;
        }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var ps in Targets(withChildren))
            {
                var s = ps.Synced;
                s.emitting = s.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) s.particles.Clear();
                if (s.particles.Count == 0) s.playing = false;
            }
        }
        public void Pause(bool withChildren = true) { foreach (var ps in Targets(withChildren)) { var s = ps.Synced; if (s.playing) s.paused = true; } }
        public void Clear(bool withChildren = true)
        {
            foreach (var ps in Targets(withChildren)) { var s = ps.Synced; s.particles.Clear(); if (!s.emitting) s.playing = false; }
        }

        public void Emit(int count) { for (int i = 0; i < count; i++) Add(new EmitParams()); }
        public void Emit(EmitParams emitParams, int count) { for (int i = 0; i < count; i++) Add(emitParams); }
        void Add(EmitParams e)
        {
            var particles = Synced.particles;
            if (particles.Count >= maxCount) return;
            bool world = space == ParticleSystemSimulationSpace.World;
            var t = transform;
            float life = e.lifetime ?? lifetime.Evaluate(0f, Next());
            // There is no shape module: each particle starts at the system's origin (its world
            // position in World space, zero in Local) and moves along its forward axis, while
            // Unity's default cone shape spreads start points and directions.
            particles.Add(new Particle
            {
                position = e.pos ?? (world ? t.position : Vector3.zero),
                velocity = e.vel ?? (world ? t.rotation * Vector3.forward : Vector3.forward) * speed.Evaluate(0f, Next()),
                startLifetime = life,
                remainingLifetime = life,
                startSize = e.size ?? size.Evaluate(0f, Next()),
                startColor = e.color ?? colour.Evaluate(Next()),
            });
        }

        public int GetParticles(Particle[] buffer)
        {
            var particles = Synced.particles;
            int n = Math.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }
        public void SetParticles(Particle[] buffer) => SetParticles(buffer, buffer.Length);
        public void SetParticles(Particle[] buffer, int size)
        {
            var particles = Synced.particles;
            particles.Clear();
            for (int i = 0; i < Math.Min(size, buffer.Length); i++) if (buffer[i].remainingLifetime > 0f) particles.Add(buffer[i]);
        }

        void Step(float dt)
        {
            var s = S;
            var particles = s.particles;
            if (s.paused || dt <= 0f) return;
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f) { particles.RemoveAt(i); continue; }
                p.position += p.velocity * dt;
                particles[i] = p;
            }
            if (s.playing && s.emitting)
            {
                if (emissionOn)
                {
                    s.rateAccum += rate.Evaluate(s.playTime / Math.Max(duration, 1e-4f), Next()) * dt;
                    int n = (int)s.rateAccum;
                    s.rateAccum -= n;
                    Emit(n);
                }
                float to = s.playTime + dt;
                if (to >= duration)
                {
                    FireBursts(s.playTime, duration);
                    if (looping && duration > 0f) { to %= duration; FireBursts(0f, to); }
                    else { s.emitting = false; to = duration; }
                }
                else FireBursts(s.playTime, to);
                s.playTime = to;
            }
            if (s.playing && !s.emitting && particles.Count == 0) s.playing = false;
        }
        void FireBursts(float from, float to)
        {
            if (!emissionOn) return;
            foreach (var b in bursts)
                if (b.time >= from && b.time < to) Emit(Mathf.RoundToInt(b.count.Evaluate(0f, Next())));
        }

        public struct MainModule
        {
            readonly ParticleSystem s;
            internal MainModule(ParticleSystem s) => this.s = s;
            public float duration { get => s.duration; set => s.duration = value; }
            public bool loop { get => s.looping; set => s.looping = value; }
            public bool playOnAwake { get => s.playAwake; set => s.playAwake = value; }
            public MinMaxCurve startLifetime { get => s.lifetime; set => s.lifetime = value; }
            public MinMaxCurve startSpeed { get => s.speed; set => s.speed = value; }
            public MinMaxCurve startSize { get => s.size; set => s.size = value; }
            public MinMaxGradient startColor { get => s.colour; set => s.colour = value; }
            public int maxParticles { get => s.maxCount; set => s.maxCount = Math.Max(0, value); }
            public ParticleSystemSimulationSpace simulationSpace { get => s.space; set => s.space = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem s;
            internal EmissionModule(ParticleSystem s) => this.s = s;
            public bool enabled { get => s.emissionOn; set => s.emissionOn = value; }
            public MinMaxCurve rateOverTime { get => s.rate; set => s.rate = value; }
            public float rateOverTimeMultiplier { get => s.rate.constantMax; set => s.rate.constantMax = value; }
            public int burstCount { get => s.bursts.Length; set => Array.Resize(ref s.bursts, Math.Max(0, value)); }
            // Grows the list when index is past its end, so a burst can be set on a system built without one.
            public void SetBurst(int index, Burst burst) { if (index >= s.bursts.Length) burstCount = index + 1; s.bursts[index] = burst; }
        }

        /// <summary>
        /// Holds only a time and a count, so each burst fires once per loop, without the cycle
        /// count, repeat interval or probability that Unity's Burst has.
        /// </summary>
        public struct Burst
        {
            public float time { get; set; }
            public MinMaxCurve count { get; set; }
            public Burst(float time, MinMaxCurve count) { this.time = time; this.count = count; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = 0f; constantMax = constant; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
            // Two constants: the time picks the point between them.
            public float Evaluate(float time) => Evaluate(time, time);
            /// <summary>
            /// Curve and TwoCurves modes have no curves here and give constantMax, where Unity
            /// evaluates the curve; only TwoConstants varies.
            /// </summary>
            public float Evaluate(float time, float lerpFactor) =>
                mode == ParticleSystemCurveMode.TwoConstants ? Mathf.Lerp(constantMin, constantMax, lerpFactor) : constantMax;
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Color color { get => colorMax; set => colorMax = value; }
            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = default; colorMax = color; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            /// <summary>
            /// Gradient, TwoGradients and RandomColor give colorMax here because there are no
            /// gradients to sample, where Unity samples them.
            /// </summary>
            public Color Evaluate(float time) => mode == ParticleSystemGradientMode.TwoColors ? Color.Lerp(colorMin, colorMax, time) : colorMax;
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }
        }

        // Only the values set here override the system's own start values.
        public struct EmitParams
        {
            internal Vector3? pos, vel;
            internal float? size, lifetime;
            internal Color32? color;
            public Vector3 position { get => pos ?? default; set => pos = value; }
            public Vector3 velocity { get => vel ?? default; set => vel = value; }
            public float startSize { get => size ?? 0f; set => size = value; }
            public float startLifetime { get => lifetime ?? 0f; set => lifetime = value; }
            public Color32 startColor { get => color ?? default; set => color = value; }
        }
    }
}
