/*
 * Drives Unity Animator parameters on speaking characters from Yarn dialogue lines. AnimatorView
 * looks up the line's character name in its characters map and reads an "anim:<name>" metadata
 * entry. It sorts that name into a bool or trigger action using boolActions and triggerActions,
 * then asks the character's AnimatorData to play it; without a played tag it sets the "speak" bool
 * when tryAnimAll is on. AnimatorData sets the parameter and fades one animator layer's weight to
 * 1, and StopAnim resets a bool and fades the weight back to 0. The current character is stopped
 * when a new line starts, when the typewriter reports its text shown, and when dialogue completes.
 */
using AYellowpaper.SerializedCollections;
using DG.Tweening;
using Febucci.UI;
using PellaNix.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;

namespace PellaNix.Dialogue{
    public class AnimatorView : DialogueViewBase{
        /// <summary>
        /// Maps a line's CharacterName to that character's animator setup; a line whose name is
        /// missing here does not replace currentCharacter.
        /// </summary>
        public SerializedDictionary<string, AnimatorData> characters = new();
        /// <summary>
        /// Animation names set as bool parameters, kept true until StopAnim; GetAnimType checks
        /// this list first, so a name in both lists counts as a bool.
        /// </summary>
        public List<string> boolActions = new();
        /// <summary>
        /// Animation names fired as Animator triggers; StopAnim sets no parameter for these and
        /// only forgets the key.
        /// </summary>
        public List<string> triggerActions = new();

        /// <summary>
        /// When true, a line with no played metadata animation sets the "speak" bool on the current
        /// character.
        /// </summary>
        public bool tryAnimAll = true;
        /// <summary>
        /// Last character chosen by RunLine; ClearCurrent stops it, and it stays assigned after
        /// dialogue completes.
        /// </summary>
        private AnimatorData currentCharacter;
        public TypewriterByCharacter typewriter;

        /// <summary>
        /// Falls back to the typewriter under DialogueManager's text box when none is assigned, and
        /// subscribes ClearCurrent so a character's animation stops once its line has finished
        /// typing.
        /// </summary>
        private void Start(){
            if(typewriter == null && DialogueManager._Instance.TextBox){
                typewriter = DialogueManager._Instance.TextBox.GetComponentInChildren<TypewriterByCharacter>();
            }
            
            if(typewriter != null){
                typewriter.onTextShowed.AddListener(ClearCurrent);
            }
        }

        /// <summary>
        /// Removes the listener that Start added.
        /// </summary>
        void OnDisable(){
            if(typewriter != null){
                typewriter.onTextShowed.RemoveListener(ClearCurrent);
            }
        }    
        
        /// <summary>
        /// Never calls onDialogueLineFinished; it only changes animation state. Example: a mapped
        /// character's line tagged "anim: wave", with "wave" in triggerActions, fires the wave
        /// trigger and returns before "speak" is set.
        /// </summary>
        public override void RunLine(LocalizedLine dialogueLine, Action onDialogueLineFinished){
            var name = dialogueLine.CharacterName;
            var clear = true;
            // Only a name present in characters switches currentCharacter, and the previous
            // character is stopped first so its bool and layer weight are released.
            if(!name.IsEmpty() && characters.ContainsKey(name)){
                ClearCurrent();
                currentCharacter = characters[name];
                
                if(dialogueLine.Metadata != null && dialogueLine.Metadata.Length > 0){
                    //only the first metadata entry is read
                    foreach(var item in dialogueLine.Metadata){
                        // Any metadata entry, even a rejected one, sets clear to false, so
                        // ClearCurrent below is not run a second time.
                        clear = false;
                        // Only an entry with exactly one colon yields key and value;
                        // "anim:wave:fast" gives three parts and falls through to the break below.
                        var split = item.Split(":");
                        if(split.Length == 2){
                            var key = split[0].Trim();
                            var value = split[1].Trim();
                            Debug.Log(key + " " +  value);
                            // An entry with another key, or an empty key or value, ends the loop
                            // without playing anything, so "speak" is used instead.
                            if(key.IsEmpty() || (key != "anim") || value.IsEmpty()){
                                break;
                            }
                            
                            //try to get animation type
                            var type = GetAnimType(value);
                            Debug.Log(key + " " +  value + type.ToString()); 
                            // A value found in neither action list is never sent to the animator.
                            if(type == AnimType.None){
                                break;
                            }
                            
                            //play animation
                            currentCharacter.PlayAnim(value, type);
                            // Returning here skips the "speak" fallback, so a tagged animation
                            // replaces it for this line.
                            return;
                        }
                        break;
                    }
                }
            }
            // Reached with clear still true when the name is unmapped or the line has no metadata;
            // after a stop above, a second stop only restarts the fade to zero.
            if(clear){
                ClearCurrent(); 
            }

            // With an unmapped name, currentCharacter still holds the last mapped character, so
            // "speak" plays on that character.
            if(tryAnimAll && currentCharacter != null){
                currentCharacter.PlayAnim("speak", AnimType.Bool);
            }
        }

        /// <summary>
        /// Sorts an animation name by list membership; None means RunLine sets no parameter for it.
        /// </summary>
        public AnimType GetAnimType(string anim){
            if(boolActions.Contains(anim)){
                return AnimType.Bool;
            }
            
            if(triggerActions.Contains(anim)){
                return AnimType.Trigger;
            }
            
            return AnimType.None;
        }     

        public override void DialogueComplete(){
            ClearCurrent();
        }
        
        /// <summary>
        /// Characters whose animator is unassigned are skipped.
        /// </summary>
        private void ClearCurrent(){
            if(currentCharacter != null && currentCharacter.IsValid){
                currentCharacter.StopAnim();
            }
        }

        //allow for runtime changes of character animators
        public void SetCharacterAnimator(string id, Animator animator){
            // Unknown ids are ignored rather than added to the map.
            if(characters.ContainsKey(id)){
                characters[id].animator = animator;
            }
        }        
    }

    /// <summary>
    /// Per-character animator state: the layer to weight in and the parameter currently set, so
    /// StopAnim can undo what PlayAnim started.
    /// </summary>
    [Serializable]
    public class AnimatorData{
        public Animator animator;
        /// <summary>
        /// Animator layer whose weight is faded; the default 1 is the first layer above the base
        /// layer 0.
        /// </summary>
        public int layer = 1;
        private AnimType currentType;
        /// <summary>
        /// Parameter name set by the last PlayAnim; StopAnim empties it.
        /// </summary>
        private string currentKey;
        /// <summary>
        /// The running layer-weight fade; PlayAnim and StopAnim kill it before starting a new one,
        /// so two fades never write the weight at once.
        /// </summary>
        private Tween layerTween;

        public bool IsValid => animator != null;

        /// <summary>
        /// Example: with the layer at weight 0.3, PlayAnim("speak", AnimType.Bool) sets the speak
        /// bool and fades the weight from 0.3 to 1 over 0.25 seconds.
        /// </summary>
        public void PlayAnim(string key, AnimType type){
            if(!IsValid) return;

            //stop layer tween
            layerTween.Kill();

            //save info
            currentKey = key;
            currentType = type;

            //set animator
            switch(type){
                case AnimType.Bool:
                    animator.SetBool(key, true);
                    break;
                case AnimType.Trigger:
                    animator.SetTrigger(key);
                    break;
                // None sets no parameter, but the layer still fades in.
                default:
                    break;
            }
            
            //start new tween            
            layerTween = DOVirtual.Float(animator.GetLayerWeight(layer), 1f, 0.25f, f =>{
                // Applies each tween step to the layer; the start value is read from the animator,
                // so an interrupted fade goes on from its current weight.
                animator.SetLayerWeight(layer, f);
            });
            
        }   

        /// <summary>
        /// Only a bool parameter is set back to false, and a trigger key is just forgotten; the
        /// layer fades to 0 even when nothing was playing.
        /// </summary>
        public void StopAnim(){
            if(!IsValid) return;
            
            //stop layer tween
            layerTween.Kill();

            //set animator
            if(!currentKey.IsEmpty() && currentType != AnimType.None){
                if(currentType == AnimType.Bool){
                    animator.SetBool(currentKey, false);
                }
                currentKey = string.Empty;
                currentType = AnimType.None;
            }

            //start new tween            
            layerTween = DOVirtual.Float(animator.GetLayerWeight(layer), 0f, 0.25f, f =>{
                animator.SetLayerWeight(layer, f);
            });
        }        
    }

}
