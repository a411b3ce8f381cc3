/*
 * Collects small helpers: delayed callbacks, copying a transform's pose, string and integer-range
 * checks, and UI fading and scrolling. Delay is the only helper with shared state. It needs the
 * static mono set before its first call, and each delayed action runs as a coroutine of that
 * component.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PellaNix.Utilities
{
    /// <summary>
    /// Shared helpers. Delay runs its coroutines on mono, which UtilityManager sets in its Awake.
    /// </summary>
    public static class Utilities
    {
        public static MonoBehaviour mono;

        public enum RangeInclusive
        {
            Both,
            OnlyMin,
            OnlyMax,
            None
        }

        public static void Delay(float seconds, Action action)
        {
            // The coroutine belongs to mono, so it stops if that component's object is disabled or
            // destroyed before the wait ends.
            mono.StartCoroutine(DelayRoutine(seconds, action));
        }

        private static IEnumerator DelayRoutine(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            // A null action is allowed and only waits.
            action?.Invoke();
        }

        public static void PlaceAt(Transform target, Transform at)
        {
            target.position = at.position;
            target.rotation = at.rotation;
        }

        public static bool IsEmpty(this string text) => string.IsNullOrEmpty(text);

        /// <summary>
        /// OnlyMin includes min and excludes max: min &lt;= value &lt; max.
        /// </summary>
        public static bool InRange(this int value, int min, int max, RangeInclusive inclusive = RangeInclusive.Both)
        {
            // For example, 5.InRange(0, 5) is true, 5.InRange(0, 5, OnlyMin) is false, and None
            // tests 0 < value < 5.
            bool minIncluded = inclusive == RangeInclusive.Both || inclusive == RangeInclusive.OnlyMin;
            bool maxIncluded = inclusive == RangeInclusive.Both || inclusive == RangeInclusive.OnlyMax;
            return (minIncluded ? value >= min : value > min) && (maxIncluded ? value <= max : value < max);
        }

        /// <summary>
        /// Strips rich-text tags such as &lt;b&gt; or &lt;color=#ff0000&gt;.
        /// </summary>
        public static string RemoveTags(string text) => Regex.Replace(text, "<[^<>]+>", string.Empty);

        public static void Fade(this CanvasGroup canvasGroup, bool show, bool stopTween, float fadeTime, Action onComplete = null)
        {
            if (stopTween)
            {
                // Killing first keeps an earlier fade on the same group from writing alpha
                // alongside the new one.
                canvasGroup.DOKill();
            }
            canvasGroup.DOFade(show ? 1 : 0, fadeTime).OnComplete(() => onComplete?.Invoke());
        }

        public static void ScrollToBottom(this ScrollRect scrollRect)
        {
            // The forced canvas update makes newly added content count before scrolling, and 0 is
            // the bottom of the vertical range.
            Canvas.ForceUpdateCanvases();
            scrollRect.verticalNormalizedPosition = 0;
        }
    }
}
