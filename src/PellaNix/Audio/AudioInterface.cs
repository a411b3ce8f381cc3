/*
 * Forwards music and sound-effect requests to the shared SoundManager instance. When no instance
 * exists, each call does nothing, so these methods can be wired to UI events without null checks.
 */
using UnityEngine;

namespace PellaNix.Audio {
    public class AudioInterface : MonoBehaviour {
        private bool ValidateSoundManager =>
            SoundManager._Instance != null;

        public void PlayMusic(string key) {
            if (ValidateSoundManager) {
                SoundManager._Instance.PlayMusic(key);
            }
        }

        public void StopMusic() {
            if (ValidateSoundManager) {
                SoundManager._Instance.StopMusic();
            }
        }

        public void PlaySFX(string key) {
            if (ValidateSoundManager) {
                SoundManager._Instance.PlaySFX(key);
            }
        }
    }
}
