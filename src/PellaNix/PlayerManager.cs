/*
 * Keeps a single instance in a static field and logs each player that the PlayerInputManager on
 * this object reports as joining.
 */
using UnityEngine;
using UnityEngine.InputSystem;
namespace PellaNix
{
    public class PlayerManager : MonoBehaviour
    {
        public static PlayerManager _Instance;

        PlayerInputManager manager;
        private void Awake()
        {
            // A duplicate destroys its whole GameObject. Destroy takes effect later, so the
            // GetComponent below still runs in this Awake.
            if (_Instance == null) { _Instance = this; } else { Destroy(gameObject); }

            manager = GetComponent<PlayerInputManager>();
        }


        public void OnPlayerJoined(PlayerInput player)
        {
            // devices[0] is the first device paired with the joining PlayerInput.
            Debug.Log($"Joined {player.playerIndex} - {player.devices[0].displayName}");
            Debug.Log($"Player Count {manager.playerCount}/{manager.maxPlayerCount}");
        }

        private void Start()
        {

        }

        private void Update()
        {

        }
    }
}
