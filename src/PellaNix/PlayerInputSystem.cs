/*
 * Receives Input System action callbacks for one Player and turns them into calls on it. Attack,
 * roll and toggle target call the player at once when triggered. Move and run only store their
 * latest state in fields, and Update pushes that state to the player every frame.
 */
using UnityEngine;
using UnityEngine.InputSystem;
namespace PellaNix
{
    // Player Input using Input System
    [RequireComponent(typeof(Player))]
    public class PlayerInputSystem : MonoBehaviour
    {
        Player player;
        PlayerInput playerInput;

        Vector2 movementInput = Vector2.zero;
        bool run;

        private void Awake()
        {
            player = GetComponent<Player>();
            playerInput = GetComponent<PlayerInput>();
        }

        #region Movement
        /// <summary>
        /// The vector is kept until the next move callback arrives, so the same motion is applied
        /// every frame in between.
        /// </summary>
        public void OnMove(InputAction.CallbackContext context)
            => movementInput = context.ReadValue<Vector2>();

        public void OnAttack(InputAction.CallbackContext context)
        {
            if (context.action.triggered)
            {
                player.Action();
            }
        }
        public void OnRun(InputAction.CallbackContext context)
        {
            // Run stays on while the action remains performed and is cleared only when the action
            // is cancelled.
            if (context.performed) run = true;
            if(context.canceled) run = false;
        }
        public void OnRoll(InputAction.CallbackContext context)
        {
            if (context.action.triggered)
            {
                player.Roll();
            }
        }
        #endregion

        #region Combat
        public void OnToggleTarget(InputAction.CallbackContext context)
        {
            if (context.action.triggered)
            {
                player.ToggleTarget();
            }
        }
        #endregion

        #region Behaviour
        private void Start()
        {

        }

        void Update()
        {
            // Stick x maps to world x and stick y to world z, with y fixed at 0, so movement stays
            // on the ground plane.
            player.Move(new Vector3(movementInput.x, 0, movementInput.y));
            player.Run(run);
        }
        #endregion
    }
}
