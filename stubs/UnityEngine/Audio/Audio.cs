// Stand-in for UnityEngine's audio (AudioSource, AudioClip, AudioListener, Audio.AudioMixer): holders whose play state follows game time; nothing is heard.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, float> values = new Dictionary<string, float>();
        internal override Object CloneObject() => new AudioMixer { values = new Dictionary<string, float>(values) };
        /// <summary>
        /// Unity's SetFloat returns false for a name that is not an exposed parameter of the mixer.
        /// Here any name is stored and true comes back. GetFloat is false only for names never set.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        /// <summary>
        /// No sample data is kept. Only the name and the length in seconds are kept, and channels
        /// and stream are ignored.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public sealed class AudioListener : Behaviour { }

    // Playback position advances with Time.time times |pitch|; a clip that is not looping stops at its end.
    public sealed class AudioSource : Behaviour, IActivationWatched
    {
        // Play state lives apart from the settings so an instantiated copy starts fresh, as in Unity.
        sealed class State { internal AudioSource self; internal bool active, playing, paused; internal float position, last; }
        State state;
        float pitchValue = 1f;

        public AudioSource() => ActivationWatch.Add(this);
        State S => state != null && ReferenceEquals(state.self, this) ? state : state = new State { self = this };

        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float spatialBlend { get; set; }
        public bool spatialize { get; set; }
        public float reverbZoneMix { get; set; } = 1f;
        public float dopplerLevel { get; set; } = 1f;
        public float spread { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioVelocityUpdateMode velocityUpdateMode { get; set; }

        public float pitch { get => pitchValue; set { Advance(); pitchValue = value; } }
        public bool isPlaying { get { Advance(); return S.playing && !S.paused; } }
        public float time
        {
            get { Advance(); return S.position; }
            set { Advance(); S.position = Mathf.Max(0f, value); }
        }

        void IActivationWatched.Tick(float deltaTime) => Advance();

        // Starts on activation when set to play on awake, stops on deactivation.
        void Sync()
        {
            var s = S;
            bool now = isActiveAndEnabled;
            if (now == s.active) return;
            s.active = now;
            if (!now) Stop();
            else if (playOnAwake) Play();
        }

        void Advance()
        {
            Sync();
            var s = S;
            float now = Time.time;
            if (s.playing && !s.paused)
            {
                // Unity plays a clip backwards under negative pitch. Here the position always
                // moves forward, at the speed of the absolute pitch.
                s.position += (now - s.last) * Mathf.Abs(pitchValue);
                float len = clip != null ? clip.length : 0f;
                if (s.position >= len)
                {
                    if (loop && len > 0f) s.position %= len;
                    else { s.playing = false; s.position = 0f; }
                }
            }
            s.last = now;
        }

        public void Play()
        {
            Advance();
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            var s = S;
            if (s.paused) s.paused = false;   // a paused source resumes where it was
            else s.position = 0f;
            s.playing = clip != null;
        }
        public void Stop() { Advance(); var s = S; s.playing = s.paused = false; s.position = 0f; }
        public void Pause() { Advance(); if (S.playing) S.paused = true; }
        public void UnPause() { Advance(); S.paused = false; }
    }
}
