/*
 * Shows and hides a UI panel with DOTween, either by fading its CanvasGroup alpha or by sliding
 * its anchored position between two points. Each Show call kills the previous tween before it
 * starts a new one, so the last call wins. Visibility events come from UIPanel in a fixed order.
 * PrepareTween runs first, EventCallbacks fires when the movement actually starts, and
 * CompleteTween runs when it ends. The instant path runs all three at once.
 */
using DG.Tweening;
using PellaNix.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace PellaNix.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class TweenPanel : UIPanel
    {
        public Mode mode = Mode.Fade;

        public RectTransform rectTransform { get; private set; }
        
        public Ease ease = Ease.Linear;

        public float fadeTime = 0.25f;
        
        //Slide Mode Parameters
        public Vector3 slideShowPosition;
        public Vector3 slideHidePosition;
        public float slideTime = 1f;
        
        private Tween tween;

        public override void Awake()
        {
            base.Awake();
            rectTransform = GetComponent<RectTransform>();
        }

        public override void Show(bool show = true, bool instant = false, bool callEvents = true, float tweenTime = -1, float delay = 0)
        {
            // A negative tweenTime means fadeTime is used; Slide mode ignores tweenTime and always
            // uses slideTime. For example, Show(true) in Fade mode fades over 0.25 s.
            if (tweenTime < 0) tweenTime = fadeTime;
            
            // Passes false so no events fire here; the start events are raised below through
            // EventCallbacks, after any delay.
            PrepareTween(show, false); // animation starts
            // Killing the running tween skips its OnComplete, so a hide interrupted by a show
            // never completes as hidden.
            tween?.Kill();
            
            switch (mode)
            {
                case Mode.Fade:
                    
                    if (instant)
                    {
                        if(callEvents) EventCallbacks(show, true);
                        // The instant path ignores delay and sets the final alpha straight away.
                        canvasGroup.alpha = show ? 1 : 0;
                        CompleteTween(show, callEvents);
                    }
                    else
                    {
                        tween = canvasGroup
                            .DOFade(show ? 1 : 0, tweenTime)
                            .SetEase(ease)
                            .SetDelay(delay)
                            .OnStart(() =>
                            {
                                if(callEvents) EventCallbacks(show, true);
                            })
                            .OnComplete(() =>
                            {
                                CompleteTween(show, callEvents);
                            });
                    }
                    break;
                
                case Mode.Slide:

                    if (instant)
                    {
                        if(callEvents) EventCallbacks(show, true);
                        // anchoredPosition is a Vector2, so the z values of the slide positions
                        // are dropped.
                        rectTransform.anchoredPosition = show ? slideShowPosition : slideHidePosition;
                        CompleteTween(show, callEvents);
                    }
                    else
                    {
                        tween = rectTransform
                            .DOAnchorPos(show ? slideShowPosition : slideHidePosition, slideTime)
                            .SetEase(ease)
                            .SetDelay(delay)
                            .OnStart(() =>
                            {
                                if(callEvents) EventCallbacks(show, true);
                            })
                            .OnComplete(() =>
                            {
                                CompleteTween(show, callEvents);
                            });
                    }
                    break;
            }
        }
        
        public override bool CheckComponents()
        {
            if (!rectTransform)
                rectTransform = GetComponent<RectTransform>();

            return base.CheckComponents() && rectTransform != null;
        }

        public enum Mode
        {
            Fade,
            Slide
        }
    }
}
