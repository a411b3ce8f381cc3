/*
 * Fills an image from 0 to 1 over the hold time that the parent TextBoxView reports, using a
 * DOTween float tween that writes each value to fillAmount. ResetFill kills that tween and empties
 * the image. Both methods do nothing unless the parent view and the image are set.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PellaNix.Dialogue
{
    public class AutoFill : MonoBehaviour
    {
        [SerializeField] private Image fillImage;

        TextBoxView textBoxView;
        private Tween fillTween;

        private void Awake()
        {
            textBoxView = GetComponentInParent<TextBoxView>();
        }

        public void StartFill()
        {
            if (textBoxView && fillImage)
            {
                fillTween = DOVirtual.Float(0, 1, textBoxView.HoldTime(), delegate (float f)
                {
                    fillImage.fillAmount = f;
                });
            }
        }

        public void ResetFill()
        {
            if (textBoxView && fillImage)
            {
                fillTween.Kill();
                fillImage.fillAmount = 0;
            }
        }
    }
}
