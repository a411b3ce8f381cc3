/*
 * Shows Yarn dialogue lines in a text box and presents option choices in the same panel. RunLine
 * stores the line and its completion callback, resets the text and the auto-advance state, and
 * either writes the line through DisplayCurrentLine or first shows the hidden panel. OnLineShowed
 * starts the auto-advance wait. UserRequestedViewAdvancement, reached from Continue or from that
 * wait, finishes the line through the stored callback. RunOptions reuses a pool of OptionView
 * objects with wrap-around navigation and shows the previous line's text above them; after a
 * one-frame delay and a fade-out it reports the chosen option ID.
 */
using Febucci.UI;
using PellaNix.UI;
using PellaNix.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Yarn.Unity;

namespace PellaNix.Dialogue {
    [DefaultExecutionOrder(-25)]
    public class TextBoxView : DialogueViewBase {
        /// <summary>
        /// Seconds to wait before auto-advancing when the typewriter is off; HoldTime picks this or
        /// typewriterHoldLineTime.
        /// </summary>
        [SerializeField]
        private float holdLineTime = 3f;

        [SerializeField]
        private TMP_Text textBoxLabel;
        /// <summary>
        /// Found among the children in Awake; ShowOptions calls ForceDisable on its Continue member
        /// both when showing and when hiding options.
        /// </summary>
        private InputSkip inputSkip;

        private LocalizedLine currentLine;
        /// <summary>
        /// Callback from the last RunLine; UserRequestedViewAdvancement invokes it to move the
        /// dialogue on.
        /// </summary>
        private Action onLineFinished;

        private Characters characters;
        private TweenPanel uiPanel;
        /// <summary>
        /// When set, tags are stripped from the previous line shown above the options.
        /// </summary>
        [SerializeField]
        private bool removeLastLineTags = true;

        [Header("Auto-Advance")]
        [SerializeField]
        private bool useAutoAdvance;

        [SerializeField]
        private AutoAdvanceToggle autoAdvanceToggle;
        /// <summary>
        /// Handle of the running AutoAdvanceDelay coroutine, kept so RunLine can stop it when a new
        /// line starts.
        /// </summary>
        private IEnumerator autoAdvanceDelay;
        /// <summary>
        /// Cleared by any advancement, so a delay that ends after the user has advanced does
        /// nothing.
        /// </summary>
        private bool awaitingAutoAdvance;

        [Header("Typewriter")]
        [SerializeField]
        private bool useTypewriter;
        /// <summary>
        /// Taken from textBoxLabel in Awake.
        /// </summary>
        private TypewriterByCharacter typewriter;
        /// <summary>
        /// Passed to SetTypewriterSpeed at the start of every line when useTypewriter is set.
        /// </summary>
        [SerializeField]
        private float typewriterSpeed = 1f;
        /// <summary>
        /// Hold time used in place of holdLineTime when the typewriter is on.
        /// </summary>
        [SerializeField]
        private float typewriterHoldLineTime = 1f;

        [Header("Character Name")]
        [SerializeField]
        private CharacterNameMode characterNameMode;

        [SerializeField]
        private TMP_Text characterNameLabel;

        [Header("Options")]
        [SerializeField]
        private bool useOptions;
        /// <summary>
        /// Label that shows the line spoken before the options.
        /// </summary>
        [SerializeField]
        private TMP_Text previousLineLabel;
        /// <summary>
        /// When false, unavailable options are hidden and skipped by navigation.
        /// </summary>
        [SerializeField]
        private bool showUnavailableOptions;
        [SerializeField]
        private float optionsFadeTime = 0.25f;
        [SerializeField]
        private GameObject optionsParent;

        [SerializeField]
        private OptionView optionPrefab;

        [SerializeField]
        private Transform optionsContainer;
        private List<OptionView> optionViews = new List<OptionView>();
        private CanvasGroup optionsCanvasGroup;

        /// <summary>
        /// Raised as soon as an option is chosen, before the one-frame delay and the fade-out.
        /// </summary>
        [HideInInspector]
        public UnityEvent optionSelected;

        /// <summary>
        /// Yarn's option callback from the last RunOptions; option views read this field when
        /// chosen, so reused views always report to the latest callback.
        /// </summary>
        private Action<int> OnOptionSelected;

        /// <summary>
        /// Set by RunOptions and cleared one frame after a choice, or by the next OnLineShowed.
        /// </summary>
        private bool showingOptions;
        public bool ShowingOptions => showingOptions;

        /// <summary>
        /// Index used by AutoSelectOption and SelectOption(-1); RunOptions resets it to 0.
        /// </summary>
        private int currentOption;
        /// <summary>
        /// Count of all options, shown or hidden; SelectOption and SetCurrentOption reject indices
        /// at or above it.
        /// </summary>
        private int optionCount;

        /// <summary>
        /// InText prefixes the text with "Name: ", InLabel writes the name to characterNameLabel,
        /// and Off shows the text alone.
        /// </summary>
        public enum CharacterNameMode
        {
            Off,
            InText,
            InLabel
        }

        /// <summary>
        /// Caches components; textBoxLabel and optionsContainer must be assigned because both are
        /// dereferenced here, and characters comes from a parent object.
        /// </summary>
        private void Awake()
        {
            typewriter = textBoxLabel.GetComponent<TypewriterByCharacter>();
            uiPanel = GetComponent<TweenPanel>();
            inputSkip = GetComponentInChildren<InputSkip>();
            optionsCanvasGroup = optionsContainer.GetComponent<CanvasGroup>();
            characters = GetComponentInParent<Characters>();
        }

        private void Start()
        {
            // Hides without animation so the panel starts closed.
            uiPanel.HideInstant();
            Reset();
        }

        /// <summary>
        /// Skipping the typewriter after showing an empty string makes the cleared text appear at
        /// once.
        /// </summary>
        private void Reset()
        {
            ShowText(string.Empty);
            typewriter.SkipTypewriter();

            if (characterNameMode == CharacterNameMode.InLabel)
            {
                characterNameLabel?.SetText(string.Empty);
            }
        }

        /// <summary>
        /// Switches between the line text and the option list.
        /// </summary>
        private void ShowOptions(bool show = true)
        {
            textBoxLabel.gameObject.SetActive(!show);
            optionsParent?.SetActive(show);

            inputSkip.Continue.ForceDisable();
        }

        public void SetCharacterNameMode(CharacterNameMode mode)
        {
            characterNameMode = mode;
        }

        public override void RunLine(LocalizedLine dialogueLine, Action onDialogueLineFinished)
        {
            currentLine = dialogueLine;

            //set typewriter speed
            if (useTypewriter)
            {
                typewriter.SetTypewriterSpeed(typewriterSpeed);
            }

            //reset state
            ShowOptions(false);
            // Clears the text and name before the new line, so old text is not visible while the
            // panel opens.
            Reset();

            //auto-advance
            if (useAutoAdvance)
            {
                // Cancels a pending auto-advance from the previous line so it cannot finish this
                // new one.
                awaitingAutoAdvance = false;
                autoAdvanceToggle?.Reset();
                if (autoAdvanceDelay != null)
                {
                    StopCoroutine(autoAdvanceDelay);
                }
            }

            onLineFinished = onDialogueLineFinished;
            // When the panel is hidden, only Show is called here, and the stored currentLine waits
            // for DisplayCurrentLine.
            if (uiPanel.IsVisible)
            {
                DisplayCurrentLine();
            }
            else
            {
                uiPanel.Show();
            }
        }
        /// <summary>
        /// Example: three options with the second unavailable and showUnavailableOptions off. Views
        /// 0 and 2 are shown, each navigates to the other, and view 0 is selected.
        /// </summary>
        public override void RunOptions(DialogueOption[] dialogueOptions, Action<int> onOptionSelected)
        {
            // With useOptions off this returns without storing or calling onOptionSelected.
            if (!useOptions) return;

            showingOptions = true;
            optionCount = dialogueOptions.Length;
            currentOption = 0;
            ShowOptions();

            // Fades the option list in and stops any fade still running on the group.
            optionsCanvasGroup?.Fade(show: true, stopTween: true, fadeTime: optionsFadeTime);

            OptionView CreateNewOptionView()
            {
                var optionView = Instantiate(optionPrefab);
                // Passing false keeps the prefab's local layout instead of its world position.
                optionView.transform.SetParent(optionsContainer, false);
                optionView.transform.SetAsLastSibling();

                // When the option is selected, the view needs to inform the view
                //  system that the user has selected something. The view system
                //  uses the callback that it provides for us.
                optionView.OnOptionSelected = option =>
                {
                    optionSelected?.Invoke();
                    StartCoroutine(Co(option));

                    // An option was selected by the user. Hide the options.
                    IEnumerator Co(DialogueOption selectedOption)
                    {
                        //wait for next frame so options aren't immediately triggered on 'Setup', using the same input as was just selected
                        yield return null;

                        // Cleared before the fade, so the next OnLineShowed is not swallowed as an
                        // options step.
                        showingOptions = false;

                        //fade out then submit option
                        optionsCanvasGroup?.Fade(show: false, stopTween: true, fadeTime: 0.25f, onComplete: () => OnOptionSelected(selectedOption.DialogueOptionID));
                    }
                };

                // Keep track of this option view
                optionViews.Add(optionView);

                return optionView;
            }

            // The nearest shown option from index in the step's direction, wrapping around, so
            // navigation skips hidden options.
            OptionView ShownOption(int index, int step)
            {
                // Example: with three options, stepping -1 from index 0 gives (0 - 1 + 3) % 3 = 2.
                // The loop ends at the latest when it wraps back to the starting index, which is
                // always a shown option here.
                do index = (index + step + dialogueOptions.Length) % dialogueOptions.Length;
                while (!dialogueOptions[index].IsAvailable && !showUnavailableOptions);
                return optionViews[index];
            }

            // Clear out all the option views, as the game may have left
            // some over from last time.
            foreach (var optionView in optionViews)
            {
                //deactivate instead of destroying to avoid GC alloc
                optionView.gameObject.SetActive(false);
            }

            // Create enough options views for everything we need
            while (dialogueOptions.Length > optionViews.Count)
            {
                //add new optionview, then deactivate
                var newOptionView = CreateNewOptionView();
                // New views stay hidden until the loop below activates the shown ones.
                newOptionView.gameObject.SetActive(false);
            }

            var shownCount = 0;
            for (int optionIndex = 0; optionIndex < dialogueOptions.Length; ++optionIndex)
            {
                // Views and options share indices, so a hidden option leaves an inactive view at
                // its index.
                OptionView optionView = optionViews[optionIndex];
                var option = dialogueOptions[optionIndex];

                if (!option.IsAvailable && !showUnavailableOptions) continue;

                optionView.gameObject.SetActive(true);
                optionView.Option = option;

                //add navigation based on amount and position based options
                if (optionIndex == 0)
                {
                    // The first option wraps: up and left go to the last shown option. With one
                    // shown option, it points to itself.
                    optionView.navigation = new Navigation
                    {
                        selectOnUp = ShownOption(optionIndex, -1),
                        selectOnDown = ShownOption(optionIndex, 1),
                        selectOnLeft = ShownOption(optionIndex, -1),
                        selectOnRight = ShownOption(optionIndex, 1),
                        mode = Navigation.Mode.Explicit
                    };
                }
                else if (optionIndex == dialogueOptions.Length - 1)
                {
                    // The last option wraps down and right to the first shown option.
                    optionView.navigation = new Navigation
                    {
                        selectOnUp = ShownOption(optionIndex, -1),
                        selectOnDown = ShownOption(optionIndex, 1),
                        selectOnLeft = ShownOption(optionIndex, -1),
                        selectOnRight = ShownOption(optionIndex, 1),
                        mode = Navigation.Mode.Explicit
                    };
                }
                else
                {
                    optionView.navigation = new Navigation
                    {
                        selectOnUp = ShownOption(optionIndex, -1),
                        selectOnDown = ShownOption(optionIndex, 1),
                        selectOnLeft = ShownOption(optionIndex, -1),
                        selectOnRight = ShownOption(optionIndex, 1),
                        mode = Navigation.Mode.Explicit
                    };
                }

                // Only the first shown option gets initial selection; shownCount counts shown
                // options, not indices.
                if (shownCount == 0)
                {
                    // Gives this view UI focus, so keyboard or gamepad navigation starts here.
                    optionView.Select();
                }

                shownCount += 1;
            }

            // Rebuilds the layout now so the newly activated options are positioned this frame.
            Canvas.ForceUpdateCanvases();

            //set previous dialogue text
            if (currentLine != null)
            {
                // Text of the line shown just before these options, stored by the last RunLine or
                // InterruptLine.
                var prevText = currentLine.Text.Text;

                if (characterNameMode != CharacterNameMode.InText)
                {
                    // Off and InLabel modes show the bare text.
                    prevText = currentLine.TextWithoutCharacterName.Text;
                }
                else
                {
                    if (characters != null && characters.TryGetCharacter(currentLine.CharacterName, out var character))
                    {
                        // Uses the display name from Characters, as DisplayCurrentLine does.
                        prevText = $"{character.GetName()}: {currentLine.TextWithoutCharacterName.Text}";
                    }
                    else
                    {
                        prevText = currentLine.Text.Text;
                    }
                }

                if (removeLastLineTags)
                {
                    prevText = Utilities.Utilities.RemoveTags(prevText);
                }

                previousLineLabel?.gameObject.SetActive(true);
                previousLineLabel?.SetText(prevText);
            }
            else
            {
                // With no earlier line, the label is hidden.
                previousLineLabel?.gameObject.SetActive(false);
            }

            // Record that we're using it so that we can remove it if needed
            OnOptionSelected = onOptionSelected;
        }

        public override void DialogueComplete()
        {
            base.DialogueComplete();
            // Hides the panel with its animation once the dialogue ends.
            uiPanel.Hide();
            Debug.Log("dialogue complete");
        }

        /// <summary>
        /// Skips the typewriter to its end and reports completion at once; onLineFinished is not
        /// called here.
        /// </summary>
        public override void InterruptLine(LocalizedLine dialogueLine, Action onInterruptLineFinished)
        {
            currentLine = dialogueLine;

            if (useTypewriter)
            {
                typewriter?.SkipTypewriter();
            }

            //call finishedCallback for dialogue sequence
            onInterruptLineFinished();
        }

        /// <summary>
        /// Nothing is animated out, so dismissal completes immediately.
        /// </summary>
        public override void DismissLine(Action onDismissalComplete)
        {
            onDismissalComplete();
        }

        /// <summary>
        /// Example: with auto-advance and the typewriter on this gives typewriterHoldLineTime, 1
        /// second by default; with auto-advance off it is 0.
        /// </summary>
        public float HoldTime()
        {
            if (!useAutoAdvance)
            {
                return 0f;
            }

            if (!useTypewriter)
            {
                return holdLineTime;
            }

            return typewriterHoldLineTime;
        }

        /// <summary>
        /// A call while showingOptions is set is swallowed and clears the flag, so that event
        /// starts no auto-advance. With a toggle assigned, the toggle runs the countdown; otherwise
        /// this view's own coroutine does.
        /// </summary>
        public void OnLineShowed()
        {
            if (useAutoAdvance)
            {
                if (showingOptions)
                {
                    showingOptions = false;
                    return;
                }

                if (autoAdvanceToggle != null)
                {
                    if (autoAdvanceToggle.IsOn && !autoAdvanceToggle.Skipped)
                    {
                        autoAdvanceToggle.StartProgress(HoldTime());
                    }
                }
                else
                {
                    awaitingAutoAdvance = true;
                    autoAdvanceDelay = AutoAdvanceDelay();
                    StartCoroutine(autoAdvanceDelay);
                }
            }
        }

        /// <summary>
        /// Waits HoldTime seconds, then advances only if nothing advanced the line in the meantime.
        /// </summary>
        private IEnumerator AutoAdvanceDelay()
        {
            yield return new WaitForSeconds(HoldTime());
            if (awaitingAutoAdvance)
            {
                UserRequestedViewAdvancement();
            }
        }

        public void Continue()//called by continue button on text box
        {
            UserRequestedViewAdvancement();
        }

        public override void UserRequestedViewAdvancement()
        {
            // Cleared first so a running delay does not advance a second time.
            awaitingAutoAdvance = false;

            base.UserRequestedViewAdvancement();
            // Asks for an interrupt through requestInterrupt, then finishes the current line
            // through the stored callback.
            requestInterrupt?.Invoke();
            onLineFinished();
        }

        //input selected option for click/touch
        public void AutoSelectOption()
        {
            if (!ShowingOptions) return;
            SelectOption(currentOption);
        }

        /// <summary>
        /// Example: with optionCount 3 and currentOption 1, SelectOption() chooses view 1 and
        /// SelectOption(3) is ignored.
        /// </summary>
        public void SelectOption(int option = -1)
        {
            //if valid, select option
            if (option >= optionCount) return;

            //if invalid option index, use current selected
            if (option < 0) option = currentOption;
            // Selects through the option's view, as a click does; a hidden option's view is
            // inactive and is ignored.
            if (!optionViews[option].gameObject.activeSelf) return;
            // Goes through the view's own handler, so the event, delay and fade happen as they do
            // on a click.
            optionViews[option].OnOptionSelected(optionViews[option].Option);
        }

        public void SetCurrentOption(int option = -1)
        {
            // Indices at or above optionCount are ignored; lower values are stored as given.
            if (option >= optionCount) return;
            currentOption = option;
        }

        /// <summary>
        /// Falls back to the raw CharacterName and the label's own color when the name is not in
        /// Characters.
        /// </summary>
        public void DisplayCurrentLine()
        {
            if (currentLine != null)
            {
                var text = currentLine.TextWithoutCharacterName.Text;
                var characterName = currentLine.CharacterName;
                var characterColor = textBoxLabel.color;

                //convert characterName to displayed charactername
                if (characters != null && characters.TryGetCharacter(currentLine.CharacterName, out var character))
                {
                    characterName = character.GetName();
                    characterColor = character.color;
                }

                switch (characterNameMode)
                {
                    //inset character name in text box
                    case CharacterNameMode.InText:
                        // The chained assignment also changes characterName; for example, name
                        // "Guard" and text "Halt" give "Guard: Halt".
                        text = characterName += ": " + text;
                        break;

                    //set character name in label
                    case CharacterNameMode.InLabel:
                        // Without an assigned label, InLabel mode shows no name.
                        if (characterNameLabel != null)
                        {
                            characterNameLabel.SetText(characterName);
                            characterNameLabel.color = characterColor;
                        }
                        break;
                }

                ShowText(text);
            }
        }

        /// <summary>
        /// With the typewriter on, the text is passed to it to be typed out; otherwise the label is
        /// set at once.
        /// </summary>
        private void ShowText(string text)
        {
            if (useTypewriter)
            {
                typewriter?.ShowText(text);
            }
            else
            {
                textBoxLabel.SetText(text);
            }
        }
    }
}
