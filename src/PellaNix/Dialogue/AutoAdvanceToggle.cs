/*
 * Drives an auto-advance indicator: a toggle whose on/off state can be kept in PlayerPrefs, and a
 * progress image that a DOTween tween fills linearly over a given time. StartProgress runs the
 * fill. When the fill finishes and Skipped is false, it raises onProgressCompleted and resets the
 * image. Reset and Skip both kill the tween without completing it and empty the image; they differ
 * only in the Skipped flag they leave behind. OnToggle handles the player's input: switching off
 * mid-fill resets, and switching on while the typewriter isn't showing text restarts the fill with
 * the last duration used.
 */
using DG.Tweening;
using Febucci.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PellaNix.Dialogue
{
    [RequireComponent(typeof(Toggle))]
    public class AutoAdvanceToggle : MonoBehaviour
    {
        [SerializeField] private Image progressImage = null;
        [SerializeField] private TypewriterByCharacter typewriter = null;

        [SerializeField] private bool saveState = true;

        private Tween tween;
        private Toggle toggle;
        private float previousTime;
        public bool Skipped { get; private set; }
        public bool IsOn => toggle.isOn;
        public UnityEvent onProgressCompleted;
        public bool InProgress { get; private set; }

        private const string SAVE_STATE_KEY = "autoAdvanceOn";

        private void Awake()
        {
            toggle = GetComponent<Toggle>();
        }

        private void Start()
        {
            if (saveState)
                toggle.SetIsOnWithoutNotify(PlayerPrefs.GetInt(SAVE_STATE_KEY, 0) == 0 ? false : true);
        }

        public void Reset()
        {
            if (tween is not null)
                tween.Kill(false);

            progressImage.fillAmount = 0;
            Skipped = false;
        }

        public void Skip()
        {
            if (tween is not null)
                tween.Kill(false);

            progressImage.fillAmount = 0;
            Skipped = true;
        }

        public void StartProgress(float time)
        {
            previousTime = time;
            InProgress = true;

            tween = progressImage.DOFillAmount(1, time).SetEase(Ease.Linear).OnComplete(() =>
            {
                if (Skipped == false)
                {
                    InProgress = false;
                    onProgressCompleted?.Invoke();
                    Reset();
                }
            }
            );
        }

        public void SaveState(bool state)
        {
            if(saveState)
                PlayerPrefs.SetInt(SAVE_STATE_KEY, state ? 1 : 0);
        }

        public void OnToggle(bool on)
        {
            if (InProgress && !on)
            {
                Reset();
                return;
            }
            else if (on && !typewriter.isShowingText)
            {
                StartProgress(previousTime);
            }
        }
    }
}
