/*
 * One entry of a dialogue log: sender and message labels on an Image background, with one colour
 * applied to the background or the labels depending on colorMode. Awake records the inspector
 * colours as defaults. Each SetColor call restores those defaults before tinting, so only the
 * parts the mode names carry the colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PellaNix.Dialogue
{
    [RequireComponent(typeof(Image))]
    public class LogMessage : MonoBehaviour
    {
        public ColorMode colorMode = ColorMode.Background;

        [SerializeField] private TMP_Text senderLabel;
        [SerializeField] private TMP_Text messageLabel;

        private Image background;

        private Color defaultBackgroundColor = Color.white;
        private Color defaultTextColor = Color.black;
        private Color defaultSenderColor = Color.black;

        public enum ColorMode { None, Background, Sender, SenderMessage, Message }

        private void Awake()
        {
            background = GetComponent<Image>();
            defaultBackgroundColor = background.color;
            defaultTextColor = messageLabel.color;
            defaultSenderColor = senderLabel.color;
        }

        public void Setup(string message, string sender = null, Color color = default)
        {
            // A null sender hides its label, while an empty string still shows it.
            senderLabel.gameObject.SetActive(sender != null);
            if (sender != null)
                senderLabel.SetText(sender);
            // Color's default is transparent black (0,0,0,0), so passing that value leaves the
            // current colours untouched instead of tinting.
            if (color != (default))
                SetColor(color);

            messageLabel.SetText(message);
        }

        public string GetText()
        {
            return messageLabel.text;
        }

        private void SetColor(Color color)
        {
            background.color = defaultBackgroundColor;
            senderLabel.color = defaultSenderColor;
            messageLabel.color = defaultTextColor;

            switch (colorMode)
            {
                case ColorMode.Sender:
                case ColorMode.SenderMessage:
                case ColorMode.Message:
                    // SenderMessage passes both tests, so both labels take the colour.
                    if (colorMode is ColorMode.Sender or ColorMode.SenderMessage)
                        senderLabel.color = color;
                    if (colorMode is ColorMode.Message or ColorMode.SenderMessage)
                        messageLabel.color = color;
                    break;
                case ColorMode.Background:
                    background.color = color;
                    break;
                case ColorMode.None:
                    break;
            }
        }
    }
}
