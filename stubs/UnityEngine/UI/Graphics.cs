// Stand-in for Unity UI's graphics (Graphic, Image, RawImage): they keep colour, sprite, fill and texture.
using DG.Tweening;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        [System.NonSerialized] Tween fade;

        public virtual Color color { get; set; } = Color.white;

        /// <summary>Host side: the canvas renderer's tint that CrossFadeColor fades to (white until then).</summary>
        public Color tint { get; private set; } = Color.white;

        /// <summary>Fades the tint linearly to targetColor over duration (at once when duration is 0).</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            if (!useAlpha) targetColor.a = tint.a;
            fade.Kill();
            if (duration <= 0f)
            {
                tint = targetColor;
                return;
            }
            fade = new Tween(this, duration, () =>
            {
                Color from = tint;
                return p => tint = Color.Lerp(from, targetColor, p);
            }).SetEase(Ease.Linear);
        }
    }

    public class Image : Graphic
    {
        float fill = 1f;

        public Sprite sprite;

        public float fillAmount
        {
            get => fill;
            set => fill = Mathf.Clamp01(value);
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }
}
