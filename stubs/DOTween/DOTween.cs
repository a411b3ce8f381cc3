// Stand-in for DOTween: tweens advance on Engine.TweenStep and write the real value each frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>OutQuad is the ease a tween takes when none is set.</summary>
    public enum Ease
    {
        /// <summary>
        /// Only these two eases exist in this stub, unlike DOTween's Ease, which has many more
        /// curves.
        /// </summary>
        Linear,
        OutQuad
    }

    /// <summary>
    /// A running tween. Its start value is read when it begins (after its delay); each frame it
    /// writes the eased progress through apply until it completes.
    /// </summary>
    public class Tween
    {
        static readonly List<Tween> running = new List<Tween>();

        internal object target;
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal Func<Action<float>> begin;
        internal Action<float> apply;
        internal TweenCallback onStart, onComplete;
        internal bool started;
        internal bool active = true;

        static Tween()
        {
            Engine.TweenStep += StepAll;
            Engine.Resetting += running.Clear;
        }

        internal Tween(object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            running.Add(this);
        }

        static void StepAll()
        {
            foreach (var t in running.ToArray())
            {
                if (!t.active) continue;
                if (t.target is UnityEngine.Object o && !o) t.active = false;
                else t.Advance(Time.deltaTime);
            }
            running.RemoveAll(t => !t.active);
        }

        void Advance(float dt)
        {
            elapsed += dt;
            if (elapsed < delay - 1e-4f) return;
            if (!started)
            {
                started = true;
                apply = begin();
                onStart?.Invoke();
                if (!active) return;
            }
            float p = elapsed - delay >= duration - 1e-4f ? 1 : Mathf.Clamp01((elapsed - delay) / duration);
            apply(Eased(p));
            if (p >= 1 && active) Finish();
        }

        float Eased(float p) => ease == Ease.Linear ? p : 1 - (1 - p) * (1 - p);

        internal void Finish()
        {
            active = false;
            onComplete?.Invoke();
        }

        internal void Complete()
        {
            if (!started)
            {
                started = true;
                apply = begin();
                onStart?.Invoke();
            }
            apply(1);
            Finish();
        }

        internal static int KillTarget(object target, bool complete)
        {
            int n = 0;
            foreach (var t in running.ToArray())
            {
                if (!t.active || !ReferenceEquals(t.target, target)) continue;
                t.Kill(complete);
                n++;
            }
            return n;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete it first jumps to the end and fires OnComplete. Safe on null.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active) return;
            if (complete) t.Complete();
            t.active = false;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        static Tween To(object target, Func<float> get, Action<float> set, float end, float duration)
        {
            return new Tween(target, duration, () =>
            {
                float from = get();
                return p => set(from + (end - from) * p);
            });
        }

        public static Tween DOFade(this CanvasGroup g, float endValue, float duration)
            => To(g, () => g.alpha, v => g.alpha = v, endValue, duration);

        public static Tween DOFade(this AudioSource s, float endValue, float duration)
            => To(s, () => s.volume, v => s.volume = v, endValue, duration);

        public static Tween DOFillAmount(this Image i, float endValue, float duration)
            => To(i, () => i.fillAmount, v => i.fillAmount = v, endValue, duration);

        public static Tween DOScale(this Transform t, Vector3 endValue, float duration)
        {
            return new Tween(t, duration, () =>
            {
                Vector3 from = t.localScale;
                return p => t.localScale = from + (endValue - from) * p;
            });
        }

        public static Tween DOAnchorPos(this RectTransform t, Vector2 endValue, float duration)
        {
            return new Tween(t, duration, () =>
            {
                Vector2 from = t.anchoredPosition;
                return p => t.anchoredPosition = from + (endValue - from) * p;
            });
        }

        /// <summary>Kills the tweens started on this target; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => Tween.KillTarget(target, complete);
    }

    public static class DOVirtual
    {
        public static Tween Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return new Tween(null, duration, () => p => onVirtualUpdate(from + (to - from) * p));
        }
    }
}
