/*
 * Shows the speaking character's name, portrait and voice for each Yarn line, using the Characters
 * set held by DialogueManager. Start copies that set and the SoundManager, and Setup runs only
 * when the set exists. Setup switches the text box's own name display off and sets the voice
 * player's random pitch. RunLine resolves the line's character, writes its name to a label or to
 * the localization variable "character", swaps the portrait and arms the voice. PlayVoice takes
 * one displayed character and plays the current character's voice sound unless the character is in
 * the ignore list.
 */
using PellaNix.Audio;
using PellaNix.Localization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Yarn.Unity;

namespace PellaNix.Dialogue {
    /// <summary>
    /// A negative execution order makes this component's Awake and Start run ahead of default-order
    /// scripts.
    /// </summary>
    [DefaultExecutionOrder(-25)]
    public class CharacterView : DialogueViewBase {
        /// <summary>
        /// Off leaves names to the text box; InLabel shows nameLabel, and any mode other than Off
        /// makes Setup turn the text box's name off.
        /// </summary>
        [Header("Name")]
        [SerializeField]
        private NameMode nameMode;

        [SerializeField]
        private TMP_Text nameLabel;

        [Header("Portrait")]
        [SerializeField]
        private PortraitMode portraitMode;

        [SerializeField]
        private Image portraitImage;

        [SerializeField]
        private RawImage portraitRawImage;

        [Header("Voice")]
        [SerializeField]
        private VoiceMode voiceMode;

        /// <summary>
        /// Displayed characters that never trigger a voice sound, for example spaces or punctuation
        /// if listed.
        /// </summary>
        [SerializeField]
        private List<char> voiceIgnoreChars = new List<char>();

        /// <summary>
        /// Stays null when DialogueManager has none, in which case active stays false and RunLine
        /// does nothing.
        /// </summary>
        private Characters characters;
        private bool active = false;
        /// <summary>
        /// Set only by EnableVoice; false until the first line with a resolved character.
        /// </summary>
        private bool voiceReady = false;
        /// <summary>
        /// Starts as the default character in Setup; RunLine looks up a new one only when the
        /// line's name differs from its alias.
        /// </summary>
        private Character currentCharacter;

        private SoundManager soundManager;

        private void Start()
        {
            characters = DialogueManager._Instance.characters;
            soundManager = SoundManager._Instance;

            if(characters != null){
                Setup();
            }
        }

        private void Setup()
        {
            active = true;
            currentCharacter = characters.defaultCharacter;

            //turn off built-in textBox character name
            if (nameMode != NameMode.Off)
            {
                // Only DialogueManager's children are searched, so a TextBoxView elsewhere keeps
                // its own name mode.
                var textBox = DialogueManager._Instance.GetComponentInChildren<TextBoxView>();
                if (textBox != null)
                {
                    textBox.SetCharacterNameMode(TextBoxView.CharacterNameMode.Off);
                }
            }

            // DynamicPitch turns random pitch on for the shared voice player, and the other modes
            // turn it off.
            if(SoundManager._Instance != null && SoundManager._Instance.voicePlayer != null){
                SoundManager._Instance.voicePlayer.applyRandomPitch = voiceMode == VoiceMode.DynamicPitch;
            }
        }

        public override void RunLine(LocalizedLine dialogueLine, System.Action onDialogueLineFinished)
        {
            if (!active) return;

            // Comparing with the alias avoids a lookup when the same character speaks again.
            if (dialogueLine.CharacterName != currentCharacter.alias)
            {
                // If the name is not found, currentCharacter takes whatever the lookup hands back,
                // and the null check below skips the rest of the line.
                characters.TryGetCharacter(dialogueLine.CharacterName, out var character);
                currentCharacter = character;
            }

            if (currentCharacter != null)
            {
                // These calls are skipped when the field is null; the label is shown only in
                // InLabel mode.
                nameLabel?.gameObject.SetActive(nameMode == NameMode.InLabel);

                if(nameMode != NameMode.Off){
                    // With localization on, the name is passed as the "character" variable and
                    // nameLabel is not written here.
                    if(LocalizationManager.IsEnabled){
                        LocalizationManager._Instance.SetVariable(VariableType.Char, "character", currentCharacter.localizedName);
                    }else{
                        nameLabel?.SetText(currentCharacter.name);
                    }
                }

                // Only the image that matches portraitMode stays visible.
                portraitImage?.gameObject.SetActive(portraitMode == PortraitMode.Image);
                portraitRawImage?.gameObject.SetActive(portraitMode == PortraitMode.RawImage);

                switch (portraitMode)
                {
                    case PortraitMode.Image:
                        portraitImage.sprite = currentCharacter.portrait.sprite;
                        break;

                    case PortraitMode.RawImage:
                        portraitRawImage.texture = currentCharacter.portrait.texture;
                        break;

                    default:
                        break;
                }

                // Arms PlayVoice unless voiceMode is Off.
                EnableVoice(voiceMode != VoiceMode.Off);
            }
        }

        public void EnableVoice(bool enable)
        {
            voiceReady = enable;
        }

        /// <summary>
        /// Returns before playing anything until a line has armed the voice, or for characters in
        /// voiceIgnoreChars; the last PlayVoice argument is true only in DynamicPitch mode.
        /// </summary>
        public void PlayVoice(char displayedChar)
        {
            if(!voiceReady || voiceIgnoreChars.Contains(displayedChar)) return;

            switch (voiceMode)
            {
                case VoiceMode.StaticPitch:
                    soundManager.PlayVoice(currentCharacter.alias, 1f, 1f, false);
                    break;

                case VoiceMode.DynamicPitch:
                    soundManager.PlayVoice(currentCharacter.alias, 1f, 1f, true);
                    break;

                default:
                    break;
            }
        }

        public enum NameMode
        {
            Off,
            InLabel
        }

        public enum PortraitMode
        {
            Off,
            Image,
            RawImage
        }

        public enum VoiceMode
        {
            Off,
            StaticPitch,
            DynamicPitch
        }
    }
}
