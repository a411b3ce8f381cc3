/*
 * Relays calls that arrive on this object to the Player on it or a parent: throwing, showing or
 * hiding the hand balloon, swapping portraits through the player's UI, and playing footstep
 * sounds.
 */
using UnityEngine;
using PellaNix.Audio;
namespace PellaNix.Animation
{
    // Handle Callbacks from Animation Sequences
    public class PlayerAnimation : AnimatorFunctions
    {
        Player player;

        public override void Awake()
        {
            // The Player is looked up once here, and every relay below uses it, so this object
            // must sit on or under a Player.
            player = GetComponentInParent<Player>();
        }

        public void ExecuteThrow() => player.ExecuteThrow();

        public void ShowBalloon() => player.ShowHandBalloon(true);

        public void HideBalloon() => player.ShowHandBalloon(false);

        public void ShowIdlePortrait()
            => player.UI.SetPortrait(player.Portraits.Idle);

        public void ShowHitPortrait()
            => player.UI.SetPortrait(player.Portraits.Hit);

        public void ShowHurtPortrait()
            => player.UI.SetPortrait(player.Portraits.Hurt);

        public void PlayStep()
        {
            // The int overload excludes its upper bound, so i runs from 1 to 4 and the clip is one
            // of step1 through step4.
            var i = Random.Range(1, 5);
            SoundManager._Instance.PlaySFX("step" + i);
        }
    }
}
