/*
 * Polls the legacy Input Manager every frame and drives the same Player calls as the Input System
 * handler. The button names come from serialized fields that the inspector can change.
 */
using UnityEngine;
namespace PellaNix
{
    [RequireComponent(typeof(Player))]
    public class PlayerInput_Demo : MonoBehaviour
    {
        Player player;

        [SerializeField] string attackButton = "Attack";

        [SerializeField] string rollButton = "Roll";

        [SerializeField] string runButton = "Run";
        [SerializeField] string targetButton = "Target";

        private void Awake()
        {
            player = GetComponent<Player>();
        }

        #region Behaviours
        private void Update()
        {
            MovementInput();
            CombatInput();
        }

        void MovementInput()
        {
            if (Input.GetButtonDown(rollButton))
            {
                player.Roll();
                // A roll press ends this frame's movement handling early, so neither Run nor Move
                // is called on that frame.
                return;
            }
            // Raw axes skip input smoothing, and y stays 0 so the direction lies on the ground
            // plane.
            var direction = new Vector3 { x = Input.GetAxisRaw("Horizontal"), z = Input.GetAxisRaw("Vertical") };
            player.Run(Input.GetButton(runButton));
            player.Move(direction);
        }

        void CombatInput()
        {
            if (Input.GetButtonDown(attackButton))
            {
                player.Action();
            }
            // Attack and target are checked separately, so both can fire in the same frame.
            if (Input.GetButtonDown(targetButton))
            {
                player.ToggleTarget();
            }
        }
        #endregion
    }
}
