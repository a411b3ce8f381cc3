/*
 * Shows and hides a UI panel through Animator triggers instead of tweens. Show sets the "speed"
 * parameter and fires a show or hide trigger, with an "Instant" suffix when asked. The transition
 * is finished by OnShowComplete and OnHideComplete, which must be called from outside, for example
 * by animation events.
 */
using DG.Tweening;
using PellaNix.Utilities;
using UnityEngine;

namespace PellaNix.UI
{
    [RequireComponent(typeof(Animator))]
    public class AnimPanel : UIPanel
    {
        private Animator animator;

        public float animationSpeed = 1f;
        public bool defaultVisible = false;
        
        public override void Awake()
        {
            base.Awake();

            animator = GetComponent<Animator>();
            
            if(defaultVisible) ShowInstant();
        }

        public override void Show(bool show = true, bool instant = false, bool callEvents = true, float tweenTime = -1, float delay = 0)
        {
            PrepareTween(show, callEvents);
            
            animator.SetFloat("speed", animationSpeed);
            // Show with instant true fires "showInstant", and a normal hide fires "hide";
            // tweenTime and delay are ignored here.
            animator.SetTrigger((show ? "show" : "hide") +
                                (instant? "Instant" : ""));
        }

        public void OnShowComplete()
        {
            CompleteTween(true, true);
        }

        public void OnHideComplete()
        {
            CompleteTween(false, true);
        }

        public override bool CheckComponents()
        {
            if (!animator)
                animator = GetComponent<Animator>();
            return base.CheckComponents() && animator != null;
        }
    }
}
