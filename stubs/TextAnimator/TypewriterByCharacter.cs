// Stand-in for Text Animator (Febucci.UI.TypewriterByCharacter): reveals a label's text a character at a time.
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Febucci.UI
{
    /// <summary>
    /// Sits on the text label. ShowText puts the text in the label, then each frame reveals
    /// characters, one every waitForNormalChars / speed seconds.
    /// </summary>
    public class TypewriterByCharacter : MonoBehaviour
    {
        public float waitForNormalChars = 0.03f;
        public UnityEvent onTypewriterStart = new UnityEvent();
        public UnityEvent<char> onCharacterVisible = new UnityEvent<char>();
        public UnityEvent onTextShowed = new UnityEvent();

        string text = "";
        float speed = 1f, timer;

        public bool isShowingText { get; private set; }
        /// <summary>How many characters of the text are visible.</summary>
        public int VisibleCharacters { get; private set; }

        public void SetTypewriterSpeed(float value)
        {
            speed = value;
        }

        /// <summary>Empty text shows nothing and raises no events.</summary>
        public void ShowText(string value)
        {
            text = value ?? "";
            GetComponent<TMP_Text>().SetText(text);
            VisibleCharacters = 0;
            timer = 0;
            isShowingText = text.Length > 0;
            if (isShowingText) onTypewriterStart.Invoke();
        }

        /// <summary>Shows the rest at once; raises onTextShowed only when text was being shown.</summary>
        public void SkipTypewriter()
        {
            if (!isShowingText) return;
            VisibleCharacters = text.Length;
            Finish();
        }

        void Finish()
        {
            isShowingText = false;
            onTextShowed.Invoke();
        }

        void Update()
        {
            if (!isShowingText) return;
            timer += Time.deltaTime;
            float wait = waitForNormalChars / Mathf.Max(speed, 0.0001f);
            while (isShowingText && VisibleCharacters < text.Length && timer >= wait)
            {
                timer -= wait;
                onCharacterVisible.Invoke(text[VisibleCharacters++]);
            }
            if (isShowingText && VisibleCharacters >= text.Length) Finish();
        }
    }
}
