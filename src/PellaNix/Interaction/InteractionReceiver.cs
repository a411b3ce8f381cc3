/*
 * Models an interaction between an emitter and a receiver, both of them InteractionParticipants.
 * Creating an Interaction links it to both sides, then either starts at once for an Instant
 * receiver or asks the emitter to prepare. Each participant that finishes preparing calls Ready,
 * which rechecks the interaction. A ready emitter makes an unready receiver prepare, and once both
 * are ready the receiver's events run. The receiver also tracks selection and fires a general
 * event plus an optional event registered under the interaction key.
 */
using UnityEngine;
using UnityEngine.Events;
using AYellowpaper.SerializedCollections;

namespace PellaNix.Interaction
{
    [System.Serializable]
    public class Interaction
    {
        public InteractionEmitter emitter;
        public InteractionReceiver receiver;

        public string key;
        public bool started;
        public string id;

        public Interaction() { }

        public Interaction(InteractionEmitter e, InteractionReceiver r, string k = "default")
        {
            this.emitter = e;
            this.receiver = r;
            this.key = k;
            // Instance IDs can be negative, so an ID may look like "12--34". The pair identifies
            // the two objects rather than one particular interaction.
            id = $"{e.GetInstanceID()}-{r.GetInstanceID()}";
            // Both sides are linked before Start or Prepare, because SetInteraction clears ready
            // and Ready calls back into this object through interaction.CheckIfReady.
            e.SetInteraction(this);
            r.SetInteraction(this);

            if (this.receiver.interactMode == InteractionParticipant.InteractMode.Instant) Start();
            else emitter.Prepare();
        }

        /// <summary>
        /// Nothing happens until the emitter is ready. A Prepared receiver then starts preparing,
        /// and its own Ready call re-enters here to reach Start.
        /// </summary>
        public void CheckIfReady()
        {
            if (!emitter.ready) return;
            else
            {
                if (!receiver.ready) receiver.Prepare();
                else Start();
            }
        }

        public void Start()
        {
            started = true;
            receiver.Interact(key);
        }

        public void Complete()
        {
            receiver.PostInteract(key);
        }

        public void Cancel()
        {
            // Only an interaction that hasn't started is cleared; once Start has run, cancelling
            // leaves it in place.
            if (!started)
                InteractionManager._Instance?.ClearInteraction();
        }

        public string GetID
        {
            get
            {
                return id;
            }
        }
    }

    public class InteractionParticipant : MonoBehaviour
    {
        public InteractMode interactMode = InteractMode.Instant;
        public PrepareEvents prepareEvents;
        public Interaction interaction { get; private set; }
        public bool preparing { get; private set; }
        public bool ready { get; private set; }

        [System.Serializable]
        public class PrepareEvents
        {
            public UnityEvent onPrepare;
            public UnityEvent onCancel;
        }

        public enum InteractMode
        {
            Instant,
            Prepared
        }

        /// <summary>
        /// An Instant participant skips preparing and becomes ready immediately.
        /// </summary>
        public void Prepare()
        {
            if (interactMode == InteractMode.Instant)
            {
                Ready();
                return;
            }

            preparing = true;
            prepareEvents.onPrepare?.Invoke();
        }

        public void Ready()
        {
            // The guard keeps a second Ready call from rechecking the interaction twice.
            if (ready == false)
            {
                preparing = false;
                ready = true;
                interaction.CheckIfReady();
            }
        }

        public void Cancel()
        {
            // Instant participants and participants that are already ready ignore cancel.
            if (interactMode != InteractMode.Prepared) return;
            if (preparing && !ready)
            {
                preparing = false;
                SetInteraction(null);
                prepareEvents.onCancel?.Invoke();
            }
        }

        public void SetInteraction(Interaction _interaction)
        {
            interaction = _interaction;
            ready = false;
            preparing = false;
        }
    }


    public class InteractionReceiver : InteractionParticipant
    {
        public State state;
        public Events events;

        [Header("Receiver")]
        public SerializedDictionary<string, InteractEvent> interactions = new SerializedDictionary<string, InteractEvent>();

        [System.Serializable]
        public class State
        {
            public bool selected = false;
            public bool interacting = false;
            public bool selectable = true;
            public bool interactable = true;
        }

        [System.Serializable]
        public class Events
        {
            public UnityEvent onSelect;
            public UnityEvent onDeselect;
            public UnityEvent onInteract;
            public UnityEvent postInteract;
        }

        [System.Serializable]
        public class InteractEvent
        {
            public Events events;
            [System.Serializable]
            public class Events
            {
                public UnityEvent onInteract;
                public UnityEvent postInteract;
            }
        }

        public void SetSelectable(bool selectable)
        {
            state.selectable = selectable;
        }

        public void SetInteractable(bool interactable)
        {
            state.interactable = interactable;
        }

        public void Select()
        {
            if (state.selectable == true && state.selected == false)
            {
                state.selected = true;
                events.onSelect?.Invoke();
            }
        }

        /// <summary>
        /// Does nothing while selectable is false, so a receiver made unselectable while selected
        /// keeps selected set to true.
        /// </summary>
        public void Deselect()
        {
            if (state.selectable == true && state.selected == true)
            {
                state.selected = false;
                events.onDeselect?.Invoke();
            }
        }

        /// <summary>
        /// The general onInteract fires for any key. The keyed event fires only when the key is
        /// registered, for example a "default" entry for StartInteraction's default key.
        /// </summary>
        public void Interact(string key = "default")
        {
            if (!state.interactable) return;

            events.onInteract?.Invoke();

            if (!interactions.TryGetValue(key, out InteractEvent i)) return;
            i.events.onInteract?.Invoke();
        }
        public void PostInteract(string key = "default")
        {
            if (!state.interactable) return;

            events.postInteract?.Invoke();

            if (!interactions.TryGetValue(key, out InteractEvent i)) return;
            i.events.postInteract?.Invoke();
        }

        public void Print(string message)
        {
            Debug.Log(message);
        }
    }
}
