using UnityEngine;
using UnityEngine.UI;

namespace PellaNix.Audio {
    /// <summary>
    /// Plays a sound effect when this object's Button is clicked, or when Play is called directly.
    /// </summary>
    public class PlayAudio : MonoBehaviour {
        public string clipName;
        public float volumeScale = 1f;
        public float pitch = 1f;

        Button button;
        
        void OnEnable() {
            button = GetComponent<Button>();
            // The null-conditional lets the component also sit on objects without a Button.
            button?.onClick.AddListener(Play);
        } 

        private void OnDisable() {
            button?.onClick.RemoveListener(Play);
        }

        /// <summary>
        /// Always asks for random pitch, so the sfx player's current pitch range is used; with the
        /// player's random pitch off, pitch is used.
        /// </summary>
        public void Play() {
            SoundManager._Instance.PlaySFX(clipName, volumeScale, pitch, true);
        }
    }
}
