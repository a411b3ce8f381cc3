/*
 * Holds the clip tables and players behind a single surviving instance reached through _Instance.
 * Each request passes a string key, which is looked up in the music, sfx or voice dictionary; a
 * found clip reference goes to the matching player, and unknown keys are ignored. Player volumes
 * are keyed by player name. When saveVolume is set, they are stored in PlayerPrefs under the name
 * plus "Volume" and restored in Start. The early execution order lets Awake set _Instance ahead of
 * default-order scripts.
 */
using System.Collections.Generic;
using AYellowpaper.SerializedCollections;
using UnityEngine;
using UnityEngine.Audio;

namespace PellaNix.Audio {
    [System.Serializable]
    public class AudioSourceRef {
        public AudioClip clip;
        public float baseVolume = 1f;
    }

    [System.Serializable]
    public class VoiceSourceRef {
        public List<AudioClip> clips;
        public float timeBetweenClips;
        [HideInInspector]
        public int previousIndex;
        public float baseVolume = 1f;
    }

    [DefaultExecutionOrder(-10)]
    public class SoundManager : MonoBehaviour {
        public static SoundManager _Instance;

        [SerializeField]
        private AudioMixer audioMixer;

        public MusicPlayer musicPlayer;
        public SFXPlayer sfxPlayer;
        public SFXPlayer voicePlayer;
        public SerializedDictionary<string, AudioPlayer> audioPlayers;

        [Header("Audio Sources")]
        public SerializedDictionary<string, AudioSourceRef> musicList;
        public SerializedDictionary<string, AudioSourceRef> sfxList;
        public SerializedDictionary<string, VoiceSourceRef> voiceList;
        public string CurrentMusicClip { get; private set; } = "none";

        [SerializeField]
        private bool saveVolume = true;

        private void Awake() {
            // A later copy, for example one in a reloaded scene, destroys its whole GameObject, so
            // the first instance and its settings survive scene loads.
            if (!_Instance) {
                _Instance = this;
                DontDestroyOnLoad(gameObject);
            } else {
                Destroy(gameObject);
            }
        }

        private void Start() {
            if (saveVolume) {
                foreach (KeyValuePair<string, AudioPlayer> player in audioPlayers) {
                    // A missing key defaults to 1, so on first launch every listed player starts
                    // at full volume.
                    player.Value.SetVolume(PlayerPrefs.GetFloat(player.Key + "Volume", 1f));
                }
            }
        }

        public bool HasPlayer(string id) {
            return audioPlayers.ContainsKey(id);
        }

        public void Play(string player, string music = null, string sfx = null, float volumeScale = 1, float pitch = 1, bool randomPitch = false) {
            if (audioPlayers.ContainsKey(player)) {
                // If both keys are given and found, music wins. Music goes out with random pitch
                // off and sfx with it on.
                if (music != null && musicList.ContainsKey(music)) {
                    audioPlayers[player].Play(musicList[music], volumeScale, pitch, false);
                } else if (sfx != null && sfxList.ContainsKey(sfx)) {
                    audioPlayers[player].Play(sfxList[sfx], volumeScale, pitch, true);
                }
            }
        }

        public void PlayMusic(string clip, float volumeScale = 1, float pitch = 1) {
            if (musicList.ContainsKey(clip)) {
                CurrentMusicClip = clip;
                musicPlayer.Play(musicList[clip], volumeScale, pitch);
            }
        }

        public void PlayMusic(string clip) {
            PlayMusic(clip, 1f, 1f);
        }

        public void PlayMusicAtTime(string clip, float playbackStartTime) {
            if (musicList.ContainsKey(clip)) {
                CurrentMusicClip = clip;
                // The start time is passed through to MusicPlayer, which seeks only for values
                // above 0.
                musicPlayer.Play(musicList[clip], 1f, 1f, false, false, playbackStartTime);
            }
        }

        public void PlayMusicInstant(string clip) {
            if (musicList.ContainsKey(clip)) {
                CurrentMusicClip = clip;
                musicPlayer.Play(musicList[clip], true);
            }
        }

        public void StopMusic() {
            musicPlayer.Stop();
            CurrentMusicClip = "none";
        }

        public void PauseMusic() {
            musicPlayer.Pause();
        }

        public void ResumeMusic() {
            musicPlayer.Resume();
        }

        public void PlaySFX(string clip, float volumeScale = 1, float pitch = 1, bool randomPitch = true) {
            if (sfxList.ContainsKey(clip)) {
                // Resetting does not change this call, because SFXPlayer then uses pitch. It
                // undoes a range left by the min/max overload.
                if (!randomPitch) {
                    sfxPlayer.ResetPitchRange();
                }
                sfxPlayer.Play(sfxList[clip], volumeScale, pitch, randomPitch);
            }
        }

        public void PlaySFX(string clip, float minPitch, float maxPitch, float volumeScale = 1) {
            if (sfxList.ContainsKey(clip)) {
                // The new range stays in effect for later random-pitch calls until a call with
                // randomPitch false resets it.
                sfxPlayer.SetPitchRange(minPitch, maxPitch);
                sfxPlayer.Play(sfxList[clip], volumeScale, 1f, true);
            }
        }

        public void PlaySFX(string clip) {
            // These arguments bind to PlaySFX(string, float, float, bool): random pitch in the
            // sfx player's current range.
            PlaySFX(clip, 1f, 1f, true);
        }

        public void PlayVoice(string key, float volumeScale = 1, float pitch = 1, bool randomPitch = false) {
            // Unlike PlaySFX, randomPitch defaults to false here, so voice lines keep the given
            // pitch unless asked.
            if (voiceList.TryGetValue(key, out VoiceSourceRef clip)) {
                voicePlayer.Play(clip, volumeScale, pitch, randomPitch);
            }
        }

        public void SetVolume(string player, float value) {
            if (audioPlayers.ContainsKey(player)) {
                audioPlayers[player].SetVolume(value);
                if (saveVolume) {
                    // Saved under the same key that Start reads; unknown players are neither set
                    // nor saved.
                    PlayerPrefs.SetFloat(player + "Volume", value);
                }
            }
        }

        public float GetVolume(string player, float defaultValue = 1f) {
            if (audioPlayers.ContainsKey(player)) {
                // Returns the live player volume; defaultValue is used only for an unknown player
                // name.
                return audioPlayers[player].volume;
            } else {
                return defaultValue;
            }
        }
    }
}
