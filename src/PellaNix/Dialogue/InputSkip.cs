/*
 * Manages the skip and continue buttons of a dialogue view: during a line only skip is enabled,
 * and after it only continue. While a dialogue runs, pressing the named input button clicks
 * whichever of the two is active, checking skip first. The runner comes from a parent, or from the
 * DialogueManager singleton in Start when no parent has one.
 */
using UnityEngine;
using UnityEngine.UI;
using Yarn.Unity;

namespace PellaNix.Dialogue
{
    public class InputSkip : MonoBehaviour
    {
        [SerializeField] private bool readButtonInputs = true;
        DialogueRunner runner;
        [SerializeField] string skipButtonName = null;

        public FlowControlButton Skip;
        public FlowControlButton Continue;

        [System.Serializable]
        public class FlowControlButton
        {
            public Button button;
            public bool disableObject = true;

            /// <summary>
            /// With disableObject, the button's GameObject follows enable. Without it, disabling
            /// only makes the button non-interactable and the object stays active.
            /// </summary>
            public void Enable(bool enable = true)
            {
                button.interactable = enable;
                if (disableObject)
                {
                    button.gameObject.SetActive(enable);
                }
                else if (enable)
                {
                    button.gameObject.SetActive(true);
                }
            }

            /// <summary>
            /// Deactivates the object even when disableObject is false, which Enable(false) never
            /// does.
            /// </summary>
            public void ForceDisable()
            {
                button.gameObject.SetActive(false);
            }

            public void Invoke()
            {
                button.onClick.Invoke();
            }

            /// <summary>
            /// Matches Enable: the active flag is read when objects are toggled, and interactable
            /// is read otherwise.
            /// </summary>
            public bool IsActive => (disableObject) ? button.gameObject.activeSelf : button.interactable;
        }

        private void Awake()
        {
            runner = GetComponentInParent<DialogueRunner>();
        }

        private void Start()
        {
            if (runner == null)
            {
                runner = DialogueManager._Instance.runner;
            }
        }

        public void SetReadButtonInputs(bool enabled)
        {
            readButtonInputs = enabled;
        }

        private void Update()
        {
            // An empty skipButtonName turns the input shortcut off.
            if (readButtonInputs && runner.IsDialogueRunning && !string.IsNullOrEmpty(skipButtonName))
            {
                if (Input.GetButtonDown(skipButtonName))
                {
                    if (Skip.IsActive)
                        Skip.Invoke();
                    else if (Continue.IsActive)
                        Continue.Invoke();
                }
            }
        }

        public void EnableContinue(bool enable = true)
        {
            Continue.Enable(enable);
        }

        public void EnableSkip(bool enable = true)
        {
            Skip.Enable(enable);
        }

        public void ForceDisableContinue()
        {
            Continue.ForceDisable();
        }

        public void ForceDisableSkip()
        {
            Skip.ForceDisable();
        }

        public void OnLineStarted()
        {
            EnableContinue(false);
            EnableSkip(true);
        }

        public void OnLineCompleted()
        {
            EnableContinue(true);
            EnableSkip(false);
        }
    }
}
