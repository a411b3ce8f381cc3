// Stand-in for Unity's Input System package: PlayerInputManager, PlayerInput (Invoke Unity Events), InputAction, InputDevice.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        public string displayName { get; }

        public InputDevice(string displayName) => this.displayName = displayName;
    }

    public class InputAction
    {
        public string name { get; }
        int performedFrame = -1;

        public InputAction(string name) => this.name = name;

        /// <summary>True in the frame the action was performed.</summary>
        public bool triggered => performedFrame == Time.frameCount;

        internal void Raise(UnityEvent<CallbackContext> wired, int phase, object value)
        {
            if (phase == CallbackContext.Performed) performedFrame = Time.frameCount;
            wired?.Invoke(new CallbackContext(this, phase, value));
        }

        public struct CallbackContext
        {
            internal const int Started = 1, Performed = 2, Canceled = 3;
            readonly int phase;
            readonly object value;

            internal CallbackContext(InputAction action, int phase, object value)
            {
                this.action = action;
                this.phase = phase;
                this.value = value;
            }

            public InputAction action { get; }
            public bool performed => phase == Performed;
            public bool canceled => phase == Canceled;

            public T ReadValue<T>() where T : struct => value is T v ? v : default;
        }
    }

    /// <summary>A player's input; each action's event calls the methods wired to it, as the Invoke Unity Events behaviour does.</summary>
    public class PlayerInput : MonoBehaviour
    {
        [Serializable]
        public class ActionEvent : UnityEvent<InputAction.CallbackContext>
        {
            public string actionName;
        }

        public List<ActionEvent> actionEvents = new List<ActionEvent>();
        public List<InputDevice> devices = new List<InputDevice>();
        public int playerIndex { get; internal set; } = -1;

        [NonSerialized] Dictionary<string, InputAction> actions;
        [NonSerialized] HashSet<string> inProgress;

        /// <summary>Host side: the event of the named action, where methods are wired.</summary>
        public ActionEvent Event(string action)
        {
            var e = actionEvents.Find(a => a.actionName == action);
            if (e == null) actionEvents.Add(e = new ActionEvent { actionName = action });
            return e;
        }

        /// <summary>Host side: the device performs the action with this value (started first when it was idle).</summary>
        public void Perform(string action, object value = null)
        {
            if (Progress.Add(action)) Action(action).Raise(Event(action), InputAction.CallbackContext.Started, value);
            Action(action).Raise(Event(action), InputAction.CallbackContext.Performed, value);
        }

        /// <summary>Host side: the device lets go of the action; the value reads as default.</summary>
        public void Cancel(string action)
        {
            Progress.Remove(action);
            Action(action).Raise(Event(action), InputAction.CallbackContext.Canceled, null);
        }

        HashSet<string> Progress => inProgress ??= new HashSet<string>();

        InputAction Action(string name)
        {
            actions ??= new Dictionary<string, InputAction>();
            if (!actions.TryGetValue(name, out var a)) actions[name] = a = new InputAction(name);
            return a;
        }
    }

    public class PlayerInputManager : MonoBehaviour
    {
        public GameObject playerPrefab;
        public int maxPlayerCount = -1;
        public UnityEvent<PlayerInput> playerJoinedEvent = new UnityEvent<PlayerInput>();

        /// <summary>Host side: the devices plugged in; each join pairs the next one, or a new "Gamepad".</summary>
        public List<InputDevice> availableDevices = new List<InputDevice>();

        readonly List<PlayerInput> players = new List<PlayerInput>();

        public int playerCount
        {
            get
            {
                players.RemoveAll(p => p == null);
                return players.Count;
            }
        }

        public PlayerInput JoinPlayer()
        {
            if (maxPlayerCount >= 0 && playerCount >= maxPlayerCount) return null;
            players.RemoveAll(p => p == null);
            int index = 0;
            while (players.Exists(p => p.playerIndex == index)) index++;
            var player = Instantiate(playerPrefab).GetComponentInChildren<PlayerInput>()
                ?? throw new InvalidOperationException("playerPrefab has no PlayerInput");
            player.playerIndex = index;
            var device = availableDevices.Find(d => !players.Exists(p => p.devices.Contains(d)));
            player.devices = new List<InputDevice> { device ?? new InputDevice("Gamepad") };
            players.Add(player);
            playerJoinedEvent.Invoke(player);
            return player;
        }
    }
}
