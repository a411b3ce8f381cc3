using UnityEngine;

namespace TORTALIN.Transitions
{
    // An animator based transition 
    // Transitions account for 3 main stages:
    // 1. Transition manages to start the transition effect.
    // 2. Transition effect ends and a screen is covered by the transition.
    //      - during this time : the scene change takes place.
    // 3. The transition has changed to the new scene and reveals the screen.

    [RequireComponent(typeof(Animator))]
    public class AnimatedTransition : MonoBehaviour
    {
        private Animator animator;

        // The animator must be attached to a gameobject that stays in the scene 
        // if the animation object is destroyed the transition manager will not
        // be able to finish transition tasks and will lock all future transitions

        private void Awake()
        {
            // RequireComponent ensures this finds an Animator.
            animator = GetComponent<Animator>(); // Ensure an animator is included with the script.
        }


        // Is called by an animation event at the end of the animation.
        public void OnTransitionEnter()
        {
            // Fires once the screen is covered, so the new scene loads while hidden.
            TransitionManager._instance.CompleteSceneLoad();
        }
        /// <summary>
        /// Expected as an animation event when the reveal finishes; if it never fires, the scene
        /// change never completes.
        /// </summary>
        public void OnTransitionExit()
        {
            TransitionManager._instance.CompleteSceneChange();
        }
    }
}
