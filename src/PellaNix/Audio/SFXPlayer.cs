/*
 * Plays one-shot sound effects and randomly chosen voice lines on one AudioSource, with optional
 * random pitch and a cooldown. After a clip plays, timeBetweenClips seconds, counted down in
 * Update, must pass before another non-priority clip can play. Priority calls skip the wait but
 * restart it. A player volume of zero makes both Play methods return without playing.
 */
using UnityEngine;

namespace PellaNix.Audio {
    public class SFXPlayer : AudioPlayer {
        public float timeBetweenClips;

        private float clipTimeout;
        private bool timeoutReady = true;
        public bool applyRandomPitch;
        [Range(.5f, 1.5f)]
        public float minPitch = 0.5f;
        [Range(.5f, 1.5f)]
        public float maxPitch = 1.5f;
        private float defaultMinPitch;
        private float defaultMaxPitch;


        public override void Start() {
            base.Start();
            // Saves the inspector range so ResetPitchRange can restore it after SetPitchRange
            // changes it.
            defaultMinPitch = minPitch;
            defaultMaxPitch = maxPitch;
        }

        public override void Play(AudioSourceRef audioRef, float volumeScale = 1, float pitch = 1, bool randomPitch = true, bool priority = false, float playbackStartTime = 0f) {
            if (volume == 0) {
                return;
            }

            if (timeoutReady | priority) {
                if (timeBetweenClips > 0) {
                    clipTimeout = timeBetweenClips;
                    timeoutReady = false;
                }
                // Random pitch needs both the player switch and the caller's flag. Otherwise the
                // given pitch is used, e.g. with applyRandomPitch false, pitch 1 stays 1.
                if (applyRandomPitch && randomPitch) {
                    pitch = Random.Range(minPitch, maxPitch);
                }
                mainSource.pitch = pitch;
                mainSource.volume = volume;
                // Clip loudness is base volume times caller scale, applied on top of the source
                // volume set from the player volume.
                mainSource.PlayOneShot(audioRef.clip, audioRef.baseVolume * volumeScale);
            }
        }

        public void Play(VoiceSourceRef voiceRef, float volumeScale = 1, float pitch = 1, bool randomPitch = true, bool priority = false) {
            if (voiceRef.clips.Count <= 0 || volume == 0) {
                return;
            }

            if (timeoutReady | priority) {
                // The voice entry's gap overwrites timeBetweenClips, so it also sets the cooldown
                // for later calls to the AudioSourceRef overload.
                timeBetweenClips = voiceRef.timeBetweenClips;
                if (timeBetweenClips > 0) {
                    clipTimeout = timeBetweenClips;
                    timeoutReady = false;
                }
                if (applyRandomPitch && randomPitch) {
                    pitch = Random.Range(minPitch, maxPitch);
                }
                mainSource.pitch = pitch;
                mainSource.volume = volume;
                var randIndex = Random.Range(0, voiceRef.clips.Count);
                // Draws again until the index differs from the last one played, so no voice line
                // repeats back-to-back when there are at least two clips. With one clip, index 0
                // is used.
                while (voiceRef.clips.Count > 1 && randIndex == voiceRef.previousIndex) {
                    randIndex = Random.Range(0, voiceRef.clips.Count);
                }
                voiceRef.previousIndex = randIndex;
                mainSource.PlayOneShot(voiceRef.clips[randIndex], voiceRef.baseVolume * volumeScale);
            }
        }

        public void SetPitchRange(float min, float max) {
            minPitch = min;
            maxPitch = max;
        }

        public void ResetPitchRange() {
            minPitch = defaultMinPitch;
            maxPitch = defaultMaxPitch;
        }

        private void Update() {
            // Clip timer
            if (timeBetweenClips > 0 && !timeoutReady) {
                clipTimeout -= Time.deltaTime;
                if (clipTimeout <= 0) {
                    timeoutReady = true;
                }
            }
        }
    }
}
