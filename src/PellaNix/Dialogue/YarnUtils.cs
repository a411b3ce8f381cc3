/*
 * Exposes static scene, music and sound-effect calls to Yarn scripts as commands and one function.
 * Each method forwards straight to the shared TransitionManager or SoundManager instance, so those
 * instances must exist when a script runs the command.
 */
using UnityEngine;
using Yarn.Unity;
using TORTALIN.Transitions;
using PellaNix.Audio;
using PellaNix.Utilities;

namespace PellaNix.Dialogue{
    public class YarnUtils : MonoBehaviour{
        #region Transitions
        /// <summary>
        /// Waits delay seconds, 1 by default, before starting the named transition to the scene.
        /// </summary>
        [YarnCommand("GoToScene")]
        public static void GoToScene(string sceneName, float delay = 1f, string transition = "default"){
            Utilities.Utilities.Delay(delay, () =>{
                TransitionManager._instance.GoToScene(sceneName, transition);
            });
        }
        #endregion

        #region Audio
        #region Music
        [YarnCommand("PlayMusic")]
        public static void PlayMusic(string name){
            SoundManager._Instance.PlayMusic(name);
        }

        [YarnCommand("StopMusic")]
        public static void StopMusic(){
            SoundManager._Instance.StopMusic();
        }
    
        /// <summary>
        /// Callable inside Yarn expressions; returns SoundManager's CurrentMusicClip.
        /// </summary>
        [YarnFunction("GetCurrentMusic")]
        public static string GetCurrentMusic()
        {
            return SoundManager._Instance.CurrentMusicClip;
        }
        #endregion Music

        #region SFX
        [YarnCommand("PlaySFX")]
        public static void PlaySFX(string name){
            SoundManager._Instance.PlaySFX(name);
        }

        /// <summary>
        /// Plays at the given pitch with random pitch turned off, while PlaySFX uses SoundManager's
        /// default pitch arguments.
        /// </summary>
        [YarnCommand("PlaySFX_Pitch")]
        public static void PlaySFX_Pitch(string name, float pitch){
            SoundManager._Instance.PlaySFX(name, pitch: pitch, randomPitch: false);
        }
        #endregion SFX

        /// <summary>
        /// Pause and resume act on the current music.
        /// </summary>
        [YarnCommand("PauseMusic")]
        public static void PauseMusic()
        {
            SoundManager._Instance.PauseMusic();
        }

        [YarnCommand("ResumeMusic")]
        public static void ResumeMusic()
        {
            SoundManager._Instance.ResumeMusic();
        }
        #endregion
    }
}
