/*
 * Keeps the single active Interaction, persisting across scene loads. CompleteInteraction runs the
 * post-interact step, then ClearInteraction cancels both participants and drops the reference. The
 * cancel affects only Prepared participants that are still preparing.
 */
using UnityEngine;

namespace PellaNix.Interaction
{
    public class InteractionManager : MonoBehaviour
    {
        public static InteractionManager _Instance;
        public Interaction currentInteraction { get; private set; }

        /// <summary>
        /// The previous interaction is replaced without cancelling its participants.
        /// </summary>
        public void CreateInteraction(InteractionEmitter e, InteractionReceiver r, string k = "default")
        {
            currentInteraction = new Interaction(e, r, k);
        }

        public void CompleteInteraction()
        {
            if (currentInteraction == null) return;
            currentInteraction.Complete();
            ClearInteraction();
        }

        public void ClearInteraction()
        {
            currentInteraction.emitter.Cancel();
            currentInteraction.receiver.Cancel();
            currentInteraction = null;
        }

        private void Awake()
        {
            // If _Instance not founded
            if (!_Instance)
            {
                _Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
