/*
 * A base for the audio players that SoundManager keeps by key. Subclasses supply Play. The shared
 * members keep volume and muted in fields and copy them onto mainSource, which must be assigned
 * before any of them runs, as BattleScene's MakePlayer does for each player it creates.
 */
using UnityEngine;

namespace PellaNix.Audio {
    /// <summary>
    /// Base of the players that SoundManager keeps by key; the default members act on mainSource.
    /// </summary>
    public abstract class AudioPlayer : MonoBehaviour {
        public AudioSource mainSource;
        public float volume = 1f;
        public bool muted;

        public virtual void Start() {
        }

        public abstract void Play(AudioSourceRef audioRef, float volumeScale = 1, float pitch = 1, bool randomPitch = false, bool priority = false, float playbackStartTime = 0f);

        public virtual void Play(AudioSourceRef audioRef, bool instant, float volumeScale = 1, float pitch = 1, bool randomPitch = false, bool priority = false) {
            Play(audioRef, volumeScale, pitch, randomPitch, priority);
        }

        public virtual void Stop() {
            mainSource.Stop();
        }

        public virtual void SetVolume(float value) {
            volume = value;
            mainSource.volume = value;
        }

        public virtual void Mute(bool mute) {
            muted = mute;
            mainSource.mute = muted;
        }

        public virtual void ToggleMute() {
            // This goes through Mute, so an override of Mute also applies to toggling.
            Mute(!muted);
        }

        public virtual bool IsPlaying() {
            return mainSource.isPlaying;
        }
    }
}
