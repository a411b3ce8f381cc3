/*
 * Keeps a scrollable log of the dialogue spoken so far, one message object per run of lines from
 * the same speaker. Messages are pooled: Awake collects the existing children, RunLine
 * instantiates more only when the index passes the end of the pool, and DialogueStarted hides them
 * all and starts again at index 0. Consecutive lines from one character are merged into the same
 * message with a newline. Only lines whose character is found in DialogueManager's characters are
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Yarn.Unity;
using PellaNix.Audio;
using PellaNix.Utilities;

namespace PellaNix.Dialogue {
    [DefaultExecutionOrder(-25)]
    public class LogView : DialogueViewBase {
        [SerializeField]
        private Transform messageContainer;

        [SerializeField]
        private ScrollRect scrollRect;

        [SerializeField]
        private LogMessage messagePrefab;

        /// <summary>
        /// Pool of message objects, active ones first; hidden ones are reused before new ones are
        /// instantiated.
        /// </summary>
        private List<LogMessage> messages = new();

        /// <summary>
        /// Index of the next message to fill.
        /// </summary>
        private int messageIndex = 0;
        /// <summary>
        /// Display name of the last logged speaker, or null at the start of a dialogue.
        /// </summary>
        private string previousCharacter;

        private void Awake(){
            // Passing true also collects inactive children, so hidden messages already in the
            // container join the pool.
            messages = messageContainer.GetComponentsInChildren<LogMessage>(true).ToList();
        }

        public override void DialogueStarted()
        {
            Reset();
        }

        private void Reset()
        {
            foreach (var item in messages)
            {
                item.gameObject.SetActive(false);
            }
            
            messageIndex = 0;
            previousCharacter = null;
        }

        public override void RunLine(LocalizedLine dialogueLine, System.Action onDialogueLineFinished)
        {
            var chars = DialogueManager._Instance.characters;
            if(chars.TryGetCharacter(dialogueLine.CharacterName, out var character)){
                var text = dialogueLine.TextWithoutCharacterName.Text;
                var appendText = false;
                // Example: lines A, A, B. The first A fills message 0 and moves the index to 1.
                // The second A steps back to 0, replaces its text with "first\nsecond" and keeps
                // the name A. B then fills message 1.
                if(previousCharacter != null && character.GetName() == previousCharacter){
                    appendText = true;
                    messageIndex--;
                    text = messages[messageIndex].GetText() + "\n" + text;
                }else{
                    // Grows the pool just enough that messageIndex is valid.
                    while(messages.Count <= messageIndex){
                        var message = Instantiate(messagePrefab, Vector3.zero, Quaternion.identity, messageContainer);
                        messages.Add(message);
                    }
                }
                
                messages[messageIndex].gameObject.SetActive(true);
                // A merged message keeps previousCharacter as its name, and a new one gets its
                // name from GetSenderName.
                messages[messageIndex].Setup(text, appendText? previousCharacter : GetSenderName(character, dialogueLine), character.color);
                messageIndex++; 
            }
        }

        /// <summary>
        /// Moves the scroll view to its bottom.
        /// </summary>
        public void ScrollToBottom(){
            scrollRect.ScrollToBottom();
        }
        
        /// <summary>
        /// Records the speaker as previousCharacter, which the merge check in RunLine compares
        /// against on the next line.
        /// </summary>
        private string GetSenderName(Character character, LocalizedLine line) 
        {
            string senderName = null;
            if (previousCharacter == null || previousCharacter != character.GetName()) 
            {
                senderName = character.GetName();
            }

            previousCharacter = senderName;
            return senderName;
        }
    }
}
