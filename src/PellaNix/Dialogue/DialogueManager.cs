/*
 * Central dialogue controller built around a Yarn Spinner DialogueRunner on the same object, kept
 * as a static singleton that the static Yarn commands reach through _Instance. It starts dialogue
 * by node name and toggles a list of input objects, so a dialogue can be made unskippable. It
 * shows and hides the text box through a TweenPanel and runs full-screen fades through a second
 * TweenPanel whose canvas sorting it raises. Listeners added through AddDialogueEndListener run
 * once when the runner reports the dialogue complete, and the input objects are switched back on
 * after them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PellaNix.UI;
using PellaNix.Utilities;
using Yarn.Unity;

namespace PellaNix.Dialogue
{
    [RequireComponent(typeof(DialogueRunner))]
    [DefaultExecutionOrder(-20)]
    public class DialogueManager : MonoBehaviour
    {
        public static DialogueManager _Instance;

        public DialogueRunner runner { get; private set; }
        public Characters characters { get; private set; }
        public InMemoryVariableStorage storage { get; private set; }

        [SerializeField] TweenPanel fadePanel;

        [SerializeField] TextBoxView textBox;
        public TextBoxView TextBox => textBox;

        TweenPanel textBoxPanel;

        [SerializeField] List<GameObject> inputObjects;

        Canvas fadeCanvas;

        /// <summary>
        /// The first instance claims the singleton. Any later one destroys its whole GameObject, so
        /// only one manager's runner and panels are used.
        /// </summary>
        private void Awake()
        {
            if (!_Instance)
            {
                _Instance = this;

                runner = GetComponent<DialogueRunner>();
                characters = GetComponent<Characters>();
                storage = GetComponent<InMemoryVariableStorage>();

                if (fadePanel)
                {
                    fadeCanvas = fadePanel.GetComponent<Canvas>();
                }

                if (textBox)
                {
                    textBoxPanel = textBox.GetComponent<TweenPanel>();
                }
            }
            else Destroy(gameObject);
        }

        private void Start()
        {
            runner.onDialogueStart.AddListener(OnDialogueStarted);
            runner.onDialogueComplete.AddListener(OnDialogueEnded);

            fadePanel?.HideInstant();
        }

        System.Action onDialogueEnd = null;

        public void SetTextBoxPanel(TweenPanel tweenPanel)
        {
            textBoxPanel = tweenPanel;
        }

        /// <summary>
        /// Starts the fade-out above the text box and returns the fade duration, so callers can
        /// wait for it without tracking the coroutine.
        /// </summary>
        public float FadeOutOver()
        {
            StartCoroutine(FadeOut(overTextBox: true));
            return fadePanel.fadeTime;
        }

        public float FadeInOver()
        {
            StartCoroutine(FadeIn(overTextBox: true));
            return fadePanel.fadeTime;
        }

        /// <summary>
        /// Chains three delays. With fadeTime 0.5 and outTime 1, onFadeOut runs at 0.5 s, the
        /// fade-in starts at 1.5 s and onFadeIn runs at 2 s.
        /// </summary>
        public void FadeOutIn(float outTime, System.Action onFadeOut = null, System.Action onFadeIn = null)
        {
            float fadeTime = FadeOutOver();
            Utilities.Utilities.Delay(fadeTime, delegate
            {
                onFadeOut?.Invoke();
                Utilities.Utilities.Delay(outTime, delegate
                {
                    fadeTime = FadeInOver();
                    Utilities.Utilities.Delay(fadeTime, delegate
                    {
                        onFadeIn?.Invoke();
                    });
                });
            });
        }

        public void ShowTextBoxContainer(bool show, bool instant = false)
        {
            // A tweenTime of 0 is passed on every show and hide of the text box.
            textBoxPanel.Show(show, instant, false, tweenTime: 0);
        }

        public void EnableInputObjects(bool enable)
        {
            foreach (var item in inputObjects)
            {
                item.SetActive(enable);
            }
        }

        /// <summary>
        /// Registered as a Yarn command. Because it returns IEnumerator, the dialogue waits for it,
        /// with the input objects off for the given number of seconds.
        /// </summary>
        [YarnCommand("inputWait")]
        public static IEnumerator InputWait(float time)
        {
            _Instance.EnableInputObjects(false);
            yield return new WaitForSeconds(time);
            _Instance.EnableInputObjects(true);
        }

        [YarnCommand("showTextBox")]
        public static void ShowTextBox(bool show = true)
        {
            _Instance.ShowTextBoxContainer(show);
        }

        /// <summary>
        /// overTextBox selects sorting order 3 instead of 0, and overrideSorting is set so the
        /// canvas uses its own order. The coroutine yields for the panel's fadeTime, so a Yarn
        /// script pauses until the fade ends. It ends at once when there is no manager or fade
        /// panel.
        /// </summary>
        [YarnCommand("FadeOut")]
        public static IEnumerator FadeOut(bool overTextBox = false, bool hideTextBoxOnFade = false)
        {
            if (_Instance && _Instance.fadePanel)
            {
                if (_Instance.fadeCanvas)
                {
                    _Instance.fadeCanvas.overrideSorting = true;
                    _Instance.fadeCanvas.sortingOrder = overTextBox? 3 : 0 ;
                }
                _Instance.fadePanel.mode = TweenPanel.Mode.Fade;
                _Instance.fadePanel.Show();

                if (hideTextBoxOnFade)
                    _Instance.ShowTextBoxContainer(false);

                yield return new WaitForSeconds(_Instance.fadePanel.fadeTime);
            }
            yield break;
        }

        /// <summary>
        /// Mirrors FadeOut: it hides the fade panel and, by default, shows the text box again.
        /// </summary>
        [YarnCommand("FadeIn")]
        public static IEnumerator FadeIn(bool overTextBox = false, bool showTextBoxOnFade = true)
        {
            if (_Instance && _Instance.fadePanel)
            {
                if (_Instance.fadeCanvas)
                {
                    _Instance.fadeCanvas.overrideSorting = true;
                    _Instance.fadeCanvas.sortingOrder = overTextBox ? 3 : 0;
                }
                _Instance.fadePanel.mode = TweenPanel.Mode.Fade;
                _Instance.fadePanel.Hide();

                if (showTextBoxOnFade)
                    _Instance.ShowTextBoxContainer(true);

                yield return new WaitForSeconds(_Instance.fadePanel.fadeTime);
            }
            yield break;
        }

        /// <summary>
        /// Ignored while a dialogue runs or when the node doesn't exist. The input objects are
        /// switched on first, so this dialogue can be skipped.
        /// </summary>
        public void StartDialogue(string node)
        {
            if (!runner.IsDialogueRunning && runner.NodeExists(node))
            {
                EnableInputObjects(true);
                runner.StartDialogue(node);
            }
        }

        /// <summary>
        /// Stops any running dialogue before starting and leaves the input objects as they are.
        /// </summary>
        public void ForceStartDialogue(string node)
        {
            if (!runner.NodeExists(node)) return;
            if (runner.IsDialogueRunning) runner.Stop();
            runner.StartDialogue(node);
        }

        public void ForceAdvanceDialogue()
        {
            if(runner.IsDialogueRunning)
                textBox.UserRequestedViewAdvancement();
        }

        public void ForceSelectOptions(int option = -1)
        {
            if (textBox.ShowingOptions)
            {
                textBox.SelectOption(option);
            }
        }

        /// <summary>
        /// Same guards as StartDialogue, but with the input objects off; OnDialogueEnded turns them
        /// back on.
        /// </summary>
        public void StartUnskippableDialogue(string node)
        {
            if (!runner.IsDialogueRunning && runner.NodeExists(node))
            {
                EnableInputObjects(false);
                runner.StartDialogue(node);
            }
        }

        public void AddDialogueEndListener(System.Action action)
        {
            onDialogueEnd += action;
        }

        private void OnDialogueStarted()
        {
            Debug.Log("Dialogue started");
        }

        private void OnDialogueEnded()
        {
            // Cleared before invoking, so each listener fires for one dialogue only and a listener
            // added while they run waits for the next end.
            var listeners = onDialogueEnd;
            onDialogueEnd = null;
            listeners?.Invoke();

            Debug.Log("Dialogue ended");
            EnableInputObjects(true);
        }
    }
}
