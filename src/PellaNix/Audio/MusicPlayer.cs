/*
 * Crossfades music between two AudioSources that trade roles: one holds the current track and the
 * other fades out the previous one. Play starts the new clip silent on an idle source and fades it
 * in with DOTween over fadeTime, while whatever the other source plays fades out and stops. If the
 * current source is busy, the roles swap first and Play calls itself again. The last clip
 * reference and volume scale are kept so SetVolume can rescale the live track.
 */
using DG.Tweening;
using UnityEngine;

namespace PellaNix.Audio {
    public class MusicPlayer : AudioPlayer {
        public AudioSource fadeSource;
        public float fadeTime = 1f;

        private AudioSource currentPlaying;
        private AudioSource currentFade;
        private AudioSourceRef currentAudioRef;
        private float currentVolumeScale;

        /// <summary>
        /// Gives mainSource the current role and fadeSource the fade-out role; Play reads both
        /// fields, so it cannot run before this.
        /// </summary>
        private void Awake() {
            if (currentPlaying == null) {
                currentPlaying = mainSource;
                currentFade = fadeSource;
            }
        }

        public override void Start() {
            base.Start();
        }

        public override void Play(AudioSourceRef audioRef, float volumeScale = 1, float pitch = 1, bool randomPitch = false, bool priority = false, float playbackStartTime = 0f) {
            if (!currentPlaying.isPlaying) {
                currentAudioRef = audioRef;
                currentVolumeScale = volumeScale;
                ClipSetup(currentPlaying, audioRef.clip, pitch);
                // Target volume is player volume times caller scale times the clip's base volume,
                // e.g. 0.8 * 1 * 0.5 = 0.4.
                float toVolume = volume * volumeScale * audioRef.baseVolume;
                
                // Set main playing time if greater than 0
                if (playbackStartTime > 0) {
                    currentPlaying.time = playbackStartTime;
                }

                currentPlaying.Play();
                currentPlaying.volume = 0;
                currentPlaying.DOFade(toVolume, fadeTime);
                if (currentFade.isPlaying) {
                    // The source is copied to a local so the callback stops this exact source,
                    // even after later calls swap the fields.
                    var fading = currentFade;
                    fading.DOFade(0, fadeTime).OnComplete(() => {
                        fading.Stop();
                    });
                }
            } else {
                // A source still fading out is stopped first, so the swapped-in source is idle and
                // this recursive call takes the first branch.
                currentFade.DOKill();
                currentFade.Stop();
                // Set fade -> playing, and playing -> fade
                var temp = currentPlaying;
                currentPlaying = currentFade;
                currentFade = temp;
                Play(audioRef, volumeScale, pitch, false, false, playbackStartTime);
            }
        }

        public override void Play(AudioSourceRef audioRef, bool instant, float volumeScale = 1, float pitch = 1, bool randomPitch = false, bool priority = false) {
            if (!currentPlaying.isPlaying) {
                currentAudioRef = audioRef;
                currentVolumeScale = volumeScale;
                ClipSetup(currentPlaying, audioRef.clip, pitch);
                float toVolume = volume * volumeScale * audioRef.baseVolume;

                currentPlaying.Play();
                // With instant set, the new track starts at its target volume and the old track is
                // cut off instead of faded.
                currentPlaying.volume = instant ? toVolume : 0;
                if (!instant) {
                    currentPlaying.DOFade(toVolume, fadeTime);
                }

                if (currentFade.isPlaying) {
                    if (instant) {
                        currentFade.Stop();
                    } else {
                        var fading = currentFade;
                        fading.DOFade(0, fadeTime).OnComplete(() => {
                            fading.Stop();
                        });
                    }
                }
            } else {
                // Killing the tweens cancels their pending OnComplete, which would otherwise stop
                // this source after the new track starts on it.
                currentFade.DOKill();
                currentFade.Stop();
                // Set fade -> playing, and playing -> fade
                var temp = currentPlaying;
                currentPlaying = currentFade;
                currentFade = temp;
                Play(audioRef, instant, volumeScale, pitch, false, false);
            }
        }

        private void ClipSetup(AudioSource source, AudioClip clip, float pitch = 1, bool resetVolume = true) {
            source.clip = clip;
            source.pitch = pitch;
            if (resetVolume) {
                source.volume = 0f;
            }
        }

        /// <summary>
        /// Only the current source fades; a source still fading out from an earlier crossfade
        /// finishes on its own.
        /// </summary>
        public override void Stop() {
            var playing = currentPlaying;
            playing.DOFade(0, fadeTime).OnComplete(() => {
                playing.Stop();
            });
        }

        public void Pause() {
            currentPlaying.Pause();
        }

        public void Resume() {
            currentPlaying.Play();
        }

        public override void SetVolume(float value) {
            volume = value;
            // Before any Play, currentAudioRef is null and the raw value is used. After that the
            // track is rescaled, e.g. value 0.5, scale 1 and base 0.8 give 0.4.
            currentPlaying.volume = currentAudioRef == null ? value : value * currentVolumeScale * currentAudioRef.baseVolume;
        }

        public override void Mute(bool mute) {
            base.Mute(mute);
            // Keeps fadeSource's mute in step with muted so both crossfade sources stay silent
            // together.
            fadeSource.mute = muted;
        }

        public override void ToggleMute() {
            base.ToggleMute();
            fadeSource.mute = muted;
        }

        public override bool IsPlaying() {
            // Both sources are checked because after a swap either one may hold the current track.
            return mainSource.isPlaying || fadeSource.isPlaying;
        }
    }
}
