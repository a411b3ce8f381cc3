// Stand-in for UnityEngine's audio: AudioClip, AudioSource and AudioMixer; nothing is heard, each started sound is printed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A clip is a name and a length in seconds; the host makes it.</summary>
    public class AudioClip : Object
    {
        public float length { get; }

        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    /// <summary>Keeps its clip, volume, pitch, time and playing state; a sound plays for its clip's length by its pitch.</summary>
    public class AudioSource : Behaviour
    {
        /// <summary>A sound that a source started: what a player would hear.</summary>
        public record Sound(string Source, AudioClip Clip, float Volume, float Pitch, bool Muted);

        /// <summary>Host side: every sound started since the last Engine.Reset, in order.</summary>
        public static readonly List<Sound> Played = new List<Sound>();

        static AudioSource() => Engine.Resetting += () => Played.Clear();

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool mute;
        public float time;
        public float minDistance = 1f;

        bool playing;
        List<float> shots = new List<float>();

        public bool isPlaying => playing || shots.Count > 0;

        public void Play()
        {
            if (clip == null) return;
            if (time >= clip.length) time = 0f;
            playing = true;
            Started(clip, volume);
        }

        public void Pause() => playing = false;

        public void Stop()
        {
            playing = false;
            time = 0f;
            shots.Clear();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            shots.Add(clip.length);
            Started(clip, volume * volumeScale);
        }

        void Started(AudioClip c, float v)
        {
            Played.Add(new Sound(gameObject.name, c, v, pitch, mute));
            Console.WriteLine($"[sound] {gameObject.name}: {c.name} volume {v:0.###} pitch {pitch:0.###}{(mute ? " (muted)" : "")}");
        }

        void Update()
        {
            float step = Time.deltaTime * Mathf.Abs(pitch);
            for (int i = shots.Count - 1; i >= 0; i--)
            {
                shots[i] -= step;
                if (shots[i] <= 0f) shots.RemoveAt(i);
            }
            if (!playing) return;
            if (clip == null) { playing = false; return; }
            time += step;
            if (time >= clip.length)
            {
                playing = false;
                time = 0f;
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}
